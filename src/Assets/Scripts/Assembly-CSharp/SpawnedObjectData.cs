/*
 * Plain settings record for spawning the world object named in m_WorldObject: coverage,
 * shore-distance and elevation bounds, and fill and clumping factors.
 */
using UnityEngine;

public class SpawnedObjectData
{
	public bool				m_OpenInEditor;
	public string			m_WorldObject;

	public enum HumanNamesForTerrainElevations
	{
		OCEAN_LOW,
		OCEAN_HIGH,
		LAND_LOW,
		LAND_MID,
		LAND_HIGH,
	}

	public float			m_CoverageMin;
	public float			m_CoverageMax;
	public float			m_ShoreDistanceMin;
	public float			m_ShoreDistanceMax = 9000.1f;
	public int				m_MinElevation;
	public int				m_MaxElevation;
	public float			m_FillPercent;
	public bool				m_RiseToOceanHeight;

	public float			m_CoveragePercent;
	public float			m_ClumpingFactor;
	public float			m_FillingFactor;
}
