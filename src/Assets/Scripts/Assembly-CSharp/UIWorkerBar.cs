/*
 * Worker selector for one building. Arrow buttons step the building's desired worker count between
 * 0 and 3, and the bar shows that count over a fixed maximum of 3. Each frame it compares the
 * workers actually on the building with the desired count. When short, it shows a red warning that
 * states how many are present. Layout follows the selector bar, with extra label positions from
 * the shared "UI Common" tweak group.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIWorkerBar : MonoBehaviour
{
    public Building m_Target;

    public UILabel m_LabelText;
    public UISprite m_Background;
    public UISprite m_Icon;
    public UILabel m_LabelWorkersAssigned;
    public UILabel m_LabelWorkersAvailable;
    public UIButton m_ButtonLeft;
    public UIButton m_ButtonRight;

    public List<UISelectorInfo> m_Info;
    public int m_Index;

    /// <summary>
    /// Identical to Create.
    /// </summary>
    static public UIWorkerBar CreateWithProfession(Transform parent, Building target)
    {
        return Create(parent, target);
    }

    static public UIWorkerBar Create(Transform parent, Building target)
    {
        var go = new GameObject("WorkerBar");
        go.transform.parent = parent;
        go.transform.localPosition = Science.OneVec;
        go.transform.localScale = Science.OneVec;

        var bar = go.AddComponent<UIWorkerBar>();
        bar.m_Target = target;
        bar.m_LabelText = Utils.LoadUITextHeader(go.transform);
        // Placeholder text until Update replaces it; Update returns early when the target or its
        // planet is null, so the placeholder stays in that case.
        bar.m_LabelText.text = "0 / 3";
        bar.m_Background = Utils.LoadUIBox(go.transform);
        bar.m_ButtonLeft = Utils.LoadUIButtonArrowLeft(go.transform, bar, "OnClick");
        bar.m_ButtonRight = Utils.LoadUIButtonArrowRight(go.transform, bar, "OnClick");
        
        bar.m_LabelWorkersAssigned = Utils.LoadUITextCommonLocalized(go.transform, "Workers assigned to this type of building.");
        bar.m_LabelWorkersAvailable = Utils.LoadUITextCommon(go.transform);
        // Hidden until Update finds the building short of its desired workers.
        bar.m_LabelWorkersAvailable.gameObject.SetActive(false);

        bar.AssignColors();

        return bar;
    }

    public void Layout()
    {
        var skin = Tweak.GetGroup("UI Common");
        skin.Listen(gameObject, "Layout");

        m_Background.height = (int)skin["Selector Box Height"];
        m_Background.depth = 0;
        m_LabelText.depth = m_Background.depth + 1;

        int worker_bar_text_width = (int)skin["Worker Bar Text Width"];
        m_LabelWorkersAssigned.alignment = NGUIText.Alignment.Center;
        m_LabelWorkersAssigned.transform.localPosition = (Vector3)skin["Worker Bar Title Pos"];
        m_LabelWorkersAssigned.width = worker_bar_text_width;
        m_LabelWorkersAvailable.alignment = NGUIText.Alignment.Center;
        m_LabelWorkersAvailable.transform.localPosition = (Vector3)skin["Worker Bar Available Pos"];
        m_LabelWorkersAvailable.width = worker_bar_text_width;

        // Arrows are placed symmetrically, inset from the background edges, as in the selector
        // bar.
        int button_half_width = m_Background.width / 2 - (int)skin["Selector Box Button Inset"];
        m_ButtonLeft.transform.localPosition = Science.UnitX * (float)-button_half_width;
        m_ButtonRight.transform.localPosition = Science.UnitX * (float)button_half_width;
    }

    public void AssignColors()
    {
        var skin = Tweak.GetGroup("UIColorPalette");
        skin.Listen(gameObject, "AssignColors");

        m_Background.color = (Color)skin["Background Light"];
        m_LabelWorkersAvailable.color = Color.red;
    }

    public void Update()
    {
        // Needs a building attached to a planet; otherwise nothing refreshes.
        if (m_Target == null) return;
        PlanetManager planet = m_Target.m_Planet;

        if (planet == null) return;

        int assigned = m_Target.m_DesiredWorkerCnt;
        // The maximum is fixed at 3, matching the clamp in OnClick.
        int available = 3;

        m_LabelText.text = assigned.ToString() + " / " + available.ToString();

        // A warning appears when fewer workers are present than desired: desired 3 with 1 present
        // shows the "Only [X]" message with 1 in place of [X], and 0 present shows the no-workers
        // message. [X] is replaced after localization so translations keep the marker.
        if(m_Target.m_Workers.Count < m_Target.m_DesiredWorkerCnt)
        {
            m_LabelWorkersAvailable.gameObject.SetActive(true);
            if (m_Target.m_Workers.Count == 0)
            {
                m_LabelWorkersAvailable.text = Localize.Text("No Peabs available to work here!");
            }
            else
            {
                m_LabelWorkersAvailable.text = Localize.Text("Only [X] Peabs available to work here!").Replace("[X]", m_Target.m_Workers.Count.ToString());
            }
        }
        else
        {
            m_LabelWorkersAvailable.gameObject.SetActive(false);
        }
    }

    
    public void OnClick()
    {
        if (m_Target == null) return;

        int dir = UICamera.currentTouch.pressed == m_ButtonLeft.gameObject ? -1 : 1;
        // Clamped to 0..3, so pressing right at 3 leaves it at 3; the label changes on the next
        // Update.
        m_Target.m_DesiredWorkerCnt = Mathf.Clamp(m_Target.m_DesiredWorkerCnt + dir, 0, 3);

    }

    public int Width
    {
        get
        {
            return m_LabelText.width;
        }
        set
        {
            m_LabelText.width = value;
            m_Background.width = value;

            Layout();
        }
    }
}
