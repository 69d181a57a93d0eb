/*
 * Builds the key-binding panel: one setter row for each default input mapping whose default key is
 * not a mouse button, plus Restore Defaults and Back buttons. Each setter's key field reports
 * changes to OnKeyChanged, which writes the pressed key into the field and remaps the action in
 * the shared InputController. Restore resets the controller's mapping and refreshes every row from
 * it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Panel_KeyBindings : MonoBehaviour {
	Panel_KeybindBase m_Base;
	UIButton m_ButtonRestore;
	UIButton	m_ButtonBack;
	GameObject m_Owner;
	/// <summary>
	/// Holds only the setters that were created, so hidden mappings have no entry here.
	/// </summary>
	List<UIKeyBindSetter> m_Binds;
	
	#region Creation

	public static Panel_KeyBindings Create( Transform parent, GameObject owner )
	{
        UIPanel panel = Utils.LoadUIPanel( "Key Bindings", parent );
		GameObject go = panel.gameObject;
		Panel_KeyBindings box = go.AddComponent<Panel_KeyBindings>();
		box.m_Owner = owner;
		box.CreateElements();
		box.Layout();
		return box;
	}

	#endregion

	#region Creation and Layout

	public void	CreateElements()
	{
		m_Binds = new List<UIKeyBindSetter>();
		m_Base = Panel_KeybindBase.Create(this.transform);
		m_ButtonRestore = Utils.LoadUIButtonText( this.transform, this, "Restore Defaults", "OnRestore" );
		m_ButtonBack = Utils.LoadUIButtonText( this.transform, this, "Back", "OnBack" );
	
		var	mappings = InputController.c_DefaultMappings;
		var	controller = InputController.Shared();
		for (int index = 0 ; index < mappings.Count ; ++index)
		{
			var	map = mappings[index];
			if (IsHidden(map))
				continue;
			// Rows are parented to the base panel's grid, and each one shows the action's current
			// key, not its default.
			m_Binds.Add( Utils.LoadUIKeyBindSetter( m_Base.m_Grid.transform, map.m_ActionName, controller.GetKeyForAction( map.m_ActionName ) ) );
		}
	
		for (int index = 0 ; index < m_Binds.Count ; ++index)
		{
			var set = m_Binds[index];
			EventDelegate.Add( set.m_Key.onChange, OnKeyChanged );
		}
	}
	
	public void	Layout()
	{
		TweakGroup	group = Tweak.GetGroup( "Panel_KeyBindings" );
		group.Listen( gameObject, "Layout" );
	
		m_Base.transform.localPosition = (Vector3)group["Base Pos"];
	
		float	start_x = (float)group["Start X"];
		float	y = (float)group["Start Y"];
		float	step = (float)group["Spacing Y"];
	
		PlaceEntry( m_ButtonRestore, start_x, step, ref y );
		PlaceEntry( m_ButtonBack, start_x, step, ref y );
	}
	
	void	PlaceEntry( MonoBehaviour widget, float start_x, float step, ref float y )
	{
		Vector3 pos = new Vector3( start_x, y, 0 );
		widget.transform.localPosition = pos;
		y += step;
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// Actions whose default key is Mouse0, Mouse1 or Mouse2 get no setter and cannot be rebound
	/// from this panel.
	/// </summary>
	bool IsHidden( InputDefaultMapping map )
	{
		switch (map.m_DefaultKeyCode) {
		case KeyCode.Mouse0:
		case KeyCode.Mouse1:
		case KeyCode.Mouse2:
			return true;
		}
		return false;
	}
	
	public void OnKeyChanged()
	{
		// The rows share one handler, so the edited row is found from the UI object that currently
		// has selection.
		if (!UICamera.selectedObject)
			return;
		
		var	set = UICamera.selectedObject.transform.GetComponentInParent<UIKeyBindSetter>();
		if (set == null)
			return;
	
		// Shows the key that was just pressed in upper case, then remaps the row's action to that
		// key.
		set.m_Key.value = (UICamera.currentKey.ToString().ToUpper());
	
		InputController.Shared().RemapAction( set.m_Action, UICamera.currentKey );
	}
	
	public void OnRestore()
	{
		var	controller = InputController.Shared();
		controller.RestoreDefaultKeymapping();
		for (int index = 0 ; index < m_Binds.Count ; ++index)
		{
			var set = m_Binds[index];
			// Refreshes each row from the controller after the reset, so the shown keys match the
			// restored mapping.
			set.m_Key.value = controller.GetKeyForAction( set.m_Action ).ToString();
		}
	}
	
	public void OnBack()
	{
		m_Owner.gameObject.SetActive( true );
		m_Owner.SendMessage( "Resume", SendMessageOptions.DontRequireReceiver );
		Destroy( gameObject );
	}

	#endregion
}
