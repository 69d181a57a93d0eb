using System.Collections.Generic;
using UnityEngine;

public class RecipeAddendum
{
  public bool m_OpenInEditor;
  public Resource m_PrincipalOutput;
  public List<ResourceCount> m_InputAdjustments;
  public List<RecipeOutput> m_OutputAdjustments;
  public float m_OutputPerManYearDelta;

  public RecipeAddendum ()
  {
    m_InputAdjustments = new List<ResourceCount> ();
    m_OutputAdjustments = new List<RecipeOutput> ();
    m_OutputPerManYearDelta = 0.0f;
  }

  /// <summary>
  /// Only recipes whose first output is m_PrincipalOutput are changed, and a recipe with no outputs
  /// never is.
  /// </summary>
  public void ModifyRecipe (RecipeData recipe)
  {
    // if the principle output does no match, bail, we don't need to bother adding these
    if (recipe.m_Outputs.Count <= 0 || recipe.m_Outputs [0].m_Resource != m_PrincipalOutput)
      return;

    // Inputs merge counts into entries with the same resource. Outputs are appended as new entries
    // even if that resource is already listed, so each call adds again.
    ResourceCount.AppendList (recipe.m_Inputs, m_InputAdjustments);
    recipe.m_Outputs.AddRange (m_OutputAdjustments);
    recipe.m_OutputPerManYear += m_OutputPerManYearDelta;
  }
};

public class RecipeOutput
{
  public Resource m_Resource;
  public int m_Count;
  public float m_EducatedChance;	// chance to produce, scaled by education level
  public float m_RandomChance = 1.0f;	// chance to produce regardless of education

  public RecipeOutput ()
  {
    m_Resource = Resource.NONE;
    m_Count = 0;
    m_RandomChance = 1.0f;
    m_EducatedChance = 0.0f;
  }

  public RecipeOutput (ResourceCount rc)
  {
    m_Resource = rc.m_Resource;
    m_Count = rc.m_Count;
    m_RandomChance = 1.0f;
    m_EducatedChance = 0.0f;
  }
};

public class RecipeData
{
  public bool m_OpenInEditor;

  public List<ResourceCount> m_Inputs;
  public List<RecipeOutput> m_Outputs;
  public float m_OutputPerManYear;

  public RecipeData()
  {
    m_Inputs = new List<ResourceCount>();
    m_Outputs = new List<RecipeOutput>();
    m_OutputPerManYear = 100;
  }

  public RecipeData(RecipeData clone)
  {
    m_OpenInEditor = clone.m_OpenInEditor;
    // Only the lists are copied. ResourceCount is a struct, so inputs are independent, but
    // RecipeOutput is a class, so the clone shares output objects with the source.
    m_Inputs = new List<ResourceCount>(clone.m_Inputs);
    m_Outputs = new List<RecipeOutput>(clone.m_Outputs);
    m_OutputPerManYear = clone.m_OutputPerManYear;
  }

  public bool IsResourceNeeded(Resource r)
  {
    for (int res = 0; res < m_Inputs.Count; ++res)
    {
      if (m_Inputs[res].m_Resource == r)
      {
        return true;
      }
    }
    return false;
  }

  public Resource GetPrimaryOutput()
  {
    // A first output with a zero or negative count is treated as producing nothing.
    if (m_Outputs.Count < 1 || m_Outputs[0].m_Count <= 0)
    {
      // UI Reference: NPC Status Column Recipe. Resource produced by the recipe.
      return Resource.NONE;
    }
    return m_Outputs[0].m_Resource;
  }

  /// <summary>
  /// consumed and produced must be fixed-size lists, such as the scratch pads, with a slot for
  /// every resource. Once no slot is free, further adds are dropped.
  /// </summary>
  public void PerformRecipe(List<ResourceCount> consumed, List<ResourceCount> produced, float education_level)
  {
    ResourceCount.ClearFixedList(consumed);
    ResourceCount.ClearFixedList(produced);
    for (int i=0;i<m_Inputs.Count;i++)
    {
      ResourceCount.AddToFixedList(consumed, m_Inputs[i]);
    }

    for (int c = 0; c < m_Outputs.Count; c++)
    {
      RecipeOutput rc = m_Outputs[c];
      // Two independent rolls, and the output is produced if either passes. E.g. random 0.2 and
      // educated 0.5 at education 0.5 gives 0.2 + 0.25 - 0.05 = 0.4.
      bool isRandom = Random.Range(0.0f,1.0f) <= rc.m_RandomChance;
      bool isEducated = Random.Range(0.0f,1.0f) <= rc.m_EducatedChance * education_level;
      if (isRandom || isEducated)
        ResourceCount.AddToFixedList(produced, rc.m_Resource, rc.m_Count);
    }
  }

  public string GetTooltip()
  {
    // The tooltip describes only the first input and the first output.
    Resource input = (m_Inputs.Count>0) ? m_Inputs[0].m_Resource : Resource.NONE;
    Resource output = (m_Outputs.Count>0) ? m_Outputs[0].m_Resource : Resource.NONE;
    if (input != Resource.NONE && output != Resource.NONE)
    {
      // UI Reference: NPC Status Column Recipe. Recipe that produces one specific resource from another.
      return string.Format("{0} {1}, {2} {3}",
        Localize.Text("Consuming"),
        Localize.Text(input.ToString()),
        Localize.Text("Producing"),
        Localize.Text(output.ToString()));
    }
    if (input != Resource.NONE)
    {
      // UI Reference: NPC Status Column Recipe. Recipe that only consumes resources, but does not produce any. - Getting rid of + (resource).
      return string.Format("{0} {1}",
        Localize.Text("Getting rid of"),
        Localize.Text(input.ToString()));
    }
    // UI Reference: NPC Status Column Recipe. Recipe that only produces resources, but does not consume any. - Generating + (resource).
    return string.Format("{0} {1}",
      Localize.Text("Generating"),
      Localize.Text(output.ToString()));
  }
};
