// Stand-in for NGUI's UICamera: turns the mouse and the keys into NGUI's messages to the objects under the mouse.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos, delta, totalDelta;
		public GameObject current, pressed, dragged;
		public float clickTime = -1f;
		public bool pressStarted, dragStarted;
	}

	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;
	public static KeyCode currentKey;
	public static GameObject hoveredObject, fallThrough;
	public static RaycastHit lastHit;
	public static bool isOverUI;

	public int eventReceiverMask = -1;

	static List<UICamera> s_List = new List<UICamera>();
	static MouseOrTouch[] s_Mouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static KeyCode[] s_Keys = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));
	static GameObject s_Selected, s_Tooltip, s_Clicked;
	static float s_Time, s_TooltipTime;

	// The enabled UICamera of the highest camera depth handles the events.
	static UICamera eventHandler
	{
		get
		{
			s_List.Sort((a, b) => b.GetComponent<Camera>().depth.CompareTo(a.GetComponent<Camera>().depth));
			return s_List.Find(c => c.enabled && c.gameObject.activeInHierarchy);
		}
	}

	public static Camera mainCamera
	{
		get
		{
			UICamera handler = eventHandler;
			return handler ? handler.GetComponent<Camera>() : null;
		}
	}

	public static GameObject selectedObject
	{
		get { return s_Selected; }
		set
		{
			if (s_Selected == value)
				return;
			Notify(s_Selected, "OnSelect", false);
			s_Selected = value;
			Notify(value, "OnSelect", true);
		}
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	void Awake()
	{
		s_List.Add(this);
	}

	void OnDestroy()
	{
		s_List.Remove(this);
	}

	void Update()
	{
		if (eventHandler != this)
			return;
		s_Time += Time.unscaledDeltaTime;
		Vector2 pos = Input.mousePosition;
		Vector2 delta = pos - s_Mouse[0].pos;
		GameObject go = Raycast(pos) ? lastHit.collider.gameObject : fallThrough;
		GameObject hovered = hoveredObject;
		bool held = false;
		foreach (MouseOrTouch t in s_Mouse)
			held |= t.pressStarted;
		if (!held)
			Hover(go);
		for (int i = 0; i < s_Mouse.Length; ++i)
		{
			currentTouch = s_Mouse[i];
			currentTouchID = -1 - i;
			currentTouch.pos = pos;
			currentTouch.delta = delta;
			currentTouch.current = go;
			bool down = Input.GetMouseButtonDown(i);
			held |= down;
			ProcessTouch(down, Input.GetMouseButtonUp(i));
		}
		currentTouch = s_Mouse[0];
		currentTouchID = -1;

		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (scroll != 0f)
			Notify(hoveredObject, "OnScroll", scroll);

		// The tooltip shows once the mouse rests on an object for half a second; moving or pressing hides it.
		if (held || delta != Vector2.zero || hoveredObject != hovered)
		{
			Notify(s_Tooltip, "OnTooltip", false);
			s_Tooltip = null;
			s_TooltipTime = s_Time + 0.5f;
		}
		else if (s_Tooltip == null && s_TooltipTime < s_Time)
		{
			s_Tooltip = hoveredObject;
			Notify(s_Tooltip, "OnTooltip", true);
		}

		foreach (KeyCode key in s_Keys)
		{
			if (key < KeyCode.Mouse0 && Input.GetKeyDown(key))
			{
				currentKey = key;
				Notify(s_Selected, "OnKey", key);
			}
		}
	}

	// The hit of the first camera (highest depth) that hits something: of its hits, the widget drawn on top, else the nearest.
	// isOverUI: the hit is a 2-D UI camera's (orthographic).
	public static bool Raycast(Vector2 pos)
	{
		foreach (UICamera c in s_List)
		{
			if (!c.enabled || !c.gameObject.activeInHierarchy)
				continue;
			Camera cam = c.GetComponent<Camera>();
			RaycastHit[] hits = Physics.RaycastAll(cam.ScreenPointToRay(pos), Mathf.Infinity, cam.cullingMask & c.eventReceiverMask);
			if (hits.Length == 0)
				continue;
			lastHit = hits[0];
			foreach (RaycastHit hit in hits)
			{
				int d = Depth(hit), best = Depth(lastHit);
				if (d > best || d == best && hit.distance < lastHit.distance)
					lastHit = hit;
			}
			isOverUI = cam.orthographic;
			return true;
		}
		lastHit = new RaycastHit();
		isOverUI = false;
		return false;
	}

	// NGUI's raycast depth: the object's widget's, else the lowest of its children's widgets.
	static int Depth(RaycastHit hit)
	{
		UIWidget own = hit.collider.GetComponent<UIWidget>();
		UIWidget[] ws = own ? new[] { own } : hit.collider.GetComponentsInChildren<UIWidget>();
		int depth = ws.Length == 0 ? 0 : int.MaxValue;
		foreach (UIWidget w in ws)
		{
			UIPanel panel = w.GetComponentInParent<UIPanel>();
			depth = Mathf.Min(depth, w.depth + (panel ? panel.depth * 1000 : 0));
		}
		return depth;
	}

	static void Hover(GameObject go)
	{
		if (hoveredObject == go)
			return;
		Notify(hoveredObject, "OnHover", false);
		hoveredObject = go;
		Notify(go, "OnHover", true);
	}

	// NGUI's order: OnPress(true) and the selection; OnDragStart and OnDrag when moved over 4 pixels while pressed;
	// on release OnDragEnd, OnPress(false), then OnClick (and OnDoubleClick) when released on the pressed object
	// having moved under 10 pixels, else OnDrop on the object under the mouse.
	static void ProcessTouch(bool down, bool up)
	{
		MouseOrTouch t = currentTouch;
		if (down)
		{
			t.pressStarted = true;
			t.dragStarted = false;
			t.totalDelta = Vector2.zero;
			t.pressed = t.dragged = t.current;
			Notify(t.pressed, "OnPress", true);
			selectedObject = t.pressed;
		}
		else if (t.pressStarted && t.delta != Vector2.zero)
		{
			t.totalDelta += t.delta;
			if (!t.dragStarted && t.totalDelta.sqrMagnitude > 16f)
			{
				t.dragStarted = true;
				Notify(t.dragged, "OnDragStart", null);
			}
			if (t.dragStarted)
				Notify(t.dragged, "OnDrag", t.delta);
		}
		if (!up || !t.pressStarted)
			return;
		t.pressStarted = false;
		if (t.dragStarted)
			Notify(t.dragged, "OnDragEnd", null);
		Notify(t.pressed, "OnPress", false);
		if (t.pressed == t.current && t.totalDelta.sqrMagnitude < 100f)
		{
			Notify(t.pressed, "OnClick", null);
			if (t.clickTime + 0.25f > s_Time && s_Clicked == t.pressed)
				Notify(t.pressed, "OnDoubleClick", null);
			t.clickTime = s_Time;
			s_Clicked = t.pressed;
		}
		else if (t.dragStarted)
			Notify(t.current, "OnDrop", t.dragged);
		t.pressed = t.dragged = null;
		t.dragStarted = false;
	}
}
