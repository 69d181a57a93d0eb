/*
 * Shows a floating world-space panel for a command building, with a centered description chosen by
 * the command's concrete type and a Cancel button. Create reuses a frame already found for the
 * target. Otherwise it builds the container, its widgets, layout and text, then wraps the
 * container in a FloatingFrame that follows the target. Each Update refreshes the text while the
 * target exists and destroys the frame once it is gone.
 */
using UnityEngine;

public class InfoCommand : MonoBehaviour {
	public UIButton m_Cancel;
	public UILabel m_Description;
	public CommandBuilding m_Target;
	public FloatingFrame m_Frame;

	void CreateElements(InfoCommand i) {
		Transform t = i.transform;
		m_Description = Utils.LoadUITextCommon(t);
		m_Cancel = Utils.LoadUIButtonText(t, i, "Cancel", "OnCancel");
	}

	void Layout() {
		TweakGroup g = Tweak.GetGroup("UI Info Command");
		g.Listen(gameObject, "Layout");

		m_Description.alignment = NGUIText.Alignment.Center;
		m_Description.width = (int)g["Text Width"];
		m_Description.transform.localPosition = (Vector3)g["Text Pos"];
		m_Cancel.transform.localPosition = (Vector3)g["Cancel Offset"];
    }

	void AssignColors() {
	}

	/// <summary>
	/// m_Frame is assigned in Create after SetTarget. Once the target object is destroyed, the
	/// Unity null check fails and the whole frame is removed.
	/// </summary>
	void Update() {
		if (m_Target) {
			UpdateTargetInfo();
		} else {
			Destroy(m_Frame.gameObject);
		}
	}

	public void SetTarget(CommandBuilding target) {
		m_Target = target;
		if (m_Target) {
			UpdateTargetInfo();
		}
	}

	void UpdateTargetInfo() {
		CommandRally rally;
		CommandHarvest harvest;
		CommandPrioritize prioritize;

		// set label text
		if ((rally = m_Target as CommandRally) != null) {
			m_Description.text = Localize.Text("Rally Peabs to this position");

		} else if ((harvest = m_Target as CommandHarvest) != null) {
			m_Description.text = Localize.Text("Harvest") + " " + Localize.Text(harvest.m_HarvestType.ToString());
		} else if ((prioritize = m_Target as CommandPrioritize) != null) {
			m_Description.text = Localize.Text("Prioritize work in this area");
		} else {
			m_Description.text = string.Empty;
		}
	}

    public static FloatingFrame Create(CommandBuilding target) {
		FloatingFrame existing = FloatingFrame.FindTwin(MenuController.View.WORLD, target.gameObject);
        if (existing) {
            return existing;
        }
        GameObject go = new GameObject("UI Command Info");
        var containerT = go.transform;
        var script = go.AddComponent<InfoCommand>();
        script.CreateElements(script);
        script.Layout();
        script.AssignColors();
        script.SetTarget(target);

        FloatingFrame f = FloatingFrame.Create(MenuController.View.WORLD, "Command", containerT, UICamera.mainCamera.transform, true, true);
        f.SetFollowTarget(target.gameObject, true);
        script.m_Frame = f;
        TweakGroup g = Tweak.GetGroup("UI Info Command");
        g.Listen(f.gameObject, "Layout");
        return f;
    }

	public void OnCancel() {
		if (m_Target) {
			m_Target.Destruct();
		}
	}
}
