/*
 * Tracks, for one resource, how much each source added or removed this year and last year, and
 * formats that as color-tagged, localized text. Contribute folds each change into one running
 * entry per source, or per building for BUILDING. NewYear rolls the current list into last year,
 * and Describe renders both years through DescribeContribution.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalYieldTally {
	public enum Source
	{
		PEAB,
		HARVEST,
		TRADE,
		BUILDING,
	};

	/// <summary>
	/// This is a struct, so list entries are replaced whole rather than edited in place.
	/// </summary>
	public struct Contributor
	{
		public Source m_Source;
		public int m_Amount;
		public int m_SourceHash;
		
		public Contributor(Source s, int amount, int hash)
		{
			m_Source = s;
			m_Amount = amount;
			m_SourceHash = hash;
		}
	};

	public Resource m_Resource;
	public List<Contributor> m_ContributorsThisYear;
	public List<Contributor> m_ContributorsLastYear;
	
	public GlobalYieldTally(Resource r)
	{
		m_Resource = r;
		m_ContributorsThisYear = new List<Contributor>();
		m_ContributorsLastYear = new List<Contributor>();
	}
	
	/// <summary>
	/// Discards the previous last-year list and starts an empty one. The current list object is
	/// moved, not copied.
	/// </summary>
	public void NewYear()
	{
		m_ContributorsLastYear = m_ContributorsThisYear;
		m_ContributorsThisYear = new List<Contributor>();
	}
	
	/// <summary>
	/// Gains and losses for the same key net together: Contribute(5, HARVEST) then Contribute(-2,
	/// HARVEST) leave one HARVEST entry of 3. Only BUILDING entries are split by source_hash. For
	/// any other source the first entry's hash is kept and later hashes are ignored.
	/// </summary>
	public void Contribute(int count, Source source, int source_hash = 0)
	{
		for(int i = 0; i < m_ContributorsThisYear.Count; ++i)
		{
			if(m_ContributorsThisYear[i].m_Source != source)
			{
				continue;
			}

			if(source == Source.BUILDING)
			{
				if(m_ContributorsThisYear[i].m_SourceHash != source_hash)
				{
					continue;
				}
			}
			
			m_ContributorsThisYear[i] = new Contributor()
			{
				m_Source = m_ContributorsThisYear[i].m_Source,
				m_Amount = m_ContributorsThisYear[i].m_Amount + count,
				m_SourceHash = m_ContributorsThisYear[i].m_SourceHash
			};
			
			return;
		}
		m_ContributorsThisYear.Add(new Contributor(source, count, source_hash));
	}
	
	/// <summary>
	/// The total covers this year only. Last year is listed without a total, and only when it has
	/// entries.
	/// </summary>
	public string Describe()
	{
		//Total
		int total = 0;
		for(int i = 0; i < m_ContributorsThisYear.Count; ++i)
		{
			total += m_ContributorsThisYear[i].m_Amount;
		}
		
		//This Year
		string text = m_Resource.ToString() + "\n\n" + Localize.Text("This Year:") + "\n" + DescribeContribution(m_ContributorsThisYear);
		// Bracketed hex codes are color tags. The total turns green at zero or above and red below
		// zero.
		text += string.Format("[ffffff]Total Change: {0}{1}", total >= 0 ? "[20ff20]" : "[ff2020]", total);
		
		//Last Year
		if(m_ContributorsLastYear.Count > 0)
		{
			text += "\n" + Localize.Text("[ffffff]Last Year:") + "\n" + DescribeContribution(m_ContributorsLastYear);
		}
		return text;
	}
	
	/// <summary>
	/// Two passes put gains before losses. An entry of exactly 0 falls into the loss pass and
	/// prints as -0. A BUILDING hash with no matching building prints the amount with no label.
	/// </summary>
	public string DescribeContribution(List<Contributor> contributions)
	{	
		string text = string.Empty;
		for(int i = 0; i < contributions.Count; ++i)
		{
			Contributor c = contributions[i];
			if(c.m_Amount <= 0)
			{
				continue;
			}
			
			text += string.Format("[20ff20]+{0}   ", c.m_Amount);
			switch(c.m_Source)
			{
				case Source.HARVEST:
				{
					text += Localize.Text("Harvested");
					break;
				}
				case Source.TRADE:
				{
					text += Localize.Text("Imported");
					break;
				}
				case Source.BUILDING:
				{
					BuildingData bd = Data.GetBuilding(c.m_SourceHash);
					if(bd != null)
					{
						text += Localize.Text(bd.m_Name);
					}
					break;
				}
				default:
				{
					text += Localize.Text("Other Sources");
					break;
				}
			}
			
			text += "\n";
		}
		
		for(int i = 0; i < contributions.Count; ++i)
		{
			Contributor c = contributions[i];
			if(c.m_Amount > 0)
			{
				continue;
			}
			
			text += string.Format("[ff2020]-{0}   ", Mathf.Abs(c.m_Amount));
			switch(c.m_Source)
			{
				case Source.TRADE:
				{
					text += Localize.Text("Exported");
					break;
				}
				case Source.PEAB:
				{
					text += Localize.Text("Consumed by Peabs");
					break;
				}
				case Source.BUILDING:
				{
					BuildingData bd = Data.GetBuilding(c.m_SourceHash);
					if(bd != null)
					{
						text += Localize.Text(bd.m_Name);
					}
					break;
				}
				default:
				{
					text += Localize.Text("Other Sources");
					break;
				}
			}
			
			text += "\n";
		}		
		return text;
	}
}
