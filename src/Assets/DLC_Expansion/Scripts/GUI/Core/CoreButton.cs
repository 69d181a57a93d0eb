/*
 * Builds this button's tooltip text at Start, or again whenever Relocalize is called, and shows or
 * hides it through UITooltip when OnTooltip fires.
 */
using UnityEngine;

public class CoreButton : MonoBehaviour
{
	string m_Text;
	public UIButton m_Button;
	public UISprite m_Icon;
	public UISprite m_NotificationIcon;
	public bool m_HasNotification = false;
	public string m_LocTag; //!< Name of tag for localization and tooltip display
	public string m_ShortCutAction;
	
	public BuildingData m_LocBuilding;
	public ResearchData m_ResearchUnlock;
	
	void Start()
	{
		Relocalize();
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	/// <summary>
	/// A building takes precedence over m_LocTag; with neither set, m_Text keeps its previous value
	/// before any shortcut line is appended.
	/// </summary>
	public void Relocalize()
	{
		if(m_LocBuilding != null)
		{
			m_Text = CoreButtonSet.TooltipForBuilding(m_LocBuilding, m_ResearchUnlock);
		}
		else if(m_LocTag != null)
		{
			m_Text = Localize.Text(m_LocTag);
		}
		
		if(!string.IsNullOrEmpty(m_ShortCutAction))
		{
			m_Text = m_Text + "\n" + Localize.Text("Shortcut:") + " ";
			m_Text += InputController.Shared().GetKeyForAction(m_ShortCutAction).ToString();
		}
	}
	
	public void OnTooltip(bool show)
	{
		if(show)
		{
			UITooltip.Show(m_Text);
		}
		else
		{
			UITooltip.Hide();
		}
	}
}
