/*
 * Builds and drives the info panel for a building that runs recipes: a worker bar, a production
 * limit field, an on/off toggle, optional per-recipe toggles and two four-slot yield tables for
 * this year and last year. CreateElements must run first, because Layout, AssignColors and the
 * handlers use the widgets it makes and the m_Target it sets. UpdateTargetInfo pulls yields and
 * the active flag from the building into the widgets. The toggle and limit handlers push user
 * edits back into the building and its planet. The production limit is stored on the planet for
 * each output resource, not on the building.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoRecipeBuilding : InfoBuilding {
    private UIWorkerBar m_WorkerBar;
    private UIInput m_Limit;
    private UILabel m_LabelYieldThisYear;
    private UILabel m_LabelYieldLastYear;
    private UISprite m_FrameYieldThis;
    private UISprite m_FrameYieldLast;
    private UIToggle m_ToggleEnabled;
    /// <summary>
    /// One toggle per recipe, with index i matching recipe i; the list stays empty when the
    /// building has one recipe or none.
    /// </summary>
    private List<UIToggle> m_ToggleInputs;
    private List<UIResourceCounter> m_YieldThisResources;
    private List<UIResourceCounter> m_YieldLastResources;

    public override void CreateElements(Building target) {
        Transform parent = this.transform;

        // Check the outputs of all the recipes, if it is the same, only a single toggle will suffice
        List<RecipeData> recipes = target.m_Data.m_WorkingRecipes;
        bool singleToggle = recipes.Count > 1;
        for (int i = 1; i < recipes.Count; i++) {
            if (recipes[i].m_Outputs[0].m_Resource != recipes[0].m_Outputs[0].m_Resource) {
                singleToggle = false;
                break;
            }
        }

        // Always show all the toggles, by default
        m_ToggleInputs = new List<UIToggle>();
        // Recipe toggles appear only with two or more recipes. Each is labelled with the resource
        // of that recipe's first input and starts from the building's current active state for
        // that recipe.
        if (recipes.Count > 1) {
            for (int i = 0; i < recipes.Count; i++) {
                UIToggle toggle = Utils.LoadUIToggle(parent, recipes[i].m_Inputs[0].m_Resource.ToString());
                toggle.value = target.IsRecipeActive(i);

                toggle.onChange.Add(new EventDelegate(OnToggleRecipes));
                m_ToggleInputs.Add(toggle);
            }
        }

        // Creat UIElements
        m_WorkerBar = UIWorkerBar.Create(parent, target);
        m_LabelYieldThisYear = Utils.LoadUITextCommon(parent);
        m_LabelYieldLastYear = Utils.LoadUITextCommon(parent);
        m_Limit = Utils.LoadUIResourceLimit(parent);
        m_ToggleEnabled = Utils.LoadUIToggle(parent, Localize.Text("Active: "));
        m_ToggleEnabled.onChange.Add(new EventDelegate(OnToggleChanged));

        m_FrameYieldThis = Utils.LoadUIBackground(parent);
        m_FrameYieldLast = Utils.LoadUIBackground(parent);

        EventDelegate.Add(m_Limit.onChange, OnLimitChanged);

        m_YieldThisResources = new List<UIResourceCounter>();
        m_YieldLastResources = new List<UIResourceCounter>();

        // Four counters per yield table; SetFromResourceList fills these lists in
        // UpdateTargetInfo.
        for (int i = 0; i < 4; ++i) {
            m_YieldThisResources.Add(UIResourceCounter.Create(parent));
            m_YieldLastResources.Add(UIResourceCounter.Create(parent));
        }

        // The target is stored only after all widgets exist, and UpdateLimit below reads from the
        // parameter rather than from this field.
        m_Target = target;

        UpdateLimit(target);
    }

    public override void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Recipe Building");
        tweak.Listen(this.gameObject, "Layout");

        m_WorkerBar.transform.localPosition = (Vector3)tweak["Worker Bar Pos"];
        m_WorkerBar.Width = (int)tweak["Worker Bar Width"];

        m_Limit.transform.localPosition = (Vector3)tweak["Limit Pos"];

        m_ToggleEnabled.transform.localPosition = (Vector3)tweak["Toggle Pos"];

        // Skipped when no recipe toggles were created, so a single-recipe building gets no toggle
        // grid.
        if (m_ToggleInputs.Count > 0) {
            Utils.GenerateGrid(m_ToggleInputs.Count, 2, (Vector3)tweak["Toggles Start"], (float)tweak["Toggle Step X"], (float)tweak["Toggle Step Y"], delegate (int i, Vector3 v) {
                m_ToggleInputs[i].transform.localPosition = v;
                m_ToggleInputs[i].GetComponent<UIWidget>().width = (int)tweak["Toggle Width"];
            });
        }

        Vector3 invStart = (Vector3) tweak["Inventory Start Pos"];
        float invStepX = (float) tweak["Inventory Step X"];
        float invStepY = (float) tweak["Inventory Step Y"];
        int invWidth = (int) tweak["Inventory Width"];

        m_LabelYieldThisYear.text = "Yield This Year:";
        m_LabelYieldThisYear.transform.localPosition = (Vector3)tweak["Yield This Text"];
        Utils.GenerateGrid(m_YieldThisResources.Count, 2, (Vector3)tweak["Yield This Start"], invStepX, invStepY, delegate(int i, Vector3 v) {
            m_YieldThisResources[i].transform.localPosition = v;
            m_YieldThisResources[i].Width = invWidth;
        });

        m_LabelYieldLastYear.text = "Yield Last Year:";
        m_LabelYieldLastYear.transform.localPosition = (Vector3)tweak["Yield Last Text"];
        Utils.GenerateGrid(m_YieldThisResources.Count, 2, (Vector3)tweak["Yield Last Start"], invStepX, invStepY, delegate(int i, Vector3 v) {
            m_YieldLastResources[i].transform.localPosition = v;
            m_YieldLastResources[i].Width = invWidth;
        });

        // Position yield background frames
        m_FrameYieldThis.depth = m_FrameYieldLast.depth = 0;
        m_FrameYieldThis.transform.localPosition = new Vector3((float)tweak["Yield Frame X"], (float)tweak["Yield Frame Y 1"], 0f);
        m_FrameYieldLast.transform.localPosition = new Vector3((float)tweak["Yield Frame X"], (float)tweak["Yield Frame Y 2"], 0f);
        m_FrameYieldThis.width = m_FrameYieldLast.width = (int)tweak["Yield Frame Width"];
        m_FrameYieldThis.height = m_FrameYieldLast.height = (int)tweak["Yield Frame Height"];

        if (m_Frame) {
            m_Frame.Layout();
        }
    }

    public override void AssignColors() {
        base.AssignColors();

        TweakGroup uiColors = Tweak.GetGroup("UIColorPalette");
        m_FrameYieldThis.color = m_FrameYieldLast.color = (Color)uiColors["Background Light"];
    }

    public override void UpdateTargetInfo() {
        // Without a target, because CreateElements has not run or the target object was destroyed,
        // there is nothing to show and the widgets keep their last values.
        if (!m_Target) {
            return;
        }

        //  Show the inventory
        UIResourceCounter.SetFromResourceList(m_Target.m_YieldTally.m_TallyThisYear, m_YieldThisResources);
        UIResourceCounter.SetFromResourceList(m_Target.m_YieldTally.m_TallyLastYear, m_YieldLastResources);

        // Update toggle, because it can be toggled from elsewhere too
        if (m_Target.m_Active != m_ToggleEnabled.value) {
            m_ToggleEnabled.value = m_Target.m_Active; // This will call OnToggleChanged!
        }
    }

    public void OnToggleChanged() {
        if (m_Target) {
            m_Target.m_Active = m_ToggleEnabled.value;
        }
    }

    /// <summary>
    /// Pushes the state of every recipe toggle, not just the one clicked, so after any click the
    /// building's recipe flags match the whole set of toggles.
    /// </summary>
    public void OnToggleRecipes() {
        for (int i = 0; i < m_ToggleInputs.Count; ++i) {
            m_Target.SetRecipeActive(i, m_ToggleInputs[i].value);
        }
    }

    /// <summary>
    /// Applies the typed number as the planet's limit for the building's primary output. Text that
    /// fails to parse is ignored. A value equal to the stored limit writes nothing, so a repeat
    /// call with the same text does nothing. Negative numbers are clamped: typing -5 stores 0 and
    /// rewrites the field to 0.
    /// </summary>
    public void OnLimitChanged() {
        Resource resource = m_Target.GetPrimaryOutput();
        int limit = m_Target.m_Planet.GetProductionLimitFor(resource);
        int input;
        if (int.TryParse(m_Limit.value, out input) && limit != input) {
            input = Mathf.Max(0, input);
            m_Target.m_Planet.SetProductionLimitFor(resource, input);
            m_Limit.value = input.ToString();
        }
    }

    /// <summary>
    /// Shows the planet's current limit for the target's primary output; it takes the building as a
    /// parameter, so it does not depend on m_Target.
    /// </summary>
    public void UpdateLimit(Building target) {
        Resource resource = target.GetPrimaryOutput();
        int value = target.m_Planet.GetProductionLimitFor(resource);
        m_Limit.value = value.ToString();
    }
}
