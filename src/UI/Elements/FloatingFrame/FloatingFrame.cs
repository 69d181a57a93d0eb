/*
 * Builds and runs a floating NGUI window that wraps a caller-supplied contents transform in a
 * background box, a title bar, a border and an optional close button. Create is the entry point.
 * It loads a panel, registers it with MenuController, reparents the contents under the background,
 * and then must call SpawnElements, Layout and AssignColors in that order, because Layout and
 * AssignColors use the sprites SpawnElements makes. While pinned to a target, Update keeps the
 * window over that target every frame. A drag unpins it. Both paths end in ClampToScreen, which
 * keeps the box within the screen's pixel bounds.
 */
using UnityEngine;

public class FloatingFrame : MonoBehaviour
{
	/// <summary>
	/// Object the frame follows; it is only used while m_PinnedToTarget is also true.
	/// </summary>
	public GameObject m_Target;
	public UISprite m_Background;
	public UISprite m_Border;
	public UISprite m_TitleBar;
	
	public UIButton m_CloseButton;
	public UILabel m_TitleText;

	/// <summary>
	/// Cleared by OnDrag so a dragged frame stops snapping back to its target; set again by
	/// SetFollowTarget and FindTwin.
	/// </summary>
	public bool m_PinnedToTarget;
	public bool m_TargetInWorldSpace;
	public bool m_Draggable;

	public MenuController.PanelType m_PanelType;

	public Transform m_Contents;

	/// <summary>
	/// A null parent falls back to the UI camera's transform. The returned frame lives on the
	/// loaded panel's GameObject, not on the contents.
	/// </summary>
	public static FloatingFrame Create(MenuController.View view, string locTitle, Transform contents, Transform parent, bool showCloseButton, bool draggable)
	{
		if (parent == null)
		{
			parent = UICamera.mainCamera.transform;
		}
				
		AudioController.PlayAudio(AudioController.e_OpenPanel);

		UIPanel panel = Utils.LoadPrefab<UIPanel>("UI/Elements/Panel", parent);
		// Registers the panel under the view so FindTwin can locate it later through
		// MenuController.FindFloatingFrame.
		MenuController.AddPanel(view, panel);
				
		UISprite background = Utils.LoadPrefab<UISprite>("UI/WhiteBox", panel.transform);		
		FloatingFrame frame = panel.gameObject.AddComponent<FloatingFrame>();
		frame.m_Background = background;
		frame.m_Contents = contents;

		// Depth -1 keeps the background under the title bar, text and border that SpawnElements
		// adds.
		frame.m_Background.depth = -1;
		frame.m_Draggable = draggable;

		// Clicks and drags that land on the background are forwarded to the frame's GameObject,
		// which is how OnClick and OnDrag below receive them.
		UIForwardEvents events = background.gameObject.AddComponent<UIForwardEvents>();
		events.onClick = true;
		events.onDrag = true;
		events.target = frame.gameObject;

		// The collider lets the background receive NGUI input at all; auto-resize keeps it
		// matching the size Layout sets afterwards.
		NGUITools.AddWidgetCollider(frame.m_Background.gameObject);
		frame.m_Background.autoResizeBoxCollider = true;

		contents.parent = background.transform;
		contents.localScale = Science.OneVec;
		contents.localRotation = Quaternion.identity;

		// Must run before Layout and AssignColors, which read m_TitleBar, m_TitleText and m_Border
		// without null checks.
		frame.SpawnElements(locTitle, showCloseButton); 	
		frame.Layout();
		frame.AssignColors();

		// The background has a Bottom pivot at local zero, so lowering the frame by half its
		// height centres the box on the parent: a 200-pixel-tall box puts the frame at y = -100
		// and the box spans -100 to 100.
		frame.transform.localPosition = Science.UnitY * -(background.height * 0.5f);

		return frame;
	}

	public static FloatingFrame FindTwin(MenuController.View view, MenuController.PanelType type)
	{
		return FindTwin(view, type, null);
	}

	public static FloatingFrame FindTwin(MenuController.View view, GameObject target)
	{
		return FindTwin(view, MenuController.PanelType.UNKNOWN, target);
	}

