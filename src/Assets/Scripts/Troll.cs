/*
 * Simulates a hostile creature that follows a small state machine: wandering while idle, attacking
 * once it has a target, and riding ships. While on board it is kept at zero scale. When
 * disembarking, it waits out a timer before jumping off and restoring its scale. Update only
 * defers to the base class, and the behaviour lives in UpdateMotivation.
 */
using UnityEngine;

public class Troll : Creature
{
	public enum State
	{
		IDLE = 0,
		COMBAT,
		ON_SHIP,
		DISEMBARK,
		EMBARKING,
	};

	public StateMachine m_State = new StateMachine((int)State.IDLE);
	private Ship m_TargetShip;
    private float m_DisembarkTimer;

	public Troll()
	{
	}

	public void Awake()
    {
		m_Faction = Faction.TROLL;
		m_AudioID_ViolentDeath = AudioController.e_TrollDeath;
	}

	public override void Update()
    {
        base.Update();
	}

	/// <summary>
	/// Mirrors Peab.Embark but unregisters through the general creature registry.
	/// </summary>
	public override void Embark(Ship s)
	{
		if(m_Planet)
		{
			m_Planet.UnregisterCreature(this);
		}
		s.m_CreaturesOnBoard.Add(this);
		transform.parent = s.transform;
		transform.localScale = Vector3.zero;

		m_State.Index = (int)State.ON_SHIP;
	}

	/// <summary>
	/// The start point is 0.03 outward along the ship's position direction. The destination is
	/// 0.075 along the ship's forward axis, snapped to the ground surface.
	/// </summary>
	public override void Disembark(Ship s, float delay)
    {
		s.m_Planet.RegisterCreature(this);

		m_State.Index = (int)State.DISEMBARK;
        m_DisembarkTimer = delay;
		m_TargetShip = s;
		transform.parent = m_Planet.transform;
		m_Origin = s.transform.localPosition + (s.transform.localPosition.normalized * 0.03f);

        Vector3 rand = s.transform.localPosition + (transform.parent.worldToLocalMatrix.MultiplyVector(s.transform.forward * 0.075f));

        m_Planet.m_SurfaceGround.FindPointOnSurface(rand, out rand);

        SetDestination(rand, 0.02f, 1.0f);
	}

	public override void UpdateMotivation()
	{
		m_RequestedIcon = UIWorldIcon.Style.NONE;
		m_RequestedIconFill = 1.0f;

		// Scale is forced to zero every frame while on board.
		if (m_State.Index == (int)State.ON_SHIP)
		{
			transform.localScale = Vector3.zero;
			return;
		}
		else if (m_State.Index == (int)State.DISEMBARK)
		{
			if (m_DisembarkTimer > 0.0f)
			{
				m_DisembarkTimer -= Time.deltaTime;
				// Scale is restored here, because nothing else resets it after boarding.
				if (m_DisembarkTimer <= 0.0f)
				{
					transform.localScale = Science.OneVec;
					DoJump(0.02f, 0.0f, 1.0f);
					if (m_TargetShip)
					{
						m_TargetShip.RequestWiggle(0.0f);
					}
					m_TargetShip = null;
				}
				else
				{
					return;
				}
			}

			else if (AtDestination())
			{
				m_State.Index = (int)State.IDLE;
			}
		}

		else if (m_State.Index == (int)State.EMBARKING)
		{
			if (!m_TargetShip)
			{
				m_State.Index = (int)State.IDLE;
			}
			else
			{
				SetDestination(m_TargetShip.transform.localPosition, 0.0f, 1.0f);
				if (Vector3.Distance(m_Destination, transform.localPosition) < 0.03f)
				{
					Embark(m_TargetShip);
					return;
				}
			}
		}
		else if(m_State.Index == (int)State.COMBAT)
        {
            m_RequestedIcon = UIWorldIcon.Style.ENEMY;
            if (!m_Target)
			{
				m_State.Index = (int)State.IDLE;
			}
			else
			{
				UpdateAttackBehavior(Vector3.zero, 0.0f);
			}
		}
		else if (m_State.Index == (int)State.IDLE)
		{
			if (m_Target)
			{
				m_State.Index = (int)State.COMBAT;
			}

			if(AtDestination())
			{
				// Writes m_Destination directly as a random unit-length vector rather than calling
				// SetDestination.
				m_Destination = UnityEngine.Random.onUnitSphere;
			}	
		}
	}
}
