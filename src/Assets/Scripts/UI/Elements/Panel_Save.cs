/*
 * Save dialog built on the shared save/load list. It fills a file name field with the home world
 * name, copies the name of a clicked entry into that field, and asks GameController to save under
 * the name. Success or cancel reactivates the owner object, sends it OnSaved or Resume, and
 * destroys the dialog; failure leaves the dialog open with the error shown.
 */
using UnityEngine;

public class Panel_Save : MonoBehaviour
{
	public Panel_SaveLoadBase	m_Base;
	public GameObject			m_Owner;
	public UIInput				m_InputFileName;
	public UIButton				m_ButtonSave;
	public UIButton				m_ButtonCancel;

	static public Panel_Save Create( Transform parent, GameObject owner )
	{
		Panel_SaveLoadBase root = Panel_SaveLoadBase.Create( parent );
		Panel_Save that = root.gameObject.AddComponent<Panel_Save>();
		that.m_Base = root;
		that.m_Owner = owner;
		// Fills the list with the existing saves once this component is attached.
		root.Populate();
		return that;
	}
	
	public void Awake()
	{
		CreateElements();
		Layout();
	}
	
	public void CreateElements()
	{
		Transform t = transform;
		m_InputFileName = Utils.LoadUIInputOneLiner( t );
		m_ButtonSave = Utils.LoadUIButtonText( t, this, "Save", "OnSave" );
		m_ButtonCancel = Utils.LoadUIButtonText( t, this, "Cancel", "Cancel" );
		m_InputFileName.value = GameController.GetHomeWorldName();
	}
	
	public void Layout()
	{
		TweakGroup group = Tweak.GetGroup( "Panel_Save" );
		// Registers this method to run again when the tweak group changes, so positions follow
		// live edits.
		group.Listen( gameObject, "Layout" );

		Vector3 pos_input = (Vector3)group[ "Input Pos" ];
		Vector3 pos_button_start = (Vector3)group[ "Button Start" ];
		Vector3 pos_button_offset = (Vector3)group[ "Button Offset" ];
		
		m_InputFileName.transform.localPosition = pos_input;
		m_ButtonSave.transform.localPosition = pos_button_start;
		m_ButtonCancel.transform.localPosition = pos_button_start + pos_button_offset;
	}
	
	public void OnElemSelected( UISaveElem elem )
	{
		if (!elem)
		{
			return;
		}
		string path = elem.m_FullPath;
		// Drops the folder and the extension, e.g. a path ending in "home.sav" gives "home".
		string name = System.IO.Path.GetFileNameWithoutExtension( path );
		m_InputFileName.value = name;
	}
	
	public void OnSave()
	{
		string filename = m_InputFileName.value;
		string error_text;
		bool result = GameController.TrySave( filename, out error_text );
		if (result)
		{
			m_Owner.gameObject.SetActive( true );
			m_Owner.SendMessage( "OnSaved", SendMessageOptions.DontRequireReceiver );
			Destroy( gameObject );
		}
		else
		{
			// The dialog stays open so the player can change the name and try again.
			m_Base.ShowError( error_text );
		}
	}
	
	public void Cancel()
	{
		Exit();
	}
	
	void Exit()
	{
		m_Owner.gameObject.SetActive( true );
		m_Owner.SendMessage( "Resume", SendMessageOptions.DontRequireReceiver );
		Destroy( gameObject );
	}
}
