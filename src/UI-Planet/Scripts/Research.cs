/*
 * A research topic carries a type, the amount of research it needs and a list of recipe addenda.
 * ModifyRecipe passes a recipe through every addendum in order, and each addendum changes the
 * recipe only when its principal output matches. ResearchProgress records the progress made on a
 * topic under its name and can be serialized.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResearchData
{
  public string m_Name;
  public int m_NameHash;
  public string m_DebugDesc;
  public enum Type
  {
    MILITARY,
    INDUSTRIAL,
    AGRICULTURAL,
    SCIENCE,
    /// <summary>
    /// COUNT comes last, so its value equals the number of real types.
    /// </summary>
    COUNT
  };
  public Type m_Type;
  public float m_ResearchRequired;
  public bool m_OpenInEditor;
  public bool m_UnlocksBuilding;
  public string m_RelatedBuilding;

  public List<RecipeAddendum> m_RecipeChanges;

  public ResearchData()
  {
    m_Name = null;
    // Both constructors give the same default requirement of 37.
    m_ResearchRequired = 37.0f;
    m_RecipeChanges = new List<RecipeAddendum>();
  }

  public ResearchData(string name)
  {
    m_Name = name;
    // Only this constructor fills m_NameHash; the parameterless one leaves it zero.
    m_NameHash = name.GetHashCode();
    m_ResearchRequired = 37.0f;
    m_RecipeChanges = new List<RecipeAddendum>();
  }

  public void ModifyRecipe(RecipeData recipe)
  {
    for (int i=0;i<m_RecipeChanges.Count;i++)
    {
      m_RecipeChanges[i].ModifyRecipe(recipe);
    }
  }
};

[System.Serializable]
public class ResearchProgress
{
  public string m_ID;
  public float m_Progress;

  public ResearchProgress()
  {
    m_ID = null;
    m_Progress = 0.0f;
  }

  public ResearchProgress(ResearchData rd)
  {
    // Progress is tied to the topic by name, not by hash.
    m_ID = rd.m_Name;
    m_Progress = 0.0f;
  }
};
