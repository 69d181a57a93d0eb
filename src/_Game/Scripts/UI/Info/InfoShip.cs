/*
 * Shows a ship's overall progress bar and its resource progress in the building-style info panel.
 * While the ship is under construction, the resources are measured against the build requirements
 * in the ship data. Otherwise they are measured against the ship's mission requirements. Whenever
 * the resource widgets report a change, the layout is done again.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoShip : InfoBuilding {
    private UIProgressBar m_ProgressBar;
    private List<UIResourceProgress> m_Resources;

    public override void CreateElements(Building target) {
        Transform transform = this.transform;

        m_ProgressBar = Utils.LoadUIProgressBar(transform);

        m_Resources = new List<UIResourceProgress>();
        // Only one resource progress widget is created, and SetFromInventoryAndNeeds works with
        // this list.
        for (int i = 0; i < 1; ++i) {
            m_Resources.Add(UIResourceProgress.Create(transform));
        }
    }

    public override void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Ship");
        tweak.Listen(this.gameObject, "Layout");

        // Position of the progress bar
        m_ProgressBar.transform.localPosition = (Vector3)tweak["Progress Offset"];
        Vector3 progressStart = (Vector3)tweak["Progress Start Pos"];
        Vector3 progressStepX = (Vector3)tweak["Progress Step X"];
        Vector3 progressStepY = (Vector3)tweak["Progress Step Y"];
        int progressWidth = (int)tweak["Progress Width"];
        for (int i = 0; i < m_Resources.Count; ++i) {
            UIResourceProgress progress = m_Resources[i];
            // Grid placement puts index i in column i % 2 and row i / 2, so i = 3 would sit one X
            // step and one Y step from the start.
            int vertical = i / 2;
            int horizontal = i % 2;
            progress.transform.localPosition = progressStart + (progressStepX * horizontal) + (progressStepY * vertical);
            progress.Width = progressWidth;
        }

        if (m_Frame != null) {
            m_Frame.Layout();
        }
    }

    public override void UpdateTargetInfo() {
        // A target that is not a Ship leaves the panel unchanged.
        Ship ship = m_Target as Ship;
        if (ship != null) {
            if (ship.UnderConstruction()) {
                m_ProgressBar.value = ship.GetProgress();
                bool refresh = UIResourceProgress.SetFromInventoryAndNeeds(ship.m_Inventory, ship.m_Data.m_Requirements, m_Resources);
                // A true result means the widgets changed, so positions and widths are applied
                // again.
                if (refresh) {
                    Layout();
                }
            } else {
                m_ProgressBar.value = ship.GetProgress();
                bool refresh = UIResourceProgress.SetFromInventoryAndNeeds(ship.m_Inventory, ship.m_MissionRequirements, m_Resources);
                if (refresh) {
                    Layout();
                }
            }
        }
    }
}
