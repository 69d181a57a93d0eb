/*
 * Shows or hides renderers by season. CreateList keeps each non-null renderer whose material
 * defines _SeasonStart and _SeasonEnd and copies that window. UpdateList then enables each
 * renderer only while the current season is inside its window.
 */
using UnityEngine;
using System.Collections.Generic;

public struct SeasonalSchedule
{
	public float			m_SeasonMin;
	public float			m_SeasonMax;
	public Renderer			m_Renderer;



	public static List<SeasonalSchedule> CreateList (Renderer[] renderers)
	{
		List<SeasonalSchedule> list = new List<SeasonalSchedule>();
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer r = renderers[i];
			if (r == null)
			{
				continue;
			}

			Material mat = r.material;
			if (!mat.HasProperty("_SeasonStart") || !mat.HasProperty("_SeasonEnd"))
			{
				continue;
			}

			SeasonalSchedule sched;
			sched = new SeasonalSchedule();
			sched.m_Renderer = r;
			sched.m_SeasonMin = mat.GetFloat("_SeasonStart");
			sched.m_SeasonMax = mat.GetFloat("_SeasonEnd");
			list.Add(sched);
		}

		return list;
	}



	/// <summary>
	/// Returns true if any renderer's enabled state changed.
	/// </summary>
	public static bool UpdateList (List<SeasonalSchedule> list, float current_season)
	{
		bool changed = false;
		for (int i = 0; i < list.Count; i++)
		{
			bool vis = false;
			// A window whose min is not below its max wraps around. With min 0.8 and max 0.2,
			// seasons 0.9 and 0.1 show the renderer and 0.5 hides it; equal bounds show it in
			// every season.
			if (list[i].m_SeasonMin < list[i].m_SeasonMax)
			{
				vis = current_season >= list[i].m_SeasonMin && current_season <= list[i].m_SeasonMax;
			}
			else
			{
				vis = current_season >= list[i].m_SeasonMin || current_season <= list[i].m_SeasonMax;
			}

			if (list[i].m_Renderer.enabled != vis)
			{
				changed = true;
			}

			list[i].m_Renderer.enabled = vis;
		}

		return changed;
	}
}
