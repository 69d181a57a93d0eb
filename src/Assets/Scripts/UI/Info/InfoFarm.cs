/*
 * Info panel for a farm building, with recipe toggles, a worker bar, crop maturity, this year's
 * and last year's yield counters, an active toggle and a production limit input. CreateElements
 * builds the widgets and wires their change events to handlers that write straight back to the
 * target building or its planet. UpdateTargetInfo pulls the yield tallies, the highest maturity
 * for a Farm and the active flag from the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfoFarm : InfoBuilding {

    public override void CreateElements(Building target) {
        Transform t = transform;

		// a toggle for each recipe
		List<RecipeData> recipes = target.m_Data.m_WorkingRecipes;

		m_ToggleInputs = new List<UIToggle>();
        // Recipe toggles exist only when there is more than one working recipe, and each is
        // labelled by its first input resource; toggle i controls recipe i. The handler is added
        // after the initial value is set, so seeding a toggle does not call OnToggleRecipes.
        if(recipes.Count > 1) {
			for(int i = 0; i < recipes.Count; i++) {
				UIToggle toggle = Utils.LoadUIToggle(t, recipes[i].m_Inputs[0].m_Resource.ToString());
				toggle.value = target.IsRecipeActive(i);
				toggle.onChange.Add(new EventDelegate(OnToggleRecipes));
				m_ToggleInputs.Add(toggle);
			}
		}
		m_WorkerBar = UIWorkerBar.Create(t, target);

		m_LabelCropMaturity = Utils.LoadUITextCommon(t);
		m_ProgressCropMaturity = Utils.LoadUIProgressBar(t);

		m_LabelYieldThisYear = Utils.LoadUITextCommon(t);
		m_LabelYieldLastYear = Utils.LoadUITextCommon(t);
		m_Limit = Utils.LoadUIResourceLimit(t);
		m_ToggleEnabled = Utils.LoadUIToggle(t, Localize.Text("Active: "));
		m_ToggleEnabled.onChange.Add(new EventDelegate(OnToggleChanged));
		m_FrameYieldThis = Utils.LoadUIBackground(t);
		m_FrameYieldLast = Utils.LoadUIBackground(t);
		EventDelegate.Add(m_Limit.onChange, OnLimitChanged);
		m_YieldThisResources = new List<UIResourceCounter>();
		m_YieldLastResources = new List<UIResourceCounter>();
		// There are four counters per year, and SetFromResourceList fills these fixed lists.
		for (int i = 0; i < 4; i++) {
			m_YieldThisResources.Add(UIResourceCounter.Create(t));
			m_YieldLastResources.Add(UIResourceCounter.Create(t));
		}

		// m_Target must be set before UpdateLimit writes m_Limit.value, because OnLimitChanged is
		// already attached to that input's onChange and reads m_Target.
		m_Target = target;
		UpdateLimit(target);
	}

	UISprite m_FrameYieldThis;
	UISprite m_FrameYieldLast;
	UIToggle m_ToggleEnabled;
	List<UIToggle> m_ToggleInputs;
	List<UIResourceCounter> m_YieldThisResources;
	List<UIResourceCounter> m_YieldLastResources;

	UIWorkerBar m_WorkerBar;
	UIInput m_Limit;
	UILabel m_LabelCropMaturity, m_LabelYieldThisYear, m_LabelYieldLastYear;
	UIProgressBar m_ProgressCropMaturity;

	public override void Layout() {
		TweakGroup g = Tweak.GetGroup("UI Info Farm");
        g.Listen(gameObject, "Layout");

        m_WorkerBar.transform.localPosition = (Vector3)g["Worker Bar Pos"];
		m_WorkerBar.Width = (int)g["Worker Bar Width"];
		m_Limit.transform.localPosition = (Vector3)g["Limit Pos"];
		m_ToggleEnabled.transform.localPosition = (Vector3)g["Toggle Pos"];

		// The maturity label resizes its height to fit the wrapped text, and its progress bar
		// background takes the same width.
		m_LabelCropMaturity.text = Localize.Text("Crop will be harvested when they are full grown.\nCurrent crop maturity:");
		m_LabelCropMaturity.alignment = NGUIText.Alignment.Center;
		m_LabelCropMaturity.overflowMethod = UILabel.Overflow.ResizeHeight;
		int maturityWidth = (int)g["Maturity Width"];
		m_LabelCropMaturity.width = maturityWidth;
		
		m_ProgressCropMaturity.backgroundWidget.width = maturityWidth;
		m_LabelCropMaturity.transform.localPosition = (Vector3)g["Maturity Label Pos"];
		m_ProgressCropMaturity.transform.localPosition = (Vector3)g["Maturity Progress Pos"];

		if(m_ToggleInputs.Count > 0) {
			Utils.GenerateGrid(m_ToggleInputs.Count, 2, (Vector3)g["Toggles Start"], (float)g["Toggle Step X"], (float)g["Toggle Step Y"], (i, v) => {
				m_ToggleInputs[i].transform.localPosition = v;
				m_ToggleInputs[i].GetComponent<UIWidget>().width = (int)g["Toggle Width"];
			});
		}

		Vector3 startPos = (Vector3)g["Inventory Start Pos"];
		float stepX = (float)g["Inventory Step X"];
		float stepY = (float)g["Inventory Step Y"];
		int inventoryWidth = (int)g["Inventory Width"];
		m_LabelYieldThisYear.text = "Yield This Year:";
		m_LabelYieldThisYear.transform.localPosition = (Vector3)g["Yield This Text"];
		Utils.GenerateGrid(m_YieldThisResources.Count, 2, (Vector3)g["Yield This Start"], stepX, stepY, (i, v) => {
			m_YieldThisResources[i].transform.localPosition = v;
			m_YieldThisResources[i].Width = inventoryWidth;
		});
		m_LabelYieldLastYear.text = "Yield Last Year:";
		m_LabelYieldLastYear.transform.localPosition = (Vector3)g["Yield Last Text"];
		Utils.GenerateGrid(m_YieldThisResources.Count, 2, (Vector3)g["Yield Last Start"], stepX, stepY, (i, v) => {
			m_YieldLastResources[i].transform.localPosition = v;
			m_YieldLastResources[i].Width = inventoryWidth;
		});

		// Both yield backgrounds get depth 0 and share X, width and height; only their Y differs.
		m_FrameYieldThis.depth = m_FrameYieldLast.depth = 0;
		m_FrameYieldThis.transform.localPosition = new Vector3((float)g["Yield Frame X"], (float)g["Yield Frame Y 1"], 0f);
		m_FrameYieldLast.transform.localPosition = new Vector3((float)g["Yield Frame X"], (float)g["Yield Frame Y 2"], 0f);
		m_FrameYieldThis.width = m_FrameYieldLast.width = (int)g["Yield Frame Width"];
		m_FrameYieldThis.height = m_FrameYieldLast.height = (int)g["Yield Frame Height"];

		if (m_Frame) {
			m_Frame.Layout();
		}
	}


	public override void AssignColors() {
		base.AssignColors();
		TweakGroup g = Tweak.GetGroup("UIColorPalette");
		m_FrameYieldThis.color = m_FrameYieldLast.color = (Color)g["Background Light"];
	}

	public override void UpdateTargetInfo() {
		if (!m_Target) return;
		UIResourceCounter.SetFromResourceList(m_Target.m_YieldTally.m_TallyThisYear, m_YieldThisResources);
		UIResourceCounter.SetFromResourceList(m_Target.m_YieldTally.m_TallyLastYear, m_YieldLastResources);

		Farm farm = m_Target as Farm;
		if(farm) {
			m_ProgressCropMaturity.value = farm.GetHighestMaturity();
		}
		// The toggle is written only when it differs, since a write fires OnToggleChanged, which
		// copies the same value back to the target.
		if (m_Target.m_Active != m_ToggleEnabled.value) {
			m_ToggleEnabled.value = m_Target.m_Active;
		}
	}

	public void OnToggleChanged() {
		if (m_Target) {
			m_Target.m_Active = m_ToggleEnabled.value;
		}
	}

	public void OnToggleRecipes() {
		// Any single change pushes every toggle's state to its recipe index.
		for(int i = 0; i < m_ToggleInputs.Count; i++) {
			m_Target.SetRecipeActive(i, m_ToggleInputs[i].value) ;
		}
	}

	public void OnLimitChanged() {
		Resource outputResource = m_Target.GetPrimaryOutput();
		int limit = m_Target.m_Planet.GetProductionLimitFor(outputResource);
		int newLimit;
		// Non-numeric input and a value equal to the current limit are ignored. Negative values
		// are clamped: typing -5 with a limit of 10 stores 0 and rewrites the field to 0.
		if (int.TryParse(m_Limit.value, out newLimit)) {
			if (limit != newLimit) {
				newLimit = Mathf.Max(0, newLimit);
				m_Target.m_Planet.SetProductionLimitFor(outputResource, newLimit);
				m_Limit.value = newLimit.ToString();
			}
		}
	}

	public void UpdateLimit(Building target) {
		// Seeds the input with the planet's current limit for the building's primary output.
		Resource outputResource = target.GetPrimaryOutput();
		int limit = target.m_Planet.GetProductionLimitFor(outputResource);
		m_Limit.value = limit.ToString();

	}
}
