/*
 * Horizontal selector that cycles through a list of entries with left and right arrow buttons. It
 * shows the current entry in a label over a light background and reports the new index to an
 * optional callback. Entries are either localization tags or plain text. SetFromData picks an
 * entry by comparing a number against each entry's data. Setting Width resizes the label and
 * background together and reruns Layout so the arrows sit near the edges.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISelectorBar : MonoBehaviour
{
    public UILabel m_LabelText;
    public UISprite m_Background;
    public UISprite m_Icon;
    public UIButton m_ButtonLeft;
    public UIButton m_ButtonRight;

    public Callback m_Callback;

    public List<UISelectorInfo> m_Info;
    public int m_Index;

    public delegate void Callback(int new_index);

    static public UISelectorBar CreateWithIcon(Transform parent, List<UISelectorInfo> info, Callback callback)
    {
        UISelectorBar selector = Create(parent, info, callback);

        // The icon is added after Create; Layout only positions it and shifts the label when
        // m_Icon is set, so lay out again (for example by setting Width) afterwards.
        selector.m_Icon = Utils.LoadUISprite(selector.transform);

        return selector;
    }

    static public UISelectorBar Create(Transform parent, List<UISelectorInfo> info, Callback callback)
    {
        var go = new GameObject("SelectorBar");
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Science.OneVec;

        var bar = go.AddComponent<UISelectorBar>();
        bar.m_LabelText = Utils.LoadUITextHeader(go.transform);
        bar.m_Background = Utils.LoadUIBox(go.transform);
        bar.m_ButtonLeft = Utils.LoadUIButtonArrowLeft(go.transform, bar, "OnClick");
        bar.m_ButtonRight = Utils.LoadUIButtonArrowRight(go.transform, bar, "OnClick");

        bar.AssignColors();

        bar.m_Info = info;
        bar.m_Callback = callback;

        // Create does not run Layout; setting Width is what first positions the arrows.
        return bar;
    }

    public void Layout()
    {
        var skin = Tweak.GetGroup("UI Common");
        skin.Listen(gameObject, "Layout");

        m_Background.height = (int)skin["Selector Box Height"];
        m_Background.depth = 0;
        m_LabelText.depth = m_Background.depth + 1;

        if (m_Icon)
        {
            m_Icon.transform.localPosition = Science.UnitX * (float)skin["Icon X"];
            m_LabelText.transform.localPosition = Science.UnitX * (float)skin["Text Position With Icon"];
        }

        // Arrows are placed symmetrically, inset from the edges: width 200 with an inset of 20
        // puts them at -80 and +80.
        int button_half_width = m_Background.width / 2 - (int)skin["Selector Box Button Inset"];
        m_ButtonLeft.transform.localPosition = Science.UnitX * (float)-button_half_width;
        m_ButtonRight.transform.localPosition = Science.UnitX * (float)button_half_width;
    }

    public void AssignColors()
    {
        var skin = Tweak.GetGroup("UIColorPalette");
        skin.Listen(gameObject, "AssignColors");

        m_Background.color = (Color)skin["Background Light"];
    }

    public void SetIcon(string sprite)
    {
        if (m_Icon)
        {
            m_Icon.spriteName = sprite;
            m_Icon.MakePixelPerfect();
        }
    }

    //methods for this particular scenario - localized strings and sprites for elements rather than object references
    public void OnClick()
    {
        // With fewer than two entries, clicking does nothing, which also avoids a modulo by zero
        // on an empty list.
        if (m_Info.Count < 2)
            return;

        // Both arrows share this handler; the direction comes from which button was pressed.
        int dir = UICamera.currentTouch.pressed == m_ButtonLeft.gameObject ? -1 : 1;
        // Adding Count keeps the value non-negative before the modulo: Count 3, index 0, left
        // arrow gives (0 - 1 + 3) % 3 = 2.
        m_Index = (m_Index + dir + m_Info.Count) % m_Info.Count;
        if (m_Info[m_Index].m_Localize)
            m_LabelText.locTag = m_Info[m_Index].m_Text;
        else
            m_LabelText.text = m_Info[m_Index].m_Text;

        if(m_Callback!=null)
            m_Callback(m_Index);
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

    public void SetInfo(List<UISelectorInfo> info, int current_index)
    {
        // SetInfo does not refresh the label; call SetIndex or SetFromData to show the new entry.
        m_Info = info;
        m_Index = current_index;
    }

    public void SetIndex(int index)
    {
        m_Index = index % m_Info.Count;
        UISelectorInfo info = m_Info[m_Index];
        if (info.m_Localize)
            m_LabelText.locTag = info.m_Text;
        else
            m_LabelText.text = info.m_Text;
    }

    public void SetFromData(int value)
    {
        m_Index = 0;
        // Keeps the last entry whose data is at most value, defaulting to entry 0 even if its data
        // exceeds value: data 0, 10, 20 with value 15 gives index 1. m_Data must hold an int for
        // the cast.
        for (int i = 1; i < m_Info.Count; i++)
        {
            if ((int)m_Info[i].m_Data <= value)
                m_Index = i;
        }

        UISelectorInfo info = m_Info[m_Index];
        if (info.m_Localize)
            m_LabelText.locTag = info.m_Text;
        else
            m_LabelText.text = info.m_Text;
    }

    public object GetData()
    {
        return m_Info[m_Index].m_Data;
    }
}
