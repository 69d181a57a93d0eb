/*
 * Marker that follows the cursor, with an icon, an optional label and a pool of UILine error
 * indicators. Each line runs from the marker to a fixed UI point and is stretched again every
 * frame as the marker moves. ClearErrorIndicators deactivates the lines, and GetUnusedIndicator
 * reuses inactive ones before creating more.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropertyMarker : MonoBehaviour
{
	public UILabel				m_Text;
	public UISprite				m_Icon;
	
	public List< UILine >		m_ErrorIndicators;
	
	public PropertyMarker()
	{
		m_ErrorIndicators = new List< UILine >();
	}
	
	public void SetIcon( string name )
	{
		m_Icon.spriteName = name;
	}
	
	public void Update()
	{
		Vector3 mouse = Input.mousePosition;
		// Shifts mouse pixels to coordinates centered on the screen, e.g. (960, 540) on a
		// 1920x1080 screen becomes (0, 0); the shift halves the integer screen size.
		mouse.x -= (Screen.width >> 1);
		mouse.y -= (Screen.height >> 1);
		transform.localPosition = mouse;
		
		// Update any indicators.
		for ( int i = 0; i < m_ErrorIndicators.Count; ++i )
		{
			UILine e = m_ErrorIndicators[ i ];
			if (!e || !e.gameObject.activeSelf)
			{
				continue;
			}
			// The line starts at the marker origin and ends at the stored UI point, expressed
			// relative to the marker's new position.
			e.Stretch( Vector3.zero, e.m_UserVec - transform.localPosition );
		}
	}
	
	public void ClearErrorIndicators()
	{
		for ( int i = 0; i < m_ErrorIndicators.Count; ++i )
		{
			if (!m_ErrorIndicators[ i ])
			{
				continue;
			}
			m_ErrorIndicators[ i ].gameObject.SetActive( false );
		}
	}
	
	public UILine GetUnusedIndicator()
	{
		for ( int i = 0; i < m_ErrorIndicators.Count; ++i )
		{
			if (m_ErrorIndicators[ i ] && !m_ErrorIndicators[ i ].gameObject.activeSelf)
			{
				return m_ErrorIndicators[ i ];
			}
		}
		
		// We couldn't find one. Make one.
		UILine e = Utils.LoadPrefab< UILine >( "UI/Elements/ErrorLine", transform );
		// New lines are drawn ten depth units below the icon.
		e.SetDepth( m_Icon.depth - 10 );
		m_ErrorIndicators.Add( e );
		return e;
	}
	
	public void SetText( string text, Color color )
	{
		// Null or empty text hides the label rather than showing a blank one.
		if (string.IsNullOrEmpty( text ))
		{
			m_Text.gameObject.SetActive( false );
			return;
		}
		m_Text.color = color;
		m_Text.gameObject.SetActive( true );
		m_Text.text = text;
	}
	
	public void ShowError( Vector3 pos1, Vector3 pos2 )
	{
		UILine line = GetUnusedIndicator();
		if (!line)
		{
			return;
		}
		
		line.m_UserVec = pos2;		// So we can update from an existing line quickly.
		line.gameObject.SetActive( true );
		line.Stretch( Vector3.zero, pos2 - pos1 );
	}
	
	public void ShowErrorAtPos( Vector3 world_pos )
	{
		// Go from world to cached UI coords: that was the screen coords.
		Vector3 screen_pos = Camera.main.WorldToScreenPoint( world_pos );
		Vector3 ui_pos = new Vector3( screen_pos.x - Screen.width * 0.5f, screen_pos.y - Screen.height * 0.5f, 0.0f );
		
		ShowError( transform.localPosition, ui_pos );
	}
}
