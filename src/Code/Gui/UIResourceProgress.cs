using UnityEngine;

/// <summary>
/// Resource name and held/needed count over a background box.
/// </summary>
public class UIResourceProgress : MonoBehaviour
{
     /////////////
     // Sub-Var //
     /////////////

    // Public

    /// <summary>
    /// Label that contains the name of the resource to view.
    /// </summary>
    public UILabel m_LabelType;

    /// <summary>
    /// Label that contains the number of resources to display.
    /// </summary>
    public UILabel m_LabelCount;

    /// <summary>
    /// The background of this resource display
    /// </summary>
    public UISprite m_Background;


    /////////////
    // Methods //
    /////////////

    /// <summary>
    /// Create a ResourceProgress object (pair of labels over a background box) for quicker display of resource values.
    /// </summary>
    public static UIResourceProgress Create(Transform parent)
    {
        GameObject go = new GameObject("ResourceProgress");
        go.transform.parent = parent;
        go.transform.localPosition = Science.OneVec;
        go.transform.localScale = Science.OneVec;

        UIResourceProgress r = go.AddComponent<UIResourceProgress>();
        r.m_LabelType = Utils.LoadUITextCommon(go.transform);
        r.m_LabelCount = Utils.LoadUITextCommon(go.transform);

        r.m_LabelType.alignment = NGUIText.Alignment.Left;
        r.m_LabelCount.alignment = NGUIText.Alignment.Right;

        r.m_Background = Utils.LoadUIBox(go.transform);

        // The background draws behind the name label, and the count label sits on top.
        r.m_Background.depth = 1;
        r.m_LabelType.depth = 2;
        r.m_LabelCount.depth = 3;

        TweakGroup group = Tweak.GetGroup("UIColorPalette");

        r.m_Background.color = (Color)group["Info Box"];

        return r;
    }

    /// <summary>
    /// Set the horizontal distance between the component end points for the two labels
    /// </summary>
    public int Width
    {
        get { return m_Background.width; }
        set
        {
            // Labels are 2 units narrower than the box so their text does not touch its edges.
            m_LabelType.width = value - 2;
            m_LabelCount.width = value - 2;
            m_Background.width = value;
        }
    }

    /// <summary>
    /// Set the height of the background and align the labels to its top
    /// </summary>
    public int Height
    {
        get { return m_Background.height; }
        set
        {
            m_Background.height = value;
            // Each label is offset by half the height difference, using the label height at the
            // time of assignment. For example, a 40-high box with a 20-high label gives y = 10.
            m_LabelType.transform.localPosition = Science.UnitY * (0.5f * (float)(value - m_LabelType.height));
            m_LabelCount.transform.localPosition = m_LabelType.transform.localPosition;
        }
    }

    /// <summary>
    /// Set the value of this panel.
    /// </summary>
    public void SetValue(Resource r, int held, int needed)
    {
        // needed of zero or less blanks both labels, which is how spare rows are cleared.
        if(needed <= 0)
        {
            m_LabelType.text = string.Empty;
            m_LabelCount.text = string.Empty;
        }
        else
        {
            m_LabelType.text = r.ToString();
            m_LabelCount.text = held.ToString() + '/' + needed.ToString();
        }
    }

    /// <summary>
    /// Returns true if it had to create a new ui item.
    /// </summary>
    public static bool SetFromInventoryAndNeeds(Inventory inv, System.Collections.Generic.List<ResourceCount> needs, System.Collections.Generic.List<UIResourceProgress> rcs)
    {
        bool ret = false;

        //Actual counter
        int counterIndex = 0;

        // Adds one row per extra need, parented beside the first row, so rcs must already hold at
        // least one row when it has to grow.
        if(rcs.Count < needs.Count)
        {
            ret = true;
            for(int i = rcs.Count; i < needs.Count; i++)
            {
                rcs.Add(Create(rcs[0].transform.parent));
            }
        }

        //Look through the needs
        for (int i = 0; i < needs.Count; i++)
        {
            //Shortcut
            ResourceCount rc = needs[i];
            int need = rc.m_Count;
            // For example, need 10 with 4 held shows "4/10".
            int have = inv.GetCountForType(rc.m_Resource);

            //Get the right UI object
            rcs[counterIndex].SetValue(rc.m_Resource, have, need);
            counterIndex++;
            
            //Cap the total at the counter count (assuming they're in the same order)
            if (counterIndex >= rcs.Count)
            {
                break;
            }
        }

        //Clear the rest of the displays
        for (int i = counterIndex; i < rcs.Count; i++)
        {
            // The resource passed is irrelevant here, because needed 0 blanks the labels.
            rcs[i].SetValue(Resource.BOOZE, 0, 0);
        }

        return ret;
    }
}