	/// <summary>
	/// Returns an already open frame for this view that MenuController matches by type and/or
	/// target, re-pinning it if it has a target and bringing its panel to the front; returns null
	/// when none is found.
	/// </summary>
	public static FloatingFrame FindTwin(MenuController.View view, MenuController.PanelType type, GameObject target)
	{
		FloatingFrame found = MenuController.FindFloatingFrame(view, type, target);
		if (found)
		{
			if (found.m_Target)
			{
				found.m_PinnedToTarget = true;
				// Resets the background to the frame's origin, the same place Layout leaves it.
				found.m_Background.transform.localPosition = Vector3.zero;
			}

			MenuController.RequestSortToFront(view, found.GetComponent<UIPanel>());

			return found;
		}

		return null;
	}

	public void SpawnElements(string locTitle, bool showCloseButton)
	{
		// frames
		m_TitleBar = Utils.LoadPrefab<UISprite>("UI/WhiteBox", m_Background.transform);
		
		if (showCloseButton)
		{
			// close button
			m_CloseButton = Utils.LoadPrefab<UIButton>("UI/CoreButtonSet/ButtonClose", m_TitleBar.transform);
			// The delegate binds to OnClose by name, so renaming that method silently breaks the
			// close button.
			m_CloseButton.onClick.Add(new EventDelegate(this, "OnClose"));
			Utils.AssignUISound(m_CloseButton.transform, "Dismiss Panel");
		}
		
		// title text
		m_TitleText = Utils.LoadPrefab<UILabel>("UI/Text", m_TitleBar.transform);
		m_TitleText.pivot = UIWidget.Pivot.Left;
		m_TitleText.alignment = NGUIText.Alignment.Left;
		m_TitleText.depth = 1;
		m_TitleText.locTag = locTitle;
		
		UISprite border = Utils.LoadPrefab<UISprite>("UI/WhiteBox", m_Background.transform);
		border.spriteName = AtlasCommonNames.WhiteSquare32;
		// One above the title bar, so the border outline draws over the title bar's edge.
		border.depth = m_TitleBar.depth + 1;
		m_Border = border;
	}

	public void Layout()
	{
		TweakGroup tweakGroup = Tweak.GetGroup("UI FloatingFrames");
		// Registers this object under the method name Layout with the tweak group. Every value
		// below comes from that group, so sizes are read from it on each call.
		tweakGroup.Listen(gameObject, "Layout");
		int borderWidth = (int)tweakGroup["Border Width"];
		int borderHeight = (int)tweakGroup["Border Height"];
		int titleHeight = (int)tweakGroup["Title Height"];
		Vector3 closeButtonOffset = (Vector3)tweakGroup["Close Button Offset"];
		Vector3 titleTextOffset = (Vector3)tweakGroup["Title Text Offset"];

		// The background is the frame that's set to the size of the contents... drawn on top of hte border frame.
		m_Background.pivot = UIWidget.Pivot.Bottom;
		// Sizes the background around the contents with the border padding, then adds the title
		// height so the title strip sits above the contents. For example, contents 300x200 with a
		// 10-pixel border and a 40-pixel title end up 40 pixels taller than CenterChildren made
		// them.
		m_Background.CenterChildren(m_Contents, borderWidth, borderHeight);

		// factor in title bar
		// title bar would be scaled to w/h , then position would be the top left corner for left pivot
		m_Background.height += titleHeight;

		// The border underlays the background and makes it wider/taller
		
		m_Border.centerType = UIBasicSprite.AdvancedType.Invisible;
		// Invisible centre means only the sliced sprite's edges draw, so the border outlines the
		// background at the same size and Bottom pivot instead of covering it.
		m_Border.pivot = UIWidget.Pivot.Bottom;
		m_Border.transform.localPosition = Vector3.zero;		
		m_Border.height = m_Background.height;
		m_Border.width = m_Background.width;

		// reposition titlebar to overlay background
		m_TitleBar.transform.localPosition = Science.UnitY * (m_Background.height - titleHeight * 0.5f);
		// reposition close button 
		if (m_CloseButton)
		{
			// The title bar is centred in the top strip at height minus half the title height: a
			// 240-tall background with a 40-pixel title puts it at y = 220, spanning 200 to 240.
			// The close button and the title text go to the right and left edges, width/2 on each
			// side, plus their offsets, rounded to whole pixels.
			m_CloseButton.transform.localPosition = (new Vector3(m_Background.width * 0.5f, 0, 0) + closeButtonOffset).Round(); // specific to left-pivot
		}
		// reposition title text
		m_TitleText.transform.localPosition = (new Vector3(m_Background.width * -0.5f, 0, 0) + titleTextOffset).Round(); // specific to left-pivot
		// match titlebar dimensions
		m_TitleBar.width = m_Background.width;
		m_TitleBar.height = titleHeight;

		// background texture has to be centered around this object in order for the whole thing to sit on the ground
		m_Background.transform.localPosition = Vector3.zero;	
	}

