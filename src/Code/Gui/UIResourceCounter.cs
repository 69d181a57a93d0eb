using UnityEngine;

/// <summary>
/// A pair of labels, resource name on the left and count on the right, sharing one width.
/// </summary>
public class UIResourceCounter : MonoBehaviour
{

    //////////////
    // Sub-Vars //
    //////////////

    //Public
    public UILabel m_LabelType;
    public UILabel m_LabelCount;


    /////////////
    // Methods //
    /////////////

    /// <summary>
    /// Create a ResourceCounter object (pair of labels stacked onto eachother) for quicker display of resource values.
    /// </summary>
    public static UIResourceCounter Create(Transform parent)
    {
        GameObject go = new GameObject("ResourceCounter");
        go.transform.parent = parent;
        go.transform.localPosition = Science.OneVec;

        UIResourceCounter r = go.AddComponent<UIResourceCounter>();
        r.m_LabelType = Utils.LoadUITextCommon(go.transform);
        r.m_LabelCount = Utils.LoadUITextCommon(go.transform);

        r.m_LabelType.alignment = NGUIText.Alignment.Left;
        r.m_LabelCount.alignment = NGUIText.Alignment.Right;

        return r;
    }

    /// <summary>
    /// Set the horizontal distance between the component end points for the two labels
    /// </summary>
    public int Width
    {
        get { return m_LabelType.width; }
        set { m_LabelType.width = value; m_LabelCount.width = value; }
    }

    /// <summary>
    /// Set this counter to represent the resourcecount.
    /// </summary>
    public void SetValue(ResourceCount rc)
    {
        // A count of zero or less blanks both labels. This is how spare counters are cleared.
        if(rc.m_Count <= 0)
        {
            m_LabelType.text = string.Empty;
            m_LabelCount.text = string.Empty;
        }
        else
        {
            m_LabelType.text = rc.m_Resource.ToString();
            m_LabelCount.text = rc.m_Count.ToString();
        }
    }

    /// <summary>
    /// Set a series of Counter objects based on the given inventory and counters.
    /// </summary>
    public static void SetFromInventory(Inventory inv, System.Collections.Generic.List<UIResourceCounter> rcs)
    {
        SetFromResourceList(inv.m_Resources, rcs);
    }

    /// <summary>
    /// Positive counts fill the counters in list order, and leftover counters are blanked. With 3
    /// positive resources and 2 counters, the third resource is not shown.
    /// </summary>
    public static void SetFromResourceList(System.Collections.Generic.List<ResourceCount> resources, System.Collections.Generic.List<UIResourceCounter> counters)
    {
        //Actual counter
        int counterIndex = 0;

        //Look through the given stuff
        for (int i = 0; i < resources.Count; i++)
        {
            //Shortcut
            ResourceCount rc = resources[i];

            //Skip things we don't own
            if (rc.m_Count <= 0)
            {
                continue;
            }

            //Get the right UI object
            counters[counterIndex].SetValue(rc);

            counterIndex++;


            //Cap the total at the counter count
            if (counterIndex >= counters.Count)
            {
                break;
            }
        }

        //Clear the rest of the displays
        for (int i = counterIndex; i < counters.Count; i++)
        {
            counters[i].SetValue(ResourceCount.Zero);
        }
    }
}
