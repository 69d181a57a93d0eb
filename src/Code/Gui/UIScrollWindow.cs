/*
 * Holds a widget reference and the transform of the scrolled contents.
 */
using UnityEngine;

public class UIScrollWindow : MonoBehaviour
{
    //Extra-component pointers.
    public UIWidget m_Widget;
    public Transform m_Contents;
}
