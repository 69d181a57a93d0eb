/*
 * Base for panels driven by a KeyedAnims.Anim timeline that moves forward on every Update;
 * subclasses rebuild their child objects in Layout.
 */
using UnityEngine;

public class PanelBase : MonoBehaviour
{
	public const float				c_ExitTime		= 20.0f;
	public const float				c_TransTime		= 0.15f;
	

	protected KeyedAnims.Anim		m_Anim;
	
	public PanelBase()
	{
		m_Anim = new KeyedAnims.Anim();
	}
	
	public virtual void Hide( bool immediate = false )
	{
		if (immediate)
		{
			Destroy( gameObject );
		}
		if (m_Anim != null)
		{
			// Jumps the timeline forward to at least c_ExitTime, e.g. from 3.0 to 20.0, but leaves
			// a time already past it alone.
			m_Anim.CurTime = Mathf.Max( m_Anim.CurTime, c_ExitTime );
		}
	}

	public virtual void OnTweaked()
	{
		transform.DeleteChildren();
		// Keeps the timeline position so that rebuilding the children after a tweak does not
		// restart the animation.
		float curtime = m_Anim == null ? 0.0f : m_Anim.CurTime;
		Layout();
		m_Anim.CurTime = curtime;
	}
	
	public virtual void Layout()
	{
	}
	
	public virtual void Update()
	{
		if (m_Anim != null)
		{
			m_Anim.Update();
		}
	}
}
