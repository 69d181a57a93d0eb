/*
 * Holds the game's static definition tables, deserialized from one XML text asset into a single
 * shared instance: buildings, world objects, recipes, planets, creatures, research, notifications
 * and resources. The static constructor runs Load before any static member is first used, so every
 * lookup reads s_Shared. Lookups are linear scans that return the first match or null. The int
 * overloads compare against a hash of the name or id, which each entry computes lazily and stores
 * on itself the first time it is scanned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

[XmlRoot("Data")]
public class Data
{
	/// <summary>
	/// Used by the XML serializer and by the fallback paths. It recreates the lists that the field
	/// initializers already create, and leaves m_PlanetData to its initializer.
	/// </summary>
	public Data()
	{
		m_RecipeData	    = new List<RecipeData>();
		m_BuildingData		= new List<BuildingData>();
		m_WorldObjectData   = new List<WorldObjectData>();
		m_CreatureData		= new List<CreatureData>();
		m_ResearchData		= new List<ResearchData>();
		m_NotificationData	= new List<NotificationData>();
		m_ResourceData		= new List<ResourceData>();
	}

	#region Static Interface

	static Data()
	{
		Load();
	}

	/// <summary>
	/// Returns the shared list itself, so any change made through it alters the data that every
	/// later lookup sees.
	/// </summary>
	public static List<PlanetData> GetPlanets()
	{
		return s_Shared.m_PlanetData;
	}

	/// <summary>
	/// Exact, case-sensitive match. If two planets share a name, only the first in XML order is
	/// ever returned.
	/// </summary>
	public static PlanetData GetPlanet(string name)
	{
		for(int i = 0; i < s_Shared.m_PlanetData.Count; ++i)
		{
			PlanetData pd = s_Shared.m_PlanetData[i];
			if(pd.m_Name == name)
			{
				return pd;
			}
		}
		return null;
	}

	/// <summary>
	/// A stored hash of 0 means it has not been computed yet. Every entry visited before the match
	/// gets its hash filled in and kept, while entries after the match wait for a later call. A
	/// name whose hash is actually 0 is simply rehashed on each scan. Two names with the same hash
	/// resolve to whichever comes first.
	/// </summary>
	public static PlanetData GetPlanet(int dataHash)
	{
		for(int i = 0; i < s_Shared.m_PlanetData.Count; ++i)
		{
			PlanetData pd = s_Shared.m_PlanetData[i];
			if(pd.m_NameHash == 0)
			{
				pd.m_NameHash = pd.m_Name.GetHashCode();
			}

			if(pd.m_NameHash == dataHash)
			{
				return pd;
			}
		}
		return null;
	}

	public static List<CreatureData> GetCreatures()
	{
		return s_Shared.m_CreatureData;
	}
	
	public static CreatureData GetCreature(string name)
	{
		for(int i = 0; i < s_Shared.m_CreatureData.Count; ++i)
		{
			CreatureData cd = s_Shared.m_CreatureData[i];
			if(cd.m_Name == name)
			{
				return cd;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Uses the same lazy hash caching and first-match rule as GetPlanet(int).
	/// </summary>
	public static CreatureData GetCreature(int dataHash)
	{
		for(int i = 0; i < s_Shared.m_CreatureData.Count; ++i)
		{
			CreatureData cd = s_Shared.m_CreatureData[i];
			if(cd.m_NameHash == 0)
			{
				cd.m_NameHash = cd.m_Name.GetHashCode();
			}

			
			if(cd.m_NameHash == dataHash)
			{
				return cd;
			}
		}
		return null;
	}

	public static List<NotificationData> GetNotifications()
	{
		return s_Shared.m_NotificationData;
	}

	public static NotificationData GetNotification(string id)
	{
		for(int i = 0; i < s_Shared.m_NotificationData.Count; ++i)
		{
			NotificationData nd = s_Shared.m_NotificationData[i];
			if(nd.m_Id == id)
			{
				return nd;
			}
		}
		return null;
	}

	/// <summary>
	/// Keyed by the hash of m_Id rather than a name, with the same lazy caching as the other hash
	/// lookups.
	/// </summary>
	public static NotificationData GetNotification(int dataHash)
	{
		for(int i = 0; i < s_Shared.m_NotificationData.Count; ++i)
		{
			NotificationData nd = s_Shared.m_NotificationData[i];
			if(nd.m_IdHash == 0)
			{
				nd.m_IdHash = nd.m_Id.GetHashCode();
			}

			
			if(nd.m_IdHash == dataHash)
			{
				return nd;
			}
		}
		return null;
	}

	public static List<BuildingData> GetBuildings()
	{
		return s_Shared.m_BuildingData;
	}

	public static BuildingData GetBuilding(string name)
	{
		for(int i = 0; i < s_Shared.m_BuildingData.Count; ++i)
		{
			BuildingData bd = s_Shared.m_BuildingData[i];
			if(bd.m_Name == name)
			{
				return bd;
			}
		}
		return null;
	}

	public static BuildingData GetBuilding(int dataHash)
	{
		for(int i = 0; i < s_Shared.m_BuildingData.Count; ++i)
		{
			BuildingData bd = s_Shared.m_BuildingData[i];
			if(bd.m_NameHash == 0)
			{
				bd.m_NameHash = bd.m_Name.GetHashCode();
			}

			
			if(bd.m_NameHash == dataHash)
			{
				return bd;
			}
		}
		return null;
	}

	public static List<WorldObjectData> GetWorldObjects()
	{
		return s_Shared.m_WorldObjectData;
	}

	public static WorldObjectData GetWorldObject(string name)
	{
		for(int i = 0; i < s_Shared.m_WorldObjectData.Count; ++i)
		{
			WorldObjectData wo = s_Shared.m_WorldObjectData[i];
			if(wo.m_Name == name)
			{
				return wo;
			}
		}
		return null;
	}

	public static WorldObjectData GetWorldObject(int nameHash)
	{
		for(int i = 0; i < s_Shared.m_WorldObjectData.Count; ++i)
		{
			WorldObjectData wo = s_Shared.m_WorldObjectData[i];
			if(wo.m_NameHash == 0)
			{
				wo.m_NameHash = wo.m_Name.GetHashCode();
			}
			
			if(wo.m_NameHash == nameHash)
			{
				return wo;
			}
		}
		return null;
	}

	public static List<ResearchData> GetResearch()
	{
		return s_Shared.m_ResearchData;
	}
	
	public static ResearchData GetResearch(string name)
	{
		for(int i = 0; i < s_Shared.m_ResearchData.Count; ++i)
		{
			ResearchData rd = s_Shared.m_ResearchData[i];
			if(rd.m_Name == name)
			{
				return rd;
			}
		}
		return null;
	}

	public static ResearchData GetResearch(int nameHash)
	{
		for(int i = 0; i < s_Shared.m_ResearchData.Count; ++i)
		{
			ResearchData rd = s_Shared.m_ResearchData[i];
			if(rd.m_NameHash == 0)
			{
				rd.m_NameHash = rd.m_Name.GetHashCode();
			}
			
			if(rd.m_NameHash == nameHash)
			{
				return rd;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first research entry that is flagged to unlock a building and whose
	/// related-building name equals bd's name. A null bd throws.
	/// </summary>
	public static ResearchData GetResearchThatUnlocksBuilding(BuildingData bd)
	{
		for(int i = 0; i < s_Shared.m_ResearchData.Count; ++i)
		{
			ResearchData rd = s_Shared.m_ResearchData[i];
			if(rd.m_UnlocksBuilding && rd.m_RelatedBuilding == bd.m_Name)
			{
				return rd;
			}
		}
		return null;
	}

	/// <summary>
	/// Indexes by the enum value, so the Resources list in the XML must hold one entry per Resource
	/// value, in enum order. A value past the end of the list throws ArgumentOutOfRangeException.
	/// </summary>
	public static ResourceData GetResourceData(Resource r)
	{
		return s_Shared.m_ResourceData[(int)r];
	}

	public static List<ResourceData> GetResources()
	{
		return s_Shared.m_ResourceData;
	}

	public static List<RecipeData> GetRecipes()
	{
		return s_Shared.m_RecipeData;
	}

	/// <summary>
	/// Reads the TextAsset at Resources path Data/Data and deserializes it as a whole Data. Any
	/// failure is logged and replaced by an empty Data, including a missing asset, where xmlText is
	/// null. Calling Load again replaces s_Shared, but lists handed out earlier still belong to the
	/// old instance.
	/// </summary>
	public static Data Load()
	{
		try
		{
			TextAsset xmlText = Resources.Load ("Data/Data") as TextAsset;
			System.Xml.XmlReader r = System.Xml.XmlReader.Create (new StringReader(xmlText.text));
			System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer( typeof( Data ) );
			s_Shared = s.Deserialize( r ) as Data;
		}
		catch(Exception e)
		{
			Debug.Log (e.Message);
			s_Shared = new Data();
		}
		return s_Shared;
	}

	/// <summary>
	/// Creates an empty Data only when none exists. It never reads the asset.
	/// </summary>
	public static void EnsureLoaded()
	{
		if(s_Shared == null)
		{
			s_Shared = new Data();
		}
	}

	static Data s_Shared;

	#endregion

	/// <summary>
	/// XmlArray names each wrapper element and XmlArrayItem names its children. Changing either
	/// string stops existing data files from reading into that list.
	/// </summary>
	[XmlArray("Buildings")][XmlArrayItem("BuildingData")]	    public List<BuildingData>		m_BuildingData	  = new List<BuildingData>();		
	[XmlArray("World Objects")][XmlArrayItem("WorldObjectData")]public List<WorldObjectData>	m_WorldObjectData = new List<WorldObjectData>();		
	[XmlArray("Recipes")][XmlArrayItem("RecipeData")] 		    public List<RecipeData>			m_RecipeData	  = new List<RecipeData>();		
	[XmlArray("Planets")] [XmlArrayItem("PlanetData")]		    public List<PlanetData>			m_PlanetData	  = new List<PlanetData>();			
	[XmlArray("Creatures")][XmlArrayItem("CreatureData")]	    public List<CreatureData>		m_CreatureData	  = new List<CreatureData>();		
	[XmlArray("Research")]	[XmlArrayItem("ResearchData")]	    public List<ResearchData>		m_ResearchData    = new List<ResearchData>();		
	[XmlArray("Notifications")][XmlArrayItem("NotificationData")]public List<NotificationData>	m_NotificationData= new List<NotificationData>();	
	[XmlArray("Resources")] [XmlArrayItem("ResourceData")]	    public List<ResourceData>		m_ResourceData	  = new List<ResourceData>();		
}
