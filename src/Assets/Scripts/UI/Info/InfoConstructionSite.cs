/*
 * Info panel for a building under construction, with a name line, an overall progress bar, a
 * Cancel button and per-resource progress entries. UpdateTargetInfo fills these from a
 * ConstructionSite, or from the ship's own inventory and requirements for a Ship that is still
 * under construction. Other targets leave the widgets unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfoConstructionSite : InfoBuilding {
	UIProgressBar m_ProgressBar;
	UIButton m_Cancel;
	UILabel m_Name;
	List<UIResourceProgress> m_Resources;

	public override void CreateElements(Building target) {
		Transform t = transform;
		m_Name = Utils.LoadUITextCommon(t);
		m_ProgressBar = Utils.LoadUIProgressBar(t);
		m_Cancel = Utils.LoadUIButtonText(t, this, "Cancel", "OnCancel");
		m_Resources = new List<UIResourceProgress>();
		m_Resources.Add(UIResourceProgress.Create(t));
	}

    public override void Layout() {
		TweakGroup g = Tweak.GetGroup("UI Info Construction Site");
		g.Listen(gameObject, "Layout");

		m_Name.width = (int)g["Name Width"];
		m_Name.transform.localPosition = (Vector3)g["Name Position"];
		m_ProgressBar.transform.localPosition = (Vector3)g["Progress Offset"];
		m_Cancel.transform.localPosition = (Vector3)g["Cancel Offset"];
		Vector3 startPos = (Vector3)g["Progress Start Pos"];
		Vector3 stepX = (Vector3)g["Progress Step X"];
		Vector3 stepY = (Vector3)g["Progress Step Y"];
		int rW = (int)g["Progress Width"];
		int rH = (int)g["Progress Height"];
		// Entries fill a two-column grid: index 3 gives row 1, column 1, so it sits at startPos +
		// stepX + stepY.
		for (int i = 0; i < m_Resources.Count; i++) {
			UIResourceProgress r = m_Resources[i];
			int row = i / 2;
			int col = i % 2;
			r.transform.localPosition = startPos + stepX * col + stepY * row;
			r.Width = rW;
			r.Height = rH;
		}
		if (m_Frame != null ) {
			m_Frame.Layout();
		}
	}

	public override void UpdateTargetInfo() {
		ConstructionSite site = m_Target as ConstructionSite;
		if (site != null) {
			m_Name.text = Localize.Text("Constructing:") + " " + Localize.Text(site.m_Product.m_Data.m_Name);
			m_ProgressBar.value = site.GetProgress();
			// Layout is rerun whenever this returns true, so every entry in m_Resources gets its
			// position and size again.
			if (UIResourceProgress.SetFromInventoryAndNeeds(site.m_Inventory, site.m_Product.m_Data.m_Requirements, m_Resources)) {
				Layout();
			}
		} else {
			Ship ship = m_Target as Ship;
			if (ship != null) {
				if (ship.UnderConstruction()) {
					m_ProgressBar.value = ship.GetProgress();
					if (UIResourceProgress.SetFromInventoryAndNeeds(ship.m_Inventory, ship.m_Data.m_Requirements, m_Resources)) {
						Layout();
					}
				}
			}
		}
	}

	public void OnCancel() {
		// Only a ConstructionSite can be cancelled here; for a Ship target the button does
		// nothing.
		ConstructionSite cs = m_Target as ConstructionSite;
		if (cs) {
			cs.CancelOrder();
		}
	}
}
