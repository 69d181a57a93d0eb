/*
 * Builds a single floating research panel with one icon button and one level label per research
 * type, a progress bar, and the title and description of the current research. Create returns the
 * research panel that is already open, if there is one. Otherwise it builds the widgets, lays them
 * out, fills them once and wraps them in a floating frame. Update reads the current research from
 * GameController each frame. Clicking a button calls OnResearch, which maps the clicked button's
 * index to a research type and makes that type current.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoResearch : MonoBehaviour {
    public FloatingFrame m_Frame;
    private UIProgressBar m_ProgressBar;
    private UILabel m_LabelResearchName;
    private UILabel m_LabelResearchDesc;
    private List<UIButton> m_ResearchButtons;
    private List<UILabel> m_ResearchLabels;

    public static FloatingFrame Create() {
        // Only one research panel exists at a time: an existing frame of this panel type is
        // returned instead of a new one.
        FloatingFrame twin = FloatingFrame.FindTwin(MenuController.View.GLOBAL, MenuController.PanelType.RESEARCH);
        if (twin) {
            return twin;
        }

        GameObject go = new GameObject("Info Research");
        Transform transform = go.transform;

        InfoResearch info = go.AddComponent<InfoResearch>();

        info.CreateElements();
        info.Layout();
        info.AssignColors();
        // Called once here so the labels have text before the frame is first shown; after that,
        // Unity calls it every frame.
        info.Update();

        FloatingFrame frame = FloatingFrame.Create(MenuController.View.WORLD, "Research", transform, UICamera.mainCamera.transform, true, true);
        frame.m_PanelType = MenuController.PanelType.RESEARCH;
        info.m_Frame = frame;

        TweakGroup tweak = Tweak.GetGroup("UI Info Research");
        tweak.Listen(frame.gameObject, "Layout");

        return frame;
    }

    private void CreateElements() {
        // Preload researches
        List<ResearchData> researches = Data.GetResearch();
        // Looks up each research's title and description keys ahead of use; the returned strings
        // are discarded.
        for (int i = 0; i < researches.Count; ++i) {
            ResearchData rd = researches[i];
            Localize.Text(rd.m_Name + "_Title");
            Localize.Text(rd.m_Name + "_Desc");
        }

        Transform transform = this.transform;
        // Indexed by research type, so it needs one icon for each type below COUNT, in the same
        // order as the types.
        List<string> iconNames = new List<string> {
        AtlasCommonNames.Fish,
        AtlasCommonNames.Factory,
        AtlasCommonNames.Farming,
        AtlasCommonNames.School,
    };

        m_ResearchButtons = new List<UIButton>();
        m_ResearchLabels = new List<UILabel>();
        // Button i and label i both stand for research type i; OnResearch and Update rely on this
        // index mapping.
        for (int i = 0; i < (int)ResearchData.Type.COUNT; ++i) {
            UIButton button = Utils.LoadUIButtonIcon(transform, this, iconNames[i], "OnResearch");
            UILabel label = Utils.LoadUITextCommon(transform, string.Empty);

            m_ResearchButtons.Add(button);
            m_ResearchLabels.Add(label);
        }

        m_ProgressBar = Utils.LoadUIProgressBar(transform);
        m_LabelResearchName = Utils.LoadUITextHeader(transform);
        m_LabelResearchDesc = Utils.LoadUITextCommon(transform);
    }

    private void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Research");
        tweak.Listen(this.gameObject, "Layout");
        Vector3 start = (Vector3)tweak["Button Start"];
        Vector3 labelStart = (Vector3)tweak["Label Start"];
        float step = (float)tweak["Button Step"];
        int labelWidth = (int)tweak["Label Width"];
        int labelHeight = (int)tweak["Label Height"];
        int width = (int)tweak["Content Width"];
        int height = (int)tweak["Content Height"];

        for (int i = 0; i < m_ResearchButtons.Count; ++i) {
            // Each button and its label get the same offset along Science.UnitX, step times their
            // index, so each pair moves together.
            Vector3 offset = Science.UnitX * (step * i);
            m_ResearchButtons[i].transform.localPosition = start + offset;
            m_ResearchLabels[i].transform.localPosition = labelStart + offset;
            m_ResearchLabels[i].width = labelWidth;
            m_ResearchLabels[i].height = labelHeight;
        }
        m_LabelResearchDesc.width = width;
        m_LabelResearchDesc.height = height;

        float centerX = (float)tweak["Center X"];
        float titleY = (float)tweak["Title Y"];
        float descY = (float)tweak["Description Y"];
        float progressY = (float)tweak["Progress Y"];

        m_ProgressBar.transform.localPosition = new Vector3(centerX, progressY, 0f);
        m_LabelResearchName.transform.localPosition = new Vector3(centerX, titleY, 0f);
        m_LabelResearchDesc.transform.localPosition = new Vector3(centerX, descY, 0f);
    }

    private void AssignColors() {
    }

    public void Update() {
        ResearchData researchData = GameController.GetCurrentResearch();

        // With no current research the level labels keep their previous text; only the title,
        // description and progress are reset.
        if (researchData == null) {
            m_LabelResearchName.text = Localize.Text("No Active Research");
            m_LabelResearchDesc.text = string.Empty;
            m_ProgressBar.value = 0f;
        } else {
            m_ProgressBar.value = GameController.GetResearchProgress(researchData);
            // These names are indexed by research type, like the labels, so this array also needs
            // one entry per type.
            string[] researchNames = new string[] { "Military", "Industry", "Resources", "Science" };
            for (int i = 0; i < m_ResearchLabels.Count; ++i) {
                // A negative next level shows "Max"; otherwise the shown level is one higher, so a
                // nextLevel of 2 reads "Lvl 3".
                int nextLevel = GameController.GetNextResearchLevelForType((ResearchData.Type)i);
                m_ResearchLabels[i].text = Localize.Text(researchNames[i]) + "\nLvl " + (nextLevel >= 0 ? (nextLevel + 1).ToString() : "Max");
            }

            m_LabelResearchName.text = Localize.Text(researchData.m_Name + "_Title");
            m_LabelResearchDesc.text = Localize.Text(researchData.m_Name + "_Desc");
        }
    }

    /// <summary>
    /// Finds the clicked button by comparing each button with the UI camera's selected object, and
    /// makes the matching type current; if none matches, nothing changes.
    /// </summary>
    public void OnResearch() {
        for (int i = 0; i < m_ResearchButtons.Count; ++i) {
            if (m_ResearchButtons[i].gameObject == UICamera.selectedObject) {
                GameController.SetCurrentResearch((ResearchData.Type)i);
            }
        }
    }
}
