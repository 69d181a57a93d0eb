/*
 * Assigns each unit a hostile target in two passes. Callers fill one entry per creature or
 * building with SetForCreature or SetForBuilding, which reset the targeter count and set a bias.
 * SortTargets first gives each of the first max_valid_entries entries the enemy entry with the
 * lowest biased distance. It then swaps targets between same-faction pairs when that shortens
 * their combined travel. The results are left in m_NewTarget.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetMatrix
{
	public MonoBehaviour			m_Owner;
	public MonoBehaviour			m_OldTarget;
	public TargetMatrix				m_NewTarget;

	public Creature.Faction			m_Faction;
	public Vector3					m_Position;
	public float					m_Bias;
	public int						m_NumTargeters;

	public void SetForCreature (Creature c)
	{
		m_Owner = c;
		m_OldTarget = c.m_Target;
		m_NewTarget = null;
		m_Position = c.transform.localPosition;
		m_Faction = c.m_Faction;
		m_NumTargeters = 0;
		m_Bias = 1;
	}

	public void SetForBuilding (Building b)
	{
		m_Owner = b;
		m_OldTarget = null;
		m_NewTarget = null;
		m_Position = b.transform.localPosition;
		m_Faction = b.m_Faction;
		m_NumTargeters = 0;
		// A building's score carries a bias of 100 against a creature's 1, so a creature is chosen
		// unless the building is about 99 units closer.
		m_Bias = 100;
	}
		
	public static void SortTargets (List<TargetMatrix> matrix, int max_valid_entries)
	{
		// for each target in the matrix, choose the best mob to defend on that target
		for (int i = 0; i < max_valid_entries; i++)
		{
			TargetMatrix a = matrix[i];

			float discount = 0.1f;
			// PEAB entries ignore how many others already target a candidate. Other factions add
			// 0.5 per existing targeter, which spreads attackers out.
			float num_targeters_weight = (a.m_Faction == Creature.Faction.PEAB) ? 0 : 0.5f;



			float min_target_distance = float.MaxValue;
			TargetMatrix best_target = null;
			for (int j = 0; j < matrix.Count; j++)
			{
				TargetMatrix b = matrix[j];
				if (b.m_Owner == null)
				{
					continue;
				}

				if (b.m_Faction == a.m_Faction)
				{
					continue;
				}

				float d = Vector3.Distance(a.m_Position, b.m_Position);
				d += b.m_Bias;
				d += b.m_NumTargeters * num_targeters_weight;

				// Keeping the current target scores 0.1 lower, so a near tie does not make a unit
				// switch.
				if (b.m_Owner == a.m_OldTarget)
				{
					d -= discount;
				}

				if (d < min_target_distance)
				{
					min_target_distance = d;
					best_target = b;
				}
			}

			if (best_target != null)
			{
				a.m_NewTarget = best_target;
				best_target.m_NumTargeters++;
			}
		}

		// cross-check all targets with eachother to see if they would be better off targeting eachother
		for (int i = 0; i < max_valid_entries; i++)
		{
			TargetMatrix a = matrix[i];
			for (int j = i+1; j < max_valid_entries; j++)
			{
				if (i == j)
				{
					continue;
				}

				TargetMatrix b = matrix[j];
				if (a.m_Faction != b.m_Faction)
				{
					continue;
				}

				if (a.m_NewTarget == null || b.m_NewTarget == null)
				{
					continue;
				}

				if (a.m_NewTarget == b.m_NewTarget)
				{
					continue;
				}
					
				// Example: a at 0 and b at 10, targeting points at 10 and 0, give d0 = 20 and d1 =
				// 0, so the targets swap. This pass compares raw distances, without bias or
				// targeter counts.
				float d0 = Vector3.Distance(a.m_Position, a.m_NewTarget.m_Position) + Vector3.Distance(b.m_Position, b.m_NewTarget.m_Position);
				float d1 = Vector3.Distance(a.m_Position, b.m_NewTarget.m_Position) + Vector3.Distance(b.m_Position, a.m_NewTarget.m_Position);

				if (d1 < d0)
				{
					TargetMatrix tmp = a.m_NewTarget;
					a.m_NewTarget = b.m_NewTarget;
					b.m_NewTarget = tmp;
				}
			}
		}
	}
}
