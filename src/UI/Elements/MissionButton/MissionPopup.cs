/*
 * Shows the current mission's description and one row per objective, with the background fitted
 * around them. Connector lines run from each incomplete objective to the first of its highlight
 * buttons that can be found. Show builds the title label and a fixed pool of eight rows once, then
 * lays out. Update keeps the popup active only while the last NGUI hit lies under this object or
 * its parent, and lays it out again every frame while it stays active.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionPopup : MonoBehaviour
{
	public bool m_Inited;

	public UISprite m_Background;
	public UILabel m_TitleText;
	public List<MissionElement> m_Elements;

	// Use this for initialization
	void Start ()
	{
	}

	// Grr, anchors don't work on disabled windows.  so just update this thing every frame if mouse is within me.
	void Update()
	{
		bool is_mouse_in_me = false;
		// Walks up from the collider under the pointer; reaching this transform or its parent
		// means the pointer is over the popup or the button that owns it.
		for (Transform t = UICamera.lastHit.collider == null ? null : UICamera.lastHit.collider.transform; t; t = t.parent)
		{
			if (t == transform || t == transform.parent)
			{
				is_mouse_in_me = true;
				break;
			}
		}
		// Once deactivated, Update stops running, so only another Show call brings the popup back.
		gameObject.SetActive(is_mouse_in_me);
		if (is_mouse_in_me)
		{
			Layout();
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		if (!m_Inited)
		{
			CreateElements();
			m_Inited = true;
		}
		Layout();
	}

	public void CreateElements()
	{
		m_TitleText = Utils.LoadUITextCommon(transform);

		m_Elements = new List<MissionElement>();
		// Rows are pooled: Layout shows or hides them per objective, and only these eight exist.
		for (int i = 0; i < 8; i++)
		{
			MissionElement e = Utils.LoadPrefab<MissionElement>("UI/CoreButtonSet/MissionElement", transform);
			m_Elements.Add(e);
		}
	}

	public void Layout()
	{
		MissionController.MissionDesc mission = MissionController.GetCurrentMission();

		TweakGroup group = Tweak.GetGroup("UI Mission Popup");
		group.Listen(gameObject, "Layout");
		int width = (int)group["width"];
		int border = (int)group["border"];
		m_Background.width = width;

		// title
		m_TitleText.pivot = UIWidget.Pivot.Top;
		m_TitleText.width = width - border * 2;
		m_TitleText.transform.localPosition = (Vector3)group["title pos"];
		m_TitleText.depth = m_Background.depth + 1;
		// ResizeHeight makes the title grow with its text, so the first row is placed under the
		// title's actual height plus the padding.
		m_TitleText.overflowMethod = UILabel.Overflow.ResizeHeight;
		m_TitleText.locTag = mission.m_DescriptionLocTag;

		Vector3 pos = m_TitleText.transform.localPosition;
		pos.y -= m_TitleText.height + (int)group["title padding"];

		int elem_border = (int)group["elem_border"];
		int elem_space = (int)group["elem spacing"];

		float h = 0;
		int active = mission.m_Objectives.Count;
		for (int i = 0; i < m_Elements.Count; i++)
		{
			MissionElement e = m_Elements[i];
			if (i >= active)
			{
				e.gameObject.SetActive(false);
				continue;
			}
			MissionController.ObjectiveDesc objective = mission.m_Objectives[i];

			e.gameObject.SetActive(true);
			e.ShowTooltip(false);
			e.SetDepth(m_Background.depth + 1);
			e.transform.localPosition = pos;
			e.SetWidth(width - elem_border * 2);
			e.SetText(Localize.Text(objective.m_DescriptionLocTag));
			e.SetCompleted(MissionController.IsObjectiveComplete(i));
			// Each row moves the next one down by the spacing plus this row's measured height. h
			// ends as the distance from the title's y to the bottom of the last row, and stays 0
			// when there are no objectives.
			pos.y -= elem_space + e.GetHeight();
			h = m_TitleText.transform.localPosition.y - pos.y;
		}

		m_Background.height = (int)h + border * 2;

		// offset down
		Vector3 offset = Science.UnitY * (h - m_TitleText.transform.localPosition.y + (float)group["height offset"]);
		m_TitleText.transform.localPosition += offset;
		for (int i = 0; i < m_Elements.Count; i++)
		{
			m_Elements[i].transform.localPosition += offset;
		}

		// connections
		gameObject.BroadcastMessage("UpdateAnchors");
		Vector3 pos_tar;
		Vector3 offset_tar = new Vector3(0.0f, 26.0f, 0.0f);
		for (int i = 0; i < active; i++)
		{
			bool conn_established = false;
			if (!MissionController.IsObjectiveComplete(i))
			{
				MissionElement e = m_Elements[i];
				MissionController.ObjectiveDesc objective = mission.m_Objectives[i];
				for (int b = 0; b < objective.m_HilightButtons.Count; b++)
				{
					if (CoreButtonSet.FindButtonWorldPos(objective.m_HilightButtons[b], offset_tar, out pos_tar))
					{
						conn_established = true;
						e.ShowConnection(pos_tar);
						break;
					}
				}
			}
			// Completed objectives, and ones with no findable highlight button, get their
			// connector hidden.
			if (!conn_established)
			{
				m_Elements[i].HideConnection();
			}
		}
	}
}
