/*
 * Each frame, places screen-space icons over the active planet's creatures and buildings, and
 * animates floating popup texts. Both are pooled objects kept under this panel. Update resets
 * m_WorkingIndex, each ConsiderIcon call claims the next icon, creating one if the pool is short,
 * and HideRemainder deactivates the unclaimed rest. Popups are handed out through the static
 * ShowPopup, which uses s_Shared, so it can only work once Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class Panel_InGame : MonoBehaviour
{
	/// <summary>
	/// Set to whichever instance ran Start last.
	/// </summary>
	static Panel_InGame s_Shared = null;

	private List<UIWorldIcon> m_Icons = new List<UIWorldIcon>();
	private int m_WorkingIndex = 0;
	private List<UIPopUpText> m_Popups = new List<UIPopUpText>();

	// Use this for initialization
	void Start ()
	{
		s_Shared = this;
	}

	// Update is called once per frame
	void Update ()
	{
		TweakGroup group = Tweak.GetGroup("World Icons");
		PlanetManager planet = GameController.GetActivePlanet();
		if (!planet)
		{
			// Without a planet, icons and popups are all hidden and popups are not advanced.
			HideAll();
			return;
		}

		m_WorkingIndex = 0;

		float creature_height = (float)group["Height Above Creatures"];
		List<Creature> cs = planet.GetAllCreatures();
		for (int i = 0; i < cs.Count; i++)
		{
			Creature c = cs[i];
			ConsiderIcon(c.transform, creature_height, c.m_RequestedIcon, c.m_RequestedIconFill);
		}
		
		float building_height = (float)group["Height Above Buildings"];
		List<Building> bs = planet.GetBuildings();
		for (int i = 0; i < bs.Count; i++)
		{
			Building b = bs[i];
			ConsiderIcon(b.transform, building_height, b.m_RequestedIcon, b.m_RequestedIconFill);
		}

		HideRemainder();
		UpdatePopups();
	}

	/// <summary>
	/// Pushes the point outward along the direction from the parent to the object, or world up if
	/// there is no parent. Object (0, 10, 0) under a parent at the origin with height 2 gives (0,
	/// 12, 0).
	/// </summary>
	public Vector3 GetIconPosWorldSpace(Transform t, float extra_height)
	{
		Vector3 v = t.position;
		Vector3 surf_normal = Science.UnitY;
		if (t.parent)
		{
			surf_normal = (t.position - t.parent.position).normalized;
		}
		
		v += surf_normal * extra_height;
		return v;
	}

	public Vector3 GetIconPosScreenSpace(Vector3 world_pos)
	{
		Vector3 v = Camera.main.WorldToScreenPoint(world_pos);
		return new Vector3(v.x - (float)Screen.width * 0.5f, v.y - (float)Screen.height * 0.5f, 0.0f);
	}

	public void ConsiderIcon(Transform t, float extra_height, UIWorldIcon.Style style, float fill)
	{
		if (style == UIWorldIcon.Style.NONE)
		{
			return;
		}

		// With notifications suppressed, only PROGRESS icons still show.
		if (DebugController.SupressNotifications && style != UIWorldIcon.Style.PROGRESS)
		{
			return;
		}

		// proxy cam (wherever the camera operator is focusing their attention... like if someone else is controlling the camera)
		Transform cam_t = CameraController.GetCameraTransform();

		// correct world pos
		Vector3 object_pos = GetIconPosWorldSpace(t, extra_height);

		// correct local pos (for facing calcs)
		Vector3 local_pos_os = cam_t.worldToLocalMatrix.MultiplyVector(t.position - t.parent.position);

		// The offset from the parent is taken in camera space. Non-enemy icons are skipped when z
		// > 0. Enemy icons are skipped when z < 0, and otherwise flattened onto the plane through
		// the parent facing the camera at length 1 + extra height. Offset (0.6, 0, 0.8) with
		// height 0.5 becomes (1.5, 0, 0).
		if (style == UIWorldIcon.Style.ENEMY) 
		{
			// don't cast to behind
			if (local_pos_os.z < 0.0f)
			{
				return;
			}

			// flatten on z axis
			local_pos_os.z = 0.0f;
			
			// pull forward off the surface to give some depth cue
			if (local_pos_os.sqrMagnitude > 0.0f)
			{
				local_pos_os = local_pos_os.normalized * (1.0f + extra_height);
			}

			// rebuild world pos
			object_pos = cam_t.localToWorldMatrix.MultiplyVector(local_pos_os) + t.parent.position;
		}
		else
		{
			// don't cast to back faces
			if (local_pos_os.z > 0.0f)
			{
				return;
			}
		}

		if (m_WorkingIndex >= m_Icons.Count)
		{
			UIWorldIcon i = UIWorldIcon.Create(transform);
			// A new icon's depth is its pool index, so later icons draw over earlier ones.
			i.SetDepth(m_Icons.Count);
			m_Icons.Add(i);
		}

		UIWorldIcon icon = m_Icons[m_WorkingIndex];
		icon.transform.localPosition = GetIconPosScreenSpace(object_pos);
		icon.SetStyle(style, fill);
		icon.gameObject.SetActive(true);

		m_WorkingIndex++;
	}

	/// <summary>
	/// activeSelf is checked so icons that are already hidden are not toggled again.
	/// </summary>
	public void HideRemainder()
	{
		for (int i = m_WorkingIndex; i < m_Icons.Count; i++)
		{
			UIWorldIcon icon = m_Icons[i];
			if (icon && icon.gameObject.activeSelf)
			{
				icon.gameObject.SetActive(false);
			}
		}
	}

	public void HideAll()
	{
		for (int i = 0; i < m_Icons.Count; i++)
		{
			if (m_Icons[i].gameObject.activeSelf)
			{
				m_Icons[i].gameObject.SetActive(false);
			}
		}
		for (int i = 0; i < m_Popups.Count; i++)
		{
			if (m_Popups[i].gameObject.activeSelf)
			{
				m_Popups[i].gameObject.SetActive(false);
			}
		}
	}

	
	/// <summary>
	/// Reuses an inactive popup or creates one. The position is stored local to the given
	/// transform, so the text follows it, and the animation restarts from 0.
	/// </summary>
	public static void ShowPopup(Transform transform, Vector3 localPosition, string text, UIPopUpText.Style style)
	{
		UIPopUpText p = s_Shared.GetFreePopup();
		p.m_LocalPosition = localPosition;
		p.m_WorldTransform = transform;
		p.m_EffectInterp = 0.0f;
		
		p.gameObject.SetActive(true);
		p.m_Text.text = text;
		p.SetStyle(style, 1.0f);
	}

	private UIPopUpText GetFreePopup()
	{
		for (int i = 0; i < m_Popups.Count; i++)
		{
			if (!m_Popups[i].gameObject.activeSelf)
			{
				return m_Popups[i];
			}
		}

		UIPopUpText p = UIPopUpText.Create(transform);
		m_Popups.Add(p);

		return p;
	}

	
	private void UpdatePopups()
	{
		if (m_Popups.Count <= 0)
		{
			return;
		}

		TweakGroup group = Tweak.GetGroup("World Icons");
		float rate = (float)group["Pop Up Rate"];
		float height = (float)group["Pop Up Height"];
		float curve = (float)group["Pop Up Exponent"];
		float blink_interp = (float)group["Pop Up Blink Interp"];

		for (int i = 0; i < m_Popups.Count; i++)
		{
			UIPopUpText p = m_Popups[i];

			if (!p.gameObject.activeSelf)
			{
				continue;
			}

			// Progress advances with unscaled time; a popup that reaches 1 is deactivated but is
			// still positioned this frame.
			p.m_EffectInterp += Time.unscaledDeltaTime * rate;
			
			if (p.m_EffectInterp >= 1.0f)
			{
				p.gameObject.SetActive(false);
			}
				
			// Ease-out rise: with exponent 2, progress 0.5 gives 1 - 0.25 = 0.75 of the full
			// height.
			float delt = 1.0f - Mathf.Pow(1.0f - p.m_EffectInterp, curve);

			Vector3 worldPos = p.m_WorldTransform.localToWorldMatrix.MultiplyPoint(p.m_LocalPosition);

			Vector3 v = Camera.main.WorldToScreenPoint(worldPos);
			v.x -= Screen.width * 0.5f;
			v.y -= Screen.height * 0.5f;
			v.z = 0;

			v.y += delt * height;

			p.transform.localPosition = v.Round();
			// Past the blink point, bit 4 of the frame count toggles alpha, four frames visible
			// and four hidden.
			p.m_Text.alpha = ( p.m_EffectInterp >= blink_interp ? ((Time.frameCount & 4) == 0 ? 1.0f : 0.0f) : 1.0f );
		}
	}
}
