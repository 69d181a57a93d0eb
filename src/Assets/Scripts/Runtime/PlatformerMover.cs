using UnityEngine;

public class PlatformerMover 
{
	public GameObject m_CollGameObject;
	public GameObject m_GroundGameObject;
	public Vector3 m_Behavior = Vector3.zero;
	public Vector3 m_Actual = Vector3.zero;
	public Vector3 m_GroundPos = Vector3.zero;
	public Vector3 m_GroundNormal = Science.UnitY;
	public Vector3 m_CollNormal = Science.UnitX;
	public Vector3 m_CollPoint = Vector3.zero;
	public bool m_IsColliding;
	public float m_HeightAboveGround;
	public float m_OnGoodGroundTimer;
	public float m_OffGoodGroundTimer;
	public float m_OnAnyGroundTimer;
	public float m_OffAnyGroundTimer;

	public int m_CollLayerMask = -1;
	public int m_GroundLayerMask = -1;
	public float m_CollHeight = 0.75f;
	public float m_CollRadius = 0.5f;
	public float m_GroundCheckDistance = 5.0f;
	public float m_OutOfGroundAccel = 30.0f;

	/// <summary>
	/// Sweeps a sphere along m_Behavior for one frame, sliding along hits, then probes for ground
	/// below.
	/// </summary>
	public void DoMovement( Transform transform )
	{
		m_IsColliding = false;
		m_CollGameObject = null;
		m_GroundGameObject = null;

		Vector3 colStartPos = transform.position;
		// The sphere centre is raised by m_CollHeight above the transform and lowered again at the
		// end.
		colStartPos.y += m_CollHeight;

		Vector3 collPos = colStartPos;
		Vector3 velocity = m_Behavior;

		// At most 8 slide steps per frame, which bounds the work when wedged in corners.
		for (int loopCount = 0; loopCount < 8; ++loopCount)
		{
			Vector3 rayStep = velocity * Time.deltaTime;
			if (rayStep.magnitude <= 0)
				break;

			//	perform our sphere cast
			RaycastHit hit;
			if (Physics.SphereCast (collPos, m_CollRadius, rayStep.normalized, out hit, rayStep.magnitude, m_CollLayerMask))
			{
				m_IsColliding = true;
				m_CollGameObject = hit.collider.gameObject;
				m_CollNormal = hit.normal;
				m_CollPoint = hit.point;

				//	new position is at the point of contact with a slight offset
				Vector3 collideSlidePos = m_CollPoint + m_CollNormal * (m_CollRadius * 1.0001f);
				//	calculate how far we can go towards the point of contact
				float targetDist = Vector3.Distance (collideSlidePos, collPos);

				//	what fraction of the intended movement can we complete?
				float travelFrac = Mathf.Min (1.0f, targetDist / rayStep.magnitude);

				//	our velocity shrinks by our inability to complete our intended movement
				velocity *= (1 - travelFrac);

				//	if our new direction is trying to drive us back into the thing we hit (normal angle > 90), strip that part off
				float dot = Vector3.Dot (m_CollNormal, velocity);
				if (dot < 0)
					velocity -= m_CollNormal * dot;

				//	this is where we have collid!
				collPos = collideSlidePos;
			}
			else
			{
				collPos += rayStep;
				break;
			}
		}


		transform.position = collPos.AddY( -m_CollHeight );
		// Velocity actually achieved this frame; zero when deltaTime is zero to avoid dividing by
		// it.
		m_Actual = (Time.deltaTime > 0.0f) ? (collPos - colStartPos) / Time.deltaTime : Vector3.zero;

		float lastHeightAboveGround = m_HeightAboveGround;

		//	perform our ground raycast from our collision height
		RaycastHit hitInfo;
		if(Physics.Raycast( collPos, -Science.UnitY, out hitInfo, m_GroundCheckDistance, m_GroundLayerMask) )
		{
			m_GroundPos = hitInfo.point;
			m_GroundNormal = hitInfo.normal;
			m_GroundGameObject = hitInfo.collider.gameObject;
			// Measured from the raised centre, so 0 means the feet rest on the hit point.
			m_HeightAboveGround = Vector3.Distance(m_GroundPos, collPos) - m_CollHeight;

			bool onGround = m_HeightAboveGround <= 0.0001f;
			// 0.7071 is cos 45°, so good ground slopes 45° or less.
			bool onGoodGround = onGround && (m_GroundNormal.y >= 0.7071f);

			if(onGround)
			{
				m_OnAnyGroundTimer += Time.deltaTime;
				m_OffAnyGroundTimer = 0;
			}
			else
			{
				m_OffAnyGroundTimer += Time.deltaTime;
				m_OnAnyGroundTimer = 0;
			}

			if(onGoodGround)
			{
				m_OnGoodGroundTimer += Time.deltaTime;
				m_OffGoodGroundTimer = 0;
			}
			else
			{
				m_OffGoodGroundTimer += Time.deltaTime;
				m_OnGoodGroundTimer = 0;
			}
		}
		else
		{
			// No ground in range is treated as airborne at the full check distance.
			m_HeightAboveGround = m_GroundCheckDistance - m_CollHeight;
			m_GroundPos = collPos.AddY( -m_GroundCheckDistance );
			m_GroundNormal = Science.UnitY;

			m_OffAnyGroundTimer += Time.deltaTime;
			m_OffGoodGroundTimer += Time.deltaTime;
			m_OnAnyGroundTimer = 0.0f;
			m_OnGoodGroundTimer = 0.0f;
		}

		if (m_HeightAboveGround < 0)
		{
			// Push-out uses the shallower of this frame's and last frame's penetration. Example:
			// both -0.02 with accel 30 gives sqrt(1.2) ≈ 1.095 added, so height becomes about
			// 1.075.
			float maxHeight = Mathf.Min (0.0f, Mathf.Max (m_HeightAboveGround, lastHeightAboveGround));
			maxHeight += Mathf.Sqrt (2.0f * m_OutOfGroundAccel * -maxHeight);

			float push = maxHeight - m_HeightAboveGround;

			transform.position = transform.position.AddY (push);
			m_HeightAboveGround = maxHeight;
		}
	}
}
