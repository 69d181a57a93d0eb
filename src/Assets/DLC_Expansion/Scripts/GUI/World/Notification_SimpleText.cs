/*
 * Builds a single-label floating notification in the global view with the given title and message,
 * tagged as an EVENTS panel. Each call creates a new frame; no existing one is looked up for
 * reuse.
 */
using UnityEngine;

public class Notification_SimpleText : MonoBehaviour
{
	UILabel m_LabelText;
	
	public static FloatingFrame Create(string title, string message)
	{		
		GameObject obj = new GameObject("Notification - Simple Text");
		Notification_SimpleText snt = obj.AddComponent<Notification_SimpleText>();
		snt.CreateElements();
		snt.Layout();
		
		snt.m_LabelText.text = message;
		FloatingFrame ff = FloatingFrame.Create(
			MenuController.View.GLOBAL,
			title,
			snt.transform,
			UICamera.mainCamera.transform,
			true,
			true);
		
		ff.m_PanelType = MenuController.PanelType.EVENTS;
		
		TweakGroup group = Tweak.GetGroup("UI Notification Simple Text");
		group.Listen(ff.gameObject, "Layout");
		return ff;
	}
	
	void CreateElements()
	{
		Transform t = transform;
		m_LabelText = Utils.LoadUITextCommon(transform);
	}
	
	/// <summary>
	/// The label wraps onto multiple lines and grows in height to fit the message, so Height acts
	/// only as a starting size.
	/// </summary>
	void Layout()
	{
		TweakGroup group = Tweak.GetGroup("UI Notification Simple Text");
		group.Listen(gameObject, "Layout");
		
		m_LabelText.overflowMethod = UILabel.Overflow.ResizeHeight;
		m_LabelText.width = (int)group["Width"];
		m_LabelText.height = (int)group["Height"];
		m_LabelText.multiLine = true;
		m_LabelText.alignment = NGUIText.Alignment.Left;
	}
}
