/*
 * Info panel for a disposal site, with a worker bar and a progress bar showing how full the site's
 * inventory is. A standard grid of resource counters is filled from that inventory on each
 * UpdateTargetInfo.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoDisposalSite : InfoBuilding {

	UIWorkerBar m_WorkerBar;
	UIProgressBar m_ProgressBar;
	List<UIResourceCounter> m_Resources;

	public override void CreateElements(Building target) {
		Transform t = transform;
		m_ProgressBar = Utils.LoadUIProgressBar(t);
		m_Resources = Utils.CreateStandardInventory(t);
		m_WorkerBar = UIWorkerBar.Create(t, target);
	}

    public override void Layout() {
        TweakGroup g = Tweak.GetGroup("UI Info Disposal Site");
        g.Listen(gameObject, "Layout");

        m_WorkerBar.transform.localPosition = (Vector3)g["Worker Bar Pos"];
        m_WorkerBar.Width = (int)g["Worker Bar Width"];
		m_ProgressBar.transform.localPosition = (Vector3)g["Progress Pos"];
		m_ProgressBar.GetComponent<UISprite>().width = (int)g["Progress Width"];
		Utils.LayoutStandardInventory(m_Resources, (Vector3)g["Inventory Pos"], null);
		// After the widgets are positioned, the owning frame, when set, is laid out again as well.
		if (m_Frame) {
			m_Frame.Layout();
		}
	}

	public override void UpdateTargetInfo() {
		float progress = m_Target.m_Inventory.GetFilledRatio();
		m_ProgressBar.value = progress;
		UIResourceCounter.SetFromInventory(m_Target.m_Inventory, m_Resources);
	}
}
