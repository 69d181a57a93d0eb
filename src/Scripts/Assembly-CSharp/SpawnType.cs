/*
 * Serializable settings for one spawnable object type: coverage range, terrain-level range and
 * chance.
 */
using System;
using UnityEngine;
using Rando;

[Serializable]
public class SpawnType
{
	public string m_WorldObjectType;
	public float m_CoverageMin;
	public float m_CoverageMax;
	public int m_MinTerrainLevel;
	public int m_MaxTerrainLevel;
	public float m_Chance;

	public SpawnType()
	{
	}
}
