/*
 * Info panel for an observatory, with a worker bar plus a progress bar and a right-aligned time
 * label that show the planet's invasion timer.
 */
using System;
using UnityEngine;

public class InfoObservatory : InfoBuilding {

	UIWorkerBar m_WorkerBar;
	UIProgressBar m_ProgressBar;
	UILabel m_LabelExplanation;
	UILabel m_LabelTime;
	public override void CreateElements(Building target) {
		Transform t = transform;
		m_ProgressBar = Utils.LoadUIProgressBar(t);
		m_WorkerBar = UIWorkerBar.Create(t, target);
		m_LabelExplanation = Utils.LoadUITextCommon(t);
		m_LabelExplanation.text = Localize.Text("Time until next invasion:");
		m_LabelTime = Utils.LoadUITextCommon(t);
	}

    public override void Layout() {
        TweakGroup g = Tweak.GetGroup("UI Info Observatory");
        g.Listen(gameObject, "Layout");
		
		m_WorkerBar.transform.localPosition = (Vector3)g["Worker Bar Pos"];
		m_WorkerBar.Width = (int)g["Worker Bar Width"];
		m_ProgressBar.transform.localPosition = (Vector3)g["Progress Pos"];
		m_ProgressBar.GetComponent<UISprite>().width = (int)g["Progress Width"];
		m_LabelExplanation.transform.localPosition = (Vector3)g["Explain Pos"];
		m_LabelExplanation.width = (int)g["Explain Width"];
		m_LabelExplanation.alignment = NGUIText.Alignment.Left;
		m_LabelTime.transform.localPosition = (Vector3)g["Time Pos"];
		m_LabelTime.width = (int)g["Time Width"];
		m_LabelTime.alignment = NGUIText.Alignment.Right;
		if (m_Frame) {
			m_Frame.Layout();
		}
	}

	public override void UpdateTargetInfo() {
		// Returns early without a target or planet, leaving the previous values shown.
		if (!m_Target) return;
		PlanetManager planet = m_Target.m_Planet;
		if (!planet) return;
		float invasion = planet.GetInvasionTimer();
		// The bar rises as the timer drops, clamped to 0..1: a timer of 0.25 gives 0.75, and any
		// timer of 1 or more gives 0.
		float ratio = Mathf.Clamp01(1f - invasion / 1f);
		m_ProgressBar.value = ratio;
		// The timer is shown with two decimals, then a space and the localized unit: 1.234 becomes
		// 1.23 followed by that unit.
		m_LabelTime.text = string.Format("{0:0.00} ", invasion) + Localize.Text("Years");
	}
}
