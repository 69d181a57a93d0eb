/*
 * Fills this object's sprite with a column of three buttons loaded from one prefab, sizes the
 * sprite to fit them plus a border, and colours it from the palette. Start runs creation, layout
 * and colouring in that order, and layout depends on the wrapper and button list from creation.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoBar : MonoBehaviour
{
	private UISprite m_Background;
	private GameObject m_Container;
	private List<UIButton> m_Buttons;

	// Use this for initialization
	void Start ()
	{
		m_Background = gameObject.GetComponent<UISprite>();
		CreateElements();
		Layout();
		AssignColors();
	}

	private void CreateElements()
	{
		m_Buttons = new List<UIButton>();
		// Rebuilding destroys any earlier wrapper so buttons are not duplicated.
		if (m_Container)
		{
			Destroy(m_Container);
		}
		m_Container = Utils.AddChild("Wrapper", transform);
		Transform t = m_Container.transform;

		UIButton bind_console = Utils.LoadPrefab<UIButton>("UI/InfoBar/Button", t);
		m_Buttons.Add(bind_console);

		UIButton chat = Utils.LoadPrefab<UIButton>("UI/InfoBar/Button", t);
		m_Buttons.Add(chat);

		UIButton lose_con = Utils.LoadPrefab<UIButton>("UI/InfoBar/Button", t);
		m_Buttons.Add(lose_con);
	}

	private void Layout()
	{
		TweakGroup group = Tweak.GetGroup("UI InfoBar");
		group.Listen(gameObject, "Layout");
		float spacing = (float)group["Button Spacing Y"];
		float border_width = (float)group["Border Width"];
		float border_height = (float)group["Border Height"];
		
		// Buttons stack upward by index: with spacing 30 they sit at y = 0, 30 and 60.
		for (int i = 0; i < m_Buttons.Count; i++)
		{
			UIButton b = m_Buttons[i];
			b.transform.localPosition = Science.UnitY * (i * spacing);
		}

		m_Background.CenterChildren(m_Container.transform, 0, 0);

		// After fitting the background tightly, it grows by the full border and the wrapper moves
		// by half of it: a 10x8 border shifts the wrapper by (5, -4) and enlarges the sprite by
		// 10x8.
		m_Container.transform.localPosition += new Vector3(0.5f * border_width, -0.5f * border_height, 0);
		m_Background.width += (int)border_width;
		m_Background.height += (int)border_height;
	}

	private void AssignColors()
	{
		TweakGroup color_group = Tweak.GetGroup("UIColorPalette");
		color_group.Listen(gameObject, "AssignColors");
		m_Background.color = (Color)color_group["Background Default"];
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
