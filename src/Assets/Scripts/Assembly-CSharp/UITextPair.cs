/*
 * Pairs a title label with a value label; Title and Info are write-only, SetPair localizes only
 * the title, and Width sizes both labels alike.
 */
using UnityEngine;

public class UITextPair : MonoBehaviour
{
    public UILabel m_Title;
    public UILabel m_Info;

    public string Title
    {
        set
        {
            m_Title.text = value;
        }
    }

    public void SetPair(string loc_title, string value)
    {
        m_Title.text = Localize.Text(loc_title);
        m_Info.text = value;
    }

    public string Info
    {
        set
        {
            m_Info.text = value;
        }
    }

    public int Width
    {
        get
        {
            return m_Title.width;
        }
        set
        {
            m_Title.width = value;
            m_Info.width = value;
        }
    }
}
