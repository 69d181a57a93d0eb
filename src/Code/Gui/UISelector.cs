/*
 * One selectable entry: display text, attached data, and whether the text gets localized.
 */
using UnityEngine;

public class UISelectorInfo
{
    public UISelectorInfo(string text, object data, bool localize = true)
    {
        m_Text = text;
        m_Data = data;
        m_Localize = localize;
    }

    public string m_Text;
    public object m_Data;
    public bool m_Localize;
}
