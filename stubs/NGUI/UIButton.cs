// Stand-in for NGUI's controls (UIButtonColor, UIButton, UIToggle, UIInput, UIProgressBar, UIGrid, UIForwardEvents, UITooltip).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color defaultColor = Color.white, hover = Color.white, pressed = Color.grey, disabledColor = Color.grey;
	public float duration = 0.2f;

	/// <summary>
	/// Here this is only the behaviour's enabled flag, whereas NGUI's UIButton also requires an
	/// enabled collider and turns the collider on and off when set.
	/// </summary>
	public bool isEnabled { get { return enabled; } set { enabled = value; } }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	// The game's own addition: the width of the button's widget.
	public int width { get { return GetComponent<UIWidget>().width; } set { GetComponent<UIWidget>().width = value; } }

	void OnClick()
	{
		if (isEnabled && UICamera.currentTouchID == -1)
			EventDelegate.Execute(onClick, ref current, this);
	}
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool m_Value;

	public bool value
	{
		get { return m_Value; }
		set
		{
			if (m_Value == value)
				return;
			m_Value = value;
			EventDelegate.Execute(onChange, ref current, this);
		}
	}

	void OnClick()
	{
		if (enabled && UICamera.currentTouchID == -1)
			value = !value;
	}
}

public class UIInput : MonoBehaviour
{
	public enum Validation { None, Integer }
	public enum OnReturnKey { Default, Submit }

	public static UIInput current, selection;
	public UILabel label;
	public Validation validation;
	public OnReturnKey onReturnKey;
	public List<EventDelegate> onChange = new List<EventDelegate>(), onSubmit = new List<EventDelegate>();
	[SerializeField] string m_Value = "", m_DefaultText = "";

	public string value
	{
		get { return m_Value; }
		set
		{
			if (validation == Validation.Integer)
			{
				string digits = "";
				foreach (char c in value)
					if (c >= '0' && c <= '9' || c == '-' && digits == "")
						digits += c;
				value = digits;
			}
			if (m_Value == value)
				return;
			m_Value = value;
			UpdateLabel();
			EventDelegate.Execute(onChange, ref current, this);
		}
	}

	public string defaultText { get { return m_DefaultText; } set { m_DefaultText = value; UpdateLabel(); } }

	public void Submit()
	{
		EventDelegate.Execute(onSubmit, ref current, this);
	}

	void UpdateLabel()
	{
		if (label)
			label.text = m_Value == "" ? m_DefaultText : m_Value;
	}

	void OnSelect(bool isSelected)
	{
		if (isSelected)
			selection = this;
		else if (selection == this)
			selection = null;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;
	public UIWidget foregroundWidget, backgroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float m_Value = 1f;

	public float value
	{
		get { return m_Value; }
		set
		{
			value = Mathf.Clamp01(value);
			if (m_Value == value)
				return;
			// Only the value is stored and announced, whereas NGUI's progress bar also redraws its
			// foreground widget to show the new value.
			m_Value = value;
			EventDelegate.Execute(onChange, ref current, this);
		}
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f, cellHeight = 200f;

	void Start()
	{
		Reposition();
	}

	// The active children in their order, from the grid's origin: along the arrangement, then a new line after maxPerLine.
	public void Reposition()
	{
		int x = 0, y = 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf)
				continue;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UIForwardEvents : MonoBehaviour
{
	public GameObject target;
	public bool onClick, onDrag;

	void OnClick()
	{
		if (onClick)
			UICamera.Notify(target, "OnClick", null);
	}

	void OnDrag(Vector2 delta)
	{
		if (onDrag)
			UICamera.Notify(target, "OnDrag", delta);
	}
}

// NGUI draws the tooltip; here it is the text shown (null when hidden), for the host to print.
public static class UITooltip
{
	public static string text;

	public static void Show(string tooltipText)
	{
		text = tooltipText;
	}

	public static void Hide()
	{
		text = null;
	}
}
