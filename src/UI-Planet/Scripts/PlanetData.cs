/*
 * Describes one planet as public fields: name and hash, ecology, map colour, which land forms
 * apply, spawn settings, food and wood type names, and radius.
 */
using UnityEngine;

[System.Diagnostics.DebuggerDisplay ("{m_Name}")]
public class PlanetData
{
  public bool m_OpenInEditor;
  public string m_Name;
  public int m_NameHash;

  public Ecology m_Ecology;
  public Color m_MapColor;

  public bool m_LandFormContinents;
  public bool m_LandFormCraters;
  public bool m_LandFormArchipelago;
  public bool m_LandFormRivers;
  public bool m_LandFormFissures;
  public bool m_Hollow;

  public int m_SpawnCardCount;

  public string m_FoodType;
  public string m_WoodType;

  /// <summary>
  /// The radius is 1 unless a loader sets it.
  /// </summary>
  public float m_Radius = 1.0f;

  public PlanetData()
  {
    m_Name = null;
  }

  public PlanetData(string name)
  {
    m_Name = name;
  }

  public SpawnedObjectData[] m_SpawnData;
};
