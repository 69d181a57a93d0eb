/*
 * Forwards clicks, hover and tooltip changes to m_Target through SendMessage, doing nothing when
 * the target is unset or destroyed and tolerating targets without a handler.
 */
using UnityEngine;

public class NguiEventPropagator : MonoBehaviour 
{
	public GameObject m_Target;

	public void OnClick()
	{
		if (m_Target)
		{
			m_Target.SendMessage ("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void OnHover( bool on )
	{
		if(m_Target)
		{
			m_Target.SendMessage ("OnHover", on, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void OnTooltip( bool on )
	{
		if (m_Target)
		{
			m_Target.SendMessage ("OnTooltip", on, SendMessageOptions.DontRequireReceiver);
		}
	}
}
