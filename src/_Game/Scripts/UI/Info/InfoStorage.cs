/*
 * Shows a building's inventory as a fill-level progress bar plus the standard grid of resource
 * counters, both refreshed from the target's inventory on each UpdateTargetInfo.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoStorage : InfoBuilding {
    private UIProgressBar m_ProgressBar;
    private List<UIResourceCounter> m_Resources;

    public override void CreateElements(Building target) {
        Transform transform = this.transform;

        m_ProgressBar = Utils.LoadUIProgressBar(transform);
        m_Resources = Utils.CreateStandardInventory(transform);
    }

    public override void Layout() {
        TweakGroup tweak = Tweak.GetGroup("UI Info Storage");
        tweak.Listen(this.gameObject, "Layout");

        m_ProgressBar.transform.localPosition = (Vector3)tweak["Progress Pos"];
        Utils.LayoutStandardInventory(m_Resources, (Vector3)tweak["Inventory Pos"]);
    }

    /// <summary>
    /// Reads m_Target without a null check, so a target must be set before this runs.
    /// </summary>
    public override void UpdateTargetInfo() {
        float ratio = m_Target.m_Inventory.GetFilledRatio();
        m_ProgressBar.value = ratio;
        UIResourceCounter.SetFromInventory(m_Target.m_Inventory, m_Resources);
    }
}
