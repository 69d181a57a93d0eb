/*
 * Adds up resource amounts for the current year and keeps the previous year's totals. NewYear
 * moves the current list into last year and starts an empty one, dropping the older list.
 */
using UnityEngine;
using System.Collections.Generic;

public class YieldTally
{
	public List<ResourceCount>				m_TallyThisYear;
	public List<ResourceCount>				m_TallyLastYear;



	public YieldTally ()
	{
		m_TallyThisYear = new List<ResourceCount>();
		m_TallyLastYear = new List<ResourceCount>();
	}



	public void NewYear ()
	{
		m_TallyLastYear = m_TallyThisYear;
		m_TallyThisYear = new List<ResourceCount>();
	}

	public void Add (List<ResourceCount> rcs)
	{
		for (int i = 0; i < rcs.Count; i++)
		{
			Add(rcs[i]);
		}
	}

	public void Add (ResourceCount rc)
	{
		Add(rc.m_Resource, rc.m_Count);
	}

	/// <summary>
	/// Merges by resource: adding 3 of a resource already at 5 leaves one entry at 8, while a
	/// resource not yet in the list is appended. Entries added here therefore stay one per
	/// resource.
	/// </summary>
	public void Add (Resource r, int count)
	{
		for (int i = 0; i < m_TallyThisYear.Count; i++)
		{
			if (m_TallyThisYear[i].m_Resource == r)
			{
				ResourceCount rc = m_TallyThisYear[i];
				rc.m_Count += count;
				m_TallyThisYear[i] = rc;

				return;
			}
		}

		m_TallyThisYear.Add(new ResourceCount(r, count));
	}





	/// <summary>
	/// Both count methods return 0 for a resource that is not in the list.
	/// </summary>
	public int CountThisYear (Resource r)
	{
		for (int i = 0; i < m_TallyThisYear.Count; i++)
		{
			if (m_TallyThisYear[i].m_Resource == r)
			{
				return m_TallyThisYear[i].m_Count;
			}
		}

		return 0;
	}

	public int CountLastYear (Resource r)
	{
		for (int i = 0; i < m_TallyLastYear.Count; i++)
		{
			if (m_TallyLastYear[i].m_Resource == r)
			{
				return m_TallyLastYear[i].m_Count;
			}
		}

		return 0;
	}
}
