/*
 * Serializable description of one core menu button; m_Children lets buttons nest into a menu tree.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CoreButtonData
{
	public string m_Icon;
	public string m_Target;
	public string m_Tooltip;
	public string m_ShortcutAction;
	public BuildingData m_Building;
	public ButtonType m_Type;
	public ResearchData m_ResearchReq;
	public List<CoreButtonData> m_Children;
	
	public enum ButtonType
	{
		LIST,
		BUILDING,
		ACTION,
		TIME,
		SETTINGS,
		MENU,
		VIEW,
		MISSION
	};

	public CoreButtonData(string icon, string target, ButtonType type, string tooltip,
		string shortcut_action = null)
	{
		m_Icon = icon;
		m_Type = type;
		m_Target = target;
		m_Tooltip = tooltip;
		m_ShortcutAction = shortcut_action;
	}
	
	/// <summary>
	/// For BUILDING buttons with a building, the research that unlocks it is looked up once here
	/// and kept in m_ResearchReq; other types leave it unset.
	/// </summary>
	public CoreButtonData(string icon, string target, ButtonType type,
		BuildingData building)
	{
		m_Icon = icon;
		m_Type = type;
		m_Target = target;
		m_Building = building;
		
		if (type == ButtonType.BUILDING && building != null)
		{
			m_ResearchReq = Data.GetResearchThatUnlocksBuilding(building);
		}
	}
}
