/*
 * Lists the peabs living in a house, using a fixed number of info slots equal to the occupancy
 * capacity.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoHouse : InfoBuilding {
	UILabel m_Title;
	List<UIPeabInfo> m_PeabInfo;
	public override void CreateElements(Building target) {
		Transform t = transform;
		m_Title = Utils.LoadUITextCommon(t);
		m_PeabInfo = Utils.CreatePeabList(t, HabitationManager.c_OccupancyCapacity);
		m_Title.text = Localize.Text("House - Current Occupants:");
	}

    public override void Layout() {
		TweakGroup g = Tweak.GetGroup("UI Info House");
        g.Listen(gameObject, "Layout");

		m_Title.transform.localPosition = (Vector3)g["Title Pos"];
		m_Title.width = (int)g["Title Width"];
		Utils.LayoutPeabList(m_PeabInfo, (Vector3)g["Peab Info Pos"], g);
		if(m_Frame) {
			m_Frame.Layout();
		}
	}

	public override void UpdateTargetInfo() {
		var list = m_Target.m_Planet.GetPeabs();
		int count = 0;
		// Scans all planet peabs and fills slots in order with those whose house is this target,
		// stopping when the slots run out. With 3 slots and 1 occupant, slot 0 shows it and slots
		// 1 and 2 are cleared with null.
		for (int i = 0; i < list.Count && count < m_PeabInfo.Count; i++) {
			Peab p = list[i];
			if (p == null || p.m_House != m_Target) continue;
			m_PeabInfo[count].SetForPeab(p);
			++count;
		}
		for(int i = count; i< m_PeabInfo.Count; i++) {
			m_PeabInfo[i].SetForPeab(null);
		}
	}
}
