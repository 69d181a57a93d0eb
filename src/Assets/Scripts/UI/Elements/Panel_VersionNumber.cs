/*
 * Shows the running assembly's version as a right-aligned label anchored to the bottom right of
 * the panel's grandparent, with color and offsets taken from a tweak group.
 */
using System;
using System.Reflection;
using UnityEngine;

public class Panel_VersionNumber : MonoBehaviour
{
	UILabel					m_VersionText;		// "version VVV"

	static public Panel_VersionNumber Create( Transform parent )
	{
		UIPanel root = Utils.LoadUIPanel( "Verison Number", parent );
		GameObject go = root.gameObject;
		Panel_VersionNumber that = go.AddComponent< Panel_VersionNumber >();
		that.CreateElements();
		that.Layout();
		return that;
	}
	
	public void CreateElements()
	{
		m_VersionText = Utils.LoadUITextCommon( transform );
		m_VersionText.text = "version " + Assembly.GetExecutingAssembly().GetName().Version;
	}
	
	public void Layout()
	{
		TweakGroup group = Tweak.GetGroup( "Panel_VersionNumber" );
		group.Listen( gameObject, "Layout" );
		
		m_VersionText.alignment = NGUIText.Alignment.Right;
		m_VersionText.pivot = UIWidget.Pivot.BottomRight;
		m_VersionText.color = (Color)group[ "Color" ];
		
		Vector3 text_pos = (Vector3)group[ "Position" ];
		// Anchors both side edges to the target's right side, the left edge pulled in by Width and
		// the right edge offset by Position.x; the bottom edge sits at Position.y and the top edge
		// at Height above the target's bottom.
		m_VersionText.SetAnchor( transform.parent.parent.gameObject, 1.0f, -(int)group[ "Width" ], 0.0f, (int)text_pos.y,
															         1.0f, (int)text_pos.x, 0.0f, (int)group[ "Height" ] );
	}
}
