using UnityEngine;

/// <summary>
/// Shows a peab's name and age over a box. Create does not run Layout or AssignColors, so the owner
/// must call them.
/// </summary>
public class UIPeabInfo : MonoBehaviour
{
    //////////////
    // Sub-Vars //
    //////////////


    //Public
    public UILabel m_LabelName;
    public UILabel m_LabelAge;
    public UISprite m_Background;


    /////////////
    // Methods //
    /////////////


    public static UIPeabInfo Create(Transform parent)
    {
        //Create the framework
        GameObject go = new GameObject("Peab Info");
        go.transform.parent = parent;
        go.transform.localPosition = Science.OneVec;

        UIPeabInfo info = go.AddComponent<UIPeabInfo>();

        info.m_LabelName = Utils.LoadUITextCommon(go.transform);
        info.m_LabelAge = Utils.LoadUITextCommon(go.transform);

        info.m_Background = Utils.LoadUIBox(go.transform);

        info.m_LabelName.alignment = NGUIText.Alignment.Left;
        info.m_LabelAge.alignment = NGUIText.Alignment.Right;

        return info;
    }

    /// <summary>
    /// Assigns all the UI sizes based on the tweak vars.
    /// </summary>
    public void Layout()
    {
        TweakGroup group = Tweak.GetGroup("UI Peab Info");
        // Listen re-runs Layout when the tweak group changes.
        group.Listen(this.gameObject, "Layout");

        m_Background.width = (int)group["Width"];
        m_Background.height = (int)group["Height"];
        m_Background.depth = 0;

        // Both labels share the "Text Height" y and differ only in x.
        Vector3 v = Science.UnitY * (float)group["Text Height"];
        v.x = (float)group["Name X"];
        m_LabelName.transform.localPosition = v;
        // Each label spans the full background width. With left and right alignment, the name and
        // age sit at opposite ends.
        m_LabelName.width = m_Background.width;

        v.x = (float)group["Age X"];
        m_LabelAge.transform.localPosition = v;
        m_LabelAge.width = m_Background.width;
    }

    /// <summary>
    /// Set the UI colors according to the UI Color Palette Tweak Group. Run Layout() before this.
    /// </summary>
    public void AssignColors()
    {
        TweakGroup group = Tweak.GetGroup("UIColorPalette");
        group.Listen(this.gameObject, "AssignColors");

        m_Background.color = (Color)group["Background Light"];
    }

    //
    // Show the info for a given peab
    //
    public void SetForPeab(Peab p)
    {
        // A null peab blanks both labels.
        if (p == null)
        {
            m_LabelName.text = "";
            m_LabelAge.text = "";
            return;
        }

        m_LabelName.text = p.m_GivenName;

        // Age is floored for display, so 4.9 shows as 4.
        int ageFloor = Mathf.FloorToInt(p.m_Age);
        m_LabelAge.text = Localize.Text("Age") + " " + ageFloor;
    }
}
