using UnityEngine;

/// <summary>
/// One building type's worker assignment on a planet, shown as held/max with arrows to add or
/// remove workers.
/// </summary>
public class UIProfessionPicker : MonoBehaviour
{
    public delegate void Callback(Profession p, int increment);

    //////////////
    // Sub-Vars //
    //////////////


    //Public

    /// <summary>
    /// Label holder for the name of this profession.
    /// Also handles the boundaries for the entire Panel.
    /// </summary>
    public UILabel m_LabelTitle;
    public UILabel m_LabelAmount;
    public UISprite m_Background;
    public UILabel m_LabelWarning;
    public UIButton m_ButtonLeft;
    public UIButton m_ButtonRight;
    public PlanetManager m_Planet;
    public BuildingData m_Data;


    /////////////
    // Methods //
    /////////////


    /// <summary>
    /// Create the UI component for showing a profession with peab assignment buttons and indicators.
    /// </summary>
    public static   UIProfessionPicker Create(Transform parent, PlanetManager planet, BuildingData buildingType)
    {
        // No picker is built for a null building type.
        if (buildingType == null)
        {
            return null;
        }

        GameObject go = new GameObject("Profession Picker");
        go.transform.parent = parent;
        go.transform.localPosition = Science.OneVec;

        UIProfessionPicker p = go.AddComponent<UIProfessionPicker>();
        p.m_LabelTitle = Utils.LoadUITextCommon(go.transform);
        p.m_LabelAmount = Utils.LoadUITextCommon(go.transform);
        p.m_LabelWarning = Utils.LoadUITextCommon(go.transform);
        p.m_Background = Utils.LoadUIBox(go.transform);

        // Both arrows call the same OnClick, which tells them apart by which button was pressed.
        p.m_ButtonLeft = Utils.LoadUIButtonArrowLeft(go.transform, p, "OnClick");
        p.m_ButtonRight = Utils.LoadUIButtonArrowRight(go.transform, p, "OnClick");
        // The warning stays hidden until MatchTarget finds a shortage.
        p.m_LabelWarning.gameObject.SetActive(false);

        //Assign the target
        p.m_Data = buildingType;
        // m_Data must be set before Layout runs, because Layout reads its name.
        p.m_Planet = planet;

        //Fix up the layout and shiz
        p.Layout();
        p.AssignColors();

        return p;
    }

    /// <summary>
    /// Assigns all the UI sizes based on the tweak vars.
    /// </summary>
    public void Layout()
    {
        TweakGroup group = Tweak.GetGroup("UI Common");
        // Listen re-runs Layout when the "UI Common" tweaks change.
        group.Listen(this.gameObject, "Layout");

        m_Background.height = (int)group["Profession Picker Box Height"];
        m_Background.width = (int)group["Profession Picker Box Width"];
        m_Background.depth = 0;
        m_LabelTitle.transform.localPosition = Science.UnitY * (float)group["Profession Picker Title Height"];
        m_LabelAmount.transform.localPosition = Science.UnitY * (float)group["Profession Picker Amount Height"];

        //Make them fit the background's width
        m_LabelTitle.width = m_Background.width;
        m_LabelAmount.width = m_Background.width;

        //Move the buttons into position
        int dist = m_Background.width / 2 - (int)group["Profession Picker Box Button Inset"];
        m_ButtonLeft.transform.localPosition = (Science.UnitX * -dist);
        m_ButtonRight.transform.localPosition = (Science.UnitX * dist);

        m_LabelTitle.text = Localize.Text(m_Data.m_Name);

        //Make the warning text fit nice
        m_LabelWarning.transform.localPosition = Science.UnitY * (float)group["Profession Picker Warning Height"];
        m_LabelWarning.width = (int)group["Profession Picker Warning Width"];
        m_LabelWarning.alignment = NGUIText.Alignment.Center;
        m_LabelWarning.color = Color.red;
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

    
    /////////////
    // Inputs //
    ///////////


    /// <summary>
    /// Adjust the total workers of this Planet by 1 in the correct direction.
    /// </summary>
    public void OnClick()
    {
        if (!m_Planet)
        {
            return;
        }

        // Any press other than the left arrow counts as +1.
        int increment = (UICamera.currentTouch.pressed == m_ButtonLeft.gameObject) ? -1 : 1;
        m_Planet.AdjustWorkersGlobally(m_Data, increment);
        // The labels refresh immediately instead of waiting for the next Update.
        MatchTarget();
    }


    /////////////
    // Display //
    /////////////


    /// <summary>
    /// X width of this panel
    /// </summary> 
    public int Width
    {
        get { return m_LabelTitle.width; }
        set 
        {
            m_LabelTitle.width = value;
            m_LabelAmount.width = value;
            m_Background.width = value;
            Layout();
        }
    }

    /// <summary>
    /// Refresh the amount labels and the warning to match the planet's work assignments.
    /// </summary>
    public void MatchTarget()
    {
        // Without a planet, all three stay 0, so the label reads "0 / 0" in grey and no warning
        // shows.
        int max = 0;
        int held = 0;
        int free = 0;
        if (m_Planet)
        {
            m_Planet.GetGlobalWorkAssignments(m_Data, out free, out held, out max);
        }

        m_LabelAmount.text = held + " / " + max;
        // Grey marks a building type with no worker slots.
        Color c = (max == 0) ? Color.grey : Color.white;
        m_LabelTitle.color = c;
        m_LabelAmount.color = c;

        //Show the warning if we have none free
        if (free < held)
        {
            // For example, held 5 with 2 free shows "Only 2 Available!".
            if (free == 0)
            {
                m_LabelWarning.text = "0 Available!";
            }
            else
            {
                m_LabelWarning.text = "Only " + free + " Available!";
            }
            m_LabelWarning.gameObject.SetActive(true);
        }
        else
        {
            m_LabelWarning.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This is used to check if we need to move multiple UIProfessionPickers out of the way so those words fit.
    /// </summary>
    public bool IsWarningActive()
    {
        // This checks only the label's own active flag, not whether its parents are active.
        return m_LabelWarning.gameObject.activeSelf;
    }

    public void Update()
    {
        // Assignments are re-read every frame, so the labels track changes made elsewhere.
        MatchTarget();
    }
}