	public void AssignColors()
	{
		TweakGroup color_group = Tweak.GetGroup("UIColorPalette");
		color_group.Listen(gameObject, "AssignColors");
		m_Background.color = (Color)color_group["Background Default"];
		m_Border.color = (Color)color_group["Border Default"];
		m_TitleBar.color = (Color)color_group["Header Default"];
	}
	
	// Update is called once per frame
	void Update ()
	{			
		if (m_Target && m_PinnedToTarget)
		{			
			MatchTargetPos();
		}
	}

	/// <summary>
	/// A null target clears m_Target but leaves m_PinnedToTarget as it was; Update then does
	/// nothing because m_Target is false.
	/// </summary>
	public void SetFollowTarget(GameObject target, bool world_space = false)
	{
		m_Target = target;
		m_TargetInWorldSpace = world_space;

		if (m_Target)
		{			
			m_PinnedToTarget = true;
			
			MatchTargetPos();			
		}
	}

	/// <summary>
	/// Computes the frame position from the target, adds the tweakable Follow Offset, then clamps
	/// to screen.
	/// </summary>
	private void MatchTargetPos()
	{		
		if (m_Target == null) 
		{
			return;
		}

		TweakGroup group = Tweak.GetGroup("UI FloatingFrames");
		if (m_TargetInWorldSpace)
		{
			Vector3 v = Camera.main.WorldToScreenPoint(m_Target.transform.position);
			// Screen pixels are shifted to a centre origin to match the UI root: on a 1920x1080
			// screen a point at (960, 540) becomes (0, 0).
			Vector3 screenSpaceCoord = new Vector3(v.x - (float)Screen.width * 0.5f, v.y - (float)Screen.height * 0.5f, 0.0f) + (Vector3)group["Follow Offset"];

			// Set local pos in NGUI world simulation
			transform.localPosition = screenSpaceCoord.Round();
		}
		else if (m_Target.transform.parent)
		{
			// scale with parent scalar, add parent offset
			transform.localPosition = m_Target.transform.localPosition * m_Target.transform.parent.localScale.x + m_Target.transform.parent.localPosition + (Vector3)group["Follow Offset"];
		}

		ClampToScreen();
	}
	
	/// <summary>
	/// Reached through the EventDelegate set up in SpawnElements.
	/// </summary>
	private void OnClose() // called by callback
	{
		Destroy(gameObject);
	}
		
	private void OnClick()
	{	
		Debug.Log("Click Noted");	
	}
	
	/// <summary>
	/// Only moves when m_Draggable is set; the delta is added in local pixels and rounded to whole
	/// pixels.
	/// </summary>
	private void OnDrag(Vector2 delta)
	{
		if (m_Draggable)
		{
			Vector3 v = transform.localPosition + new Vector3(delta.x, delta.y, 0);
			transform.localPosition = v.Round();
			m_PinnedToTarget = false;

			ClampToScreen();
		}
	}

	private void OnDrop(GameObject go)
	{
		Debug.Log("Drop Noted");	
	}

	/// <summary>
	/// The frame origin is the bottom-centre of the background, so x may range over ±(screen width
	/// - box width)/2 and y from -screen height/2 up to screen height/2 minus the box height. On
	/// 1920x1080 with a 400x300 box that is x in [-760, 760] and y in [-540, 240].
	/// </summary>
	private void ClampToScreen() 
	{
		float ymax = (Screen.height * 0.5f) - m_Background.height;
		float ymin = (Screen.height * -0.5f);
		float xmin = (Screen.width - m_Background.width) * -0.5f ;
		float xmax = (Screen.width - m_Background.width) * 0.5f ;
		Vector3 v = transform.localPosition;
		v.x = Mathf.Clamp( v.x, xmin, xmax );
		v.y = Mathf.Clamp( v.y, ymin, ymax );
		transform.localPosition = v;
	}

	public void ResetForNewGame()
	{
		Destroy(gameObject);
	}
}
