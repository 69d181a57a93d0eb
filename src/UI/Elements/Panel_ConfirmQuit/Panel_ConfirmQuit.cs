/*
 * Shows a quit-confirmation dialog that reports the choice to its owner. Create builds the panel,
 * then runs CreateElements, AssignColors and Layout in that order, because the latter two use the
 * widgets CreateElements makes. Okay sends ResolveQuitDesktop or ResolveQuitMain to the owner,
 * depending on the flag given at creation. Cancel closes the dialog and reopens the pause menu.
 */
using UnityEngine;

public class Panel_ConfirmQuit : MonoBehaviour
{
	private UISprite m_Background;
	private UILabel m_TextOrly;
	private UIButton m_YaRly;
	private UIButton m_NoWai;

	private GameObject m_Owner;


	bool m_QuitToDesktop;

	public static Panel_ConfirmQuit Create(Transform parent, GameObject owner, bool to_desktop)
	{
		UIPanel panel = Utils.LoadUIPanel("Confirm Quit", parent);
		GameObject go = panel.gameObject;
		Panel_ConfirmQuit p = go.AddComponent<Panel_ConfirmQuit>();

		// Sorting order 5 is meant to put this panel above panels with lower orders.
		panel.sortingOrder = 5;
		p.m_QuitToDesktop = to_desktop;
		p.m_Owner = owner;
		
		p.CreateElements();
		p.AssignColors();
		p.Layout();

		return p;
	}

	public void CreateElements()
	{
		m_Background = Utils.LoadUIBackground(transform);
		Transform t = m_Background.transform;

		m_TextOrly = Utils.LoadUITextHeaderLocalized(t, "Do you really want to quit?");
		// The buttons call OnQuit and OnCancel by name, so those methods must keep these names.
		m_YaRly = Utils.LoadUIButtonText(t, this, "Okay", "OnQuit");
		m_NoWai = Utils.LoadUIButtonText(t, this, "Cancel", "OnCancel");
	}

	public void Layout()
	{
		TweakGroup group = Tweak.GetGroup("Panel_ConfirmQuit");
		group.Listen(gameObject, "Layout");

		m_TextOrly.width = (int)group["Text Width"];

		m_TextOrly.transform.localPosition = (Vector3)group["Text Pos"];
		m_YaRly.transform.localPosition = (Vector3)group["Yes Pos"];
		m_NoWai.transform.localPosition = (Vector3)group["No Pos"];

		Transform t = m_Background.transform;
		// Sizes the background around its own children, meaning the text and both buttons placed
		// above, plus the border.
		m_Background.CenterChildren(t, (float)group["Border Width"], (float)group["Border Height"]); // based off of contents
	}

	public void AssignColors()
	{
		TweakGroup color_group = Tweak.GetGroup("UIColorPalette");
		color_group.Listen(gameObject, "AssignColors");
		m_Background.color = (Color)color_group["Background Default"];
	}

	public void OnQuit()
	{
		// Destroy takes effect at the end of the frame, so the message below is still sent from
		// this component.
		Destroy(gameObject);

		if (m_QuitToDesktop)
		{
			m_Owner.SendMessage("ResolveQuitDesktop");
		}
		else
		{
			m_Owner.SendMessage("ResolveQuitMain");
		}
	}

	public void OnCancel()
	{
		Destroy(gameObject);
		Panel_MenuPause.Show();
	}
}
