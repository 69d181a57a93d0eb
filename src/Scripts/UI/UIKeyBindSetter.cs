/*
 * Holds one key-binding row's widgets and its action name.
 */
using UnityEngine;

public class UIKeyBindSetter : MonoBehaviour
{
    public UILabel m_Label;
    public UIInput m_Key;
    public UISprite m_Background;
    public string m_Action;
}
