/*
 * Recolours a button from the UIColorPalette tweak group. Start finds the UIButton, registers
 * ApplyColors with the group and applies it once. ApplyColors reads four colours keyed by m_Type
 * and keeps each state's existing alpha.
 */
using UnityEngine;

public class UI_ButtonColorTweaker : MonoBehaviour
{
    public UIButton m_Button;    
    public string m_Type = "Default";

    void Start()
    {
        // get the button
        m_Button = gameObject.GetComponent<UIButton>();

        // get the tweaks
        TweakGroup tweaks = Tweak.GetGroup("UIColorPalette");
        tweaks.Listen(gameObject, "ApplyColors");

        // apply them for the first time
        ApplyColors();
    }

    void ApplyColors()
    {
        // must have a button
        if (m_Button == null)
            return;

        // get the tweaks
        TweakGroup tweaks = Tweak.GetGroup("UIColorPalette");

        // derive names
        string prefix = "Button Color " + m_Type + " ";
        // With m_Type "Default", the keys are "Button Color Default Normal", "... Hover", "...
        // Pressed" and "... Disabled".
        string normKey = prefix + "Normal";
        string hoverKey = prefix + "Hover";
        string pressKey = prefix + "Pressed";
        string disableKey = prefix + "Disabled";

        // get colors
        Color normColor = tweaks[normKey];
        Color hoverColor = tweaks[hoverKey];
        Color pressColor = tweaks[pressKey];
        Color disableColor = tweaks[disableKey];
        // Only RGB comes from the palette; the alpha already on each button state is kept.
        normColor.a      = m_Button.defaultColor.a;
        hoverColor.a     = m_Button.hover.a;
        pressColor.a     = m_Button.pressed.a;
        disableColor.a   = m_Button.disabledColor.a;

        // set them
        m_Button.defaultColor    = normColor;
        m_Button.hover           = hoverColor;
        m_Button.pressed         = pressColor;
        m_Button.disabledColor   = disableColor;
    }
}
