/*
 * ResourceData maps a resource to its icon and colours, while ResourceCount is a value pair of
 * resource and amount with helpers for two kinds of list. A fixed list has one slot per resource:
 * ClearFixedList resets every slot, and AddToFixedList fills the first slot that either matches
 * the resource or is empty. AppendList instead merges counts into a list that grows, adding an
 * entry for each resource it has not seen. ResourceProbability adds a chance to a count for
 * display.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Diagnostics.DebuggerDisplay ("{m_Name}")]
public class ResourceData
{
  public bool m_OpenInEditor;

  public Resource m_Resource;
  public string m_Icon;
  public Color m_IconColor;
  public Color m_CubeColorA;
  public Color m_CubeColorB;

  public ResourceData()
  {
    m_Resource = Resource.NONE;
  }

  public ResourceData(Resource r)
  {
    m_Resource = r;
  }
};

[System.Serializable]
public struct ResourceCount
{
  public Resource m_Resource;
  public int m_Count;

  public static readonly ResourceCount Zero = new ResourceCount (Resource.NONE, 0);
  public static readonly ResourceCount Food = new ResourceCount (Resource.FOOD, 1);
  public static readonly ResourceCount Tool = new ResourceCount (Resource.TOOL, 1);
  public static readonly ResourceCount Weapon = new ResourceCount (Resource.WEAPONS, 1);
  /// <summary>
  /// Static lists pre-sized to Resource.COUNT slots of Zero, ready for the fixed-list helpers.
  /// </summary>
  static public List<ResourceCount> s_ScratchPadA;
  static public List<ResourceCount> s_ScratchPadB;

  static ResourceCount()
  {
    s_ScratchPadA = new List<ResourceCount>();
    s_ScratchPadB = new List<ResourceCount>();
    for (int i=0;i <(int)Resource.COUNT; i++)
    {
      s_ScratchPadA.Add(Zero);
      s_ScratchPadB.Add(Zero);
    }
  }

  public ResourceCount(Resource r, int count)
  {
    m_Resource = r;
    m_Count = count;
  }

  public ResourceCount Add(int count)
  {
    return new ResourceCount (m_Resource, m_Count + count);
  }

  public ResourceCount Sub(int count)
  {
    // Subtraction clamps at zero, so 3 minus 5 gives 0; Add has no such bound.
    return new ResourceCount (m_Resource, Mathf.Max (0, m_Count - count));
  }

  public string AsString()
  {
    // A zero count reads as the localized word for nothing rather than "0" and a resource name.
    if (m_Count == 0)
    {
      return Localize.Text ("Nothing");
    }
    return m_Count.ToString () + " " + Utils.GetDescription (m_Resource);
  }

  public override string ToString ()
  {
    return AsString ();
  }

  /// <summary>
  /// Resets slots to Zero without removing them, so the list keeps its length and every slot
  /// becomes free again.
  /// </summary>
  public static void ClearFixedList(List<ResourceCount> list)
  {
    for (int i=0;i<list.Count;i++)
      list[i] = Zero;
  }

  public static void AddToFixedList(List<ResourceCount> list, ResourceCount rc)
  {
    AddToFixedList(list, rc.m_Resource, rc.m_Count);
  }

  public static void AddToFixedList(List<ResourceCount> list, Resource r, int c)
  {
    for (int i=0;i<list.Count;i++)
    {
      ResourceCount lrc = list[i];
      // The first slot that holds r or is empty takes the count, e.g. [FOOD 2, NONE 0] plus FOOD 3
      // gives [FOOD 5, NONE 0]. If no slot matches and none is empty, nothing is added.
      if (lrc.m_Resource == r || lrc.m_Resource == Resource.NONE)
      {
        lrc.m_Resource = r;
        lrc.m_Count += c;
        list[i] = lrc;
        break;
      }
    }
  }

  /// <summary>
  /// Each appended entry adds to the first main entry with the same resource, or else goes on the
  /// end, e.g. [FOOD 2] merged with [FOOD 1, TOOL 4] becomes [FOOD 3, TOOL 4].
  /// </summary>
  public static void AppendList(List<ResourceCount> main_list, List<ResourceCount> appended_list)
  {
    for (int i=0;i<appended_list.Count;i++)
    {
      ResourceCount ac = appended_list[i];
      bool appended = false;
      for (int j = 0; j < main_list.Count; j++)
      {
        if (main_list[j].m_Resource == ac.m_Resource)
        {
          // append the count and break out
          appended = true;

          ResourceCount ic = main_list[j];
          ic.m_Count += ac.m_Count;
          main_list[j] = ic;

          break;
        }
      }
      if (appended == false)
      {
        main_list.Add (ac);
      }
    }
  }
};

[System.Serializable]
public struct ResourceProbability
{
  public Resource m_Resource;
  public int m_Count;
  public float m_Chance;

  public ResourceProbability(Resource r, int count, float chance)
  {
    m_Resource = r;
    m_Count = count;
    m_Chance = chance;
  }

  public string AsString()
  {
    if (m_Count == 0)
    {
      return "Nothing";
    }
    // m_Chance is a fraction shown as a percentage with three decimals, so 0.25 reads as 25.000%.
    return m_Count.ToString () + " " + Utils.GetDescription (m_Resource) + " at a " + (m_Chance * 100.0f).ToString ("0.000") + "% chance";
  }

  public override string ToString ()
  {
    return AsString ();
  }
};
