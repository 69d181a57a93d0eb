/*
 * Shows a floating panel for a creature with its name and a health percentage. Create returns an
 * existing frame for the creature if one is found. Otherwise it builds the labels, lays them out
 * and sets the target, then wraps the container in a FloatingFrame that is titled with the
 * creature's data name and follows it. Update keeps the text current and destroys the container's
 * parent once the creature is gone.
 */
using UnityEngine;

public class InfoCreature : MonoBehaviour {
    public Creature m_Target;

    public UILabel m_LabelName;
    public UILabel m_TitleHealth;
    public UILabel m_LabelHealth;

    public static FloatingFrame Create(Creature target) {
        FloatingFrame existing = FloatingFrame.FindTwin(MenuController.View.WORLD, target.gameObject);
        if (existing) {
            return existing;
        }
        GameObject containerGO = new GameObject("Info Creature");
        var containerT = containerGO.transform;
        var script = containerGO.AddComponent<InfoCreature>();
        script.CreateElements(containerT);
        script.Layout();
        script.AssignColors();
        script.SetTarget(target);

        FloatingFrame f = FloatingFrame.Create(MenuController.View.WORLD, target.m_Data.m_Name, containerT, UICamera.mainCamera.transform, true, true);
        f.SetFollowTarget(target.gameObject, true);
        TweakGroup g = Tweak.GetGroup("UI Info Creature");
        g.Listen(f.gameObject, "Layout");
        return f;
    }

    void CreateElements(Transform container) {
        m_LabelName = Utils.LoadUITextCommon(container);
        m_TitleHealth = Utils.LoadUITextCommon(container, "Health:");
        m_LabelHealth = Utils.LoadUITextCommon(container);
    }

    void Layout() {
        TweakGroup g = Tweak.GetGroup("UI Info Creature");
        g.Listen(gameObject, "Layout");

        m_LabelName.alignment = NGUIText.Alignment.Left;

        int width = (int)g["Width"];
        m_LabelName.width = width;
        float startHeight = (float)g["Start Height"];
        float heightOffset = (float)g["Height Offset"];
        // Only one title/value row exists, so the offset multiplier is 0 and the pair sits at
        // Start Height.
        Utils.LayoutTextPair(m_TitleHealth, m_LabelHealth, width, Science.UnitY * (startHeight + 0f * heightOffset));
    }

    void AssignColors() {
        TweakGroup g = Tweak.GetGroup("UIColorPalette");
        g.Listen(gameObject, "AssignColors");
    }

    void Update() {
        if (!m_Target) {
            Destroy(transform.parent.gameObject);
            return;
        }
        UpdateTargetInfo();
    }

    public void SetTarget(Creature target) {
        m_Target = target;
        if (m_Target) {
            UpdateTargetInfo();
        }
    }

    void UpdateTargetInfo() {
        m_LabelName.text = m_Target.m_Data.m_Name;
        // Health is scaled to a percent, rounded to nearest and capped at 100. Health 0.424 gives
        // 42.9, which floors to 42; 0.999 gives 100.4, which is capped to 100.
        m_LabelHealth.text = Mathf.FloorToInt(Mathf.Min(100f, 100f * m_Target.m_Health + 0.5f)).ToString();
    }
}
