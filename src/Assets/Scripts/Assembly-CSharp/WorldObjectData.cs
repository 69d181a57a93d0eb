/*
 * Describes one kind of world object: its resources, audio names, seasonal growth timings, harvest
 * values and collision radius. The debugger shows each instance by m_Name.
 */
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

[DebuggerDisplay("{m_Name}")]
public class WorldObjectData
{
	public ResourceProbability[]		m_Resources;

	public bool							m_OpenInEditor;
	public int							m_NameHash;
	public string						m_Name;
	public string						m_CodeName;
	public string						m_AudioHarvesting;
	public string						m_AudioHarvested;
	public string						m_AudioHarvestPost;
	public string[]						m_ResourcePaths;		// list of resources.xml/<Resource>/name that this world object can hold

	public float						m_PlantingSeasonCenter;
	public float						m_PlantingSeasonRange;
	public float						m_GrowingSeasonCenter;
	public float						m_GrowingSeasonRange;
	public float						m_TimeToGrow;
	public float						m_WitheringSeasonCenter;
	public float						m_WitheringSeasonRange;
	public float						m_CollisionRadius;

	public float						m_FullyGrownQuantity;
	public float						m_HarvestTime;
	public bool							m_RiseToOceanHeight;		// implies less sink that usual

	// rendering parameters
	public int							m_DitherLevel;

	public WorldObjectData ()
	{
		m_Name = null;
	}

	/// <summary>
	/// m_NameHash comes from name.GetHashCode, so the parameterless constructor leaves it 0.
	/// </summary>
	public WorldObjectData (string name)
	{
		m_Name = name;
		m_NameHash = name.GetHashCode();
	}

	/// <summary>
	/// Treats the first entry of m_Resources as the main one and returns Resource.NONE when the
	/// array is empty. m_Resources must not be null.
	/// </summary>
	public Resource MainResource ()
	{
		if (m_Resources.Length <= 0)
		{
			return Resource.NONE;
		}

		return m_Resources[0].m_Resource;
	}
}
