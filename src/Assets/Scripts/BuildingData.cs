/*
 * Static description of a building type: placement flags, prefab paths, construction requirements,
 * recipes, build time, collision and working geometry, profession and info-panel style. It also
 * holds fields the placement preview reads. Instances come from either constructor, and
 * DefaultNumWorkers derives a starting worker count from whichever recipe list is present.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

[DebuggerDisplay("{m_Name}")]
public class BuildingData
{
    // the type of "About info" that should be displayed in the info panel
    public enum InfoDisplayType
    {
        PRODUCTION = 0,
        DISPOSAL,
        UNIQUE
    };

    public bool m_OpenInEditor;
	public bool m_CanBuildOnLand;
    public bool m_CanBuildOnWater;
	public string m_Name;
	public string m_CodeName;
    public string[] m_PrefabPaths;
	public List<ResourceCount> m_Requirements;
	public List<RecipeData> m_CoreRecipes = null;
    /// <summary>
    /// Runtime-only list that is never serialized. Whenever it is non-null, DefaultNumWorkers reads
    /// it in place of m_CoreRecipes.
    /// </summary>
    [System.NonSerialized]
    public List<RecipeData> m_WorkingRecipes = null;
	public float m_BuildTime;
    public float m_CollisionRadius;
    public float m_CollisionX;
    public float m_CollisionZ;
    public float m_WorkingRadius;
    public int m_WorkNeighborCnt;
    public Profession m_Profession;
	public InfoDisplayType m_InfoDisplayType;

    //
    // Should only be used by placement preview:
    //
    public BuildingCollisionLayer m_CollLayer;
    public BuildingZoneType m_ZoneType;
    public int m_NameHash;
    public int m_TriangleSize;
    public int m_MinPopulation;
    public string m_PropertyMarkerTag;

    public BuildingData()
    {
        m_Name = null;
    }

    public BuildingData(string name)
    {
        m_Name = name;
        m_WorkingRecipes = null;
        m_BuildTime = 0.0f;
    }

    /// <summary>
    /// A non-null m_WorkingRecipes decides alone, so an empty working list returns 0 even if core
    /// recipes exist. Only a null working list falls back to m_CoreRecipes, and any non-empty list
    /// gives exactly one worker.
    /// </summary>
    public int DefaultNumWorkers()
    {
        if (m_WorkingRecipes != null)
        {
            if (m_WorkingRecipes.Count > 0)
            {
                return 1;
            }
        }

        else if (m_CoreRecipes != null)
        {
            if(m_CoreRecipes.Count > 0)
            {
                return 1;
            }
        }

        return 0;
    }
}
