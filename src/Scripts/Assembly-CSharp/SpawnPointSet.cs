/*
 * Manages candidate spawn points. CalcConnectivity links points within a radius and records each
 * point's distance to the nearest point on the other side of terrain level 4. Randomize assigns
 * smoothed random scores normalized to 0..1, and GetRandomLandingSite picks one point at level 6
 * or above. Randomize sorts the list itself, so point positions change after it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rando;

public class SpawnPointSet : List<SpawnPoint>
{
	public SpawnPointSet()
	{
	}

	public SpawnPoint GetRandomLandingSite()
	{
		int countOverThresh = 0;
		const int landingThreshold = 6;

		for (int i = 0; i < this.Count; ++i)
		{
			if (this[i].m_TerrainLevel >= landingThreshold)
			{
				++countOverThresh;
			}
		}

		int selected = Rando.Rng.Range(0, countOverThresh);
		int selectedIndex = 0;

		// selected counts down at each qualifying point, and the point that drives it below zero
		// is chosen, so selected = k picks the (k+1)th qualifier. If none does, index 0 is
		// returned.
		for (int i = 0; i < this.Count; ++i)
		{
			if (this[i].m_TerrainLevel >= landingThreshold)
			{
				--selected;
			}

			if (selected < 0)
			{
				selectedIndex = i;
				break;
			}
		}

		return this[selectedIndex];
	}

	public void AddPoint(Vector3 point, int terrain_level = 0, bool onEdgeOver = false, bool onEdgeUnder = false)
	{
		this.Add(new SpawnPoint(point, terrain_level, onEdgeOver, onEdgeUnder));
	}

	public void CalcConnectivity(float connect_radius)
	{
		// All lists are reset first because the pair loop adds to both points of a pair.
		for (int a = 0; a < this.Count; ++a)
		{
			SpawnPoint sp_a = this[a];
			sp_a.m_Connectivity = new List<SpawnPoint>();
		}

		for (int a = 0; a < this.Count; ++a)
		{
			SpawnPoint sp_a = this[a];

			for (int b = a + 1; b < this.Count; ++b)
			{
				SpawnPoint sp_b = this[b];
				float dist = Vector3.Distance(sp_a.m_Pos, sp_b.m_Pos);

				if (dist <= connect_radius)
				{
					sp_a.m_Connectivity.Add(sp_b);
					sp_b.m_Connectivity.Add(sp_a);
				}

				// The product is negative only when one level is above 4 and the other below; for
				// example, 6 and 2 give 2 * -2 = -4, while a level of exactly 4 never counts.
				// Shore distance is only lowered here, never reset.
				bool diff_level = (sp_a.m_TerrainLevel - 4) * (sp_b.m_TerrainLevel - 4) < 0;

				if (diff_level)
				{
					sp_a.m_ShoreDistance = Mathf.Min(sp_a.m_ShoreDistance, dist);
					sp_b.m_ShoreDistance = Mathf.Min(sp_b.m_ShoreDistance, dist);
				}
			}
		}
	}

	public void Randomize(int iterations, float smoothness)
	{
		for (int i = 0; i < this.Count; ++i)
		{
			this[i].m_Score = Rng.Range(0.0f, 1.0f);
		}

		for (int iter = 0; iter < iterations; ++iter)
		{
			// No m_Score changes until every m_WorkingScore for this pass has been computed.
			for (int i = 0; i < this.Count; ++i)
			{
				SpawnPoint sp = this[i];
				sp.m_WorkingScore = sp.AverageScore(smoothness);
			}

			for (int i = 0; i < this.Count; ++i)
			{
				SpawnPoint sp = this[i];
				sp.m_Score = sp.m_WorkingScore;
			}
		}

		this.Sort((SpawnPoint x, SpawnPoint y) => { return x.m_Score.CompareTo(y.m_Score); });

		float scoreMin = this[0].m_Score;
		float scoreMax = this[this.Count - 1].m_Score;

		// Rescales so the lowest score becomes 0 and the highest becomes 1; for example, with min
		// 0.3 and max 0.7, a score of 0.4 maps to 0.25.
		float rangeInv = 1.0f / (scoreMax - scoreMin);

		for (int i = 0; i < this.Count; ++i)
		{
			this[i].m_Score = (this[i].m_Score - scoreMin) * rangeInv;
		}
	}

	public void RemoveInRadius(Vector3 pos, float radius)
	{
		for (int i = 0; i < this.Count; ++i)
		{
			SpawnPoint sp = this[i];

			if (Vector3.Distance(sp.m_Pos, pos) <= radius)
			{
				this.RemoveAt(i);
				// Stepping back makes the element shifted into slot i get checked as well.
				--i;
			}
		}
	}
}
