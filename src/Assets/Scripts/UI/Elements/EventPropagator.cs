/*
 * Passes the press and click messages it receives on to m_Target through SendMessage. Each kind
 * can be turned off by its flag, and nothing is sent while no target is set.
 */
using UnityEngine;

public class EventPropagator : MonoBehaviour
{
	public GameObject		m_Target;
	public bool				m_PropagateClick = true;
	public bool				m_PropagatePress = true;
	
	public void OnPress( bool on )
	{
		if (m_Target && m_PropagatePress)
		{
			m_Target.SendMessage( "OnPress", on, SendMessageOptions.DontRequireReceiver );
		}
	}
	
	public void OnClick()
	{
		if (m_Target && m_PropagateClick)
		{
			m_Target.SendMessage( "OnClick", SendMessageOptions.DontRequireReceiver );
		}
	}
}
