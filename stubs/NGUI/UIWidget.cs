// Stand-in for NGUI's rects and widgets (UIRect, UIWidget, UISprite, UILabel, UIPanel, NGUITools): they keep what is set.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint(), bottomAnchor = new AnchorPoint(), rightAnchor = new AnchorPoint(), topAnchor = new AnchorPoint();

	public void SetAnchor(GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
	{
		Set(leftAnchor, go, left, leftOffset);
		Set(bottomAnchor, go, bottom, bottomOffset);
		Set(rightAnchor, go, right, rightOffset);
		Set(topAnchor, go, top, topOffset);
	}

	static void Set(AnchorPoint a, GameObject go, float relative, int absolute)
	{
		a.target = go.transform;
		a.relative = relative;
		a.absolute = absolute;
	}

	// Receiver of the game's BroadcastMessage("UpdateAnchors"): the anchors are kept, not applied to the position.
	public void UpdateAnchors()
	{
	}
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, Left = 3, Center, Right, Bottom = 7, BottomRight }

	public Color color = Color.white;
	public int depth;
	[SerializeField] int m_Width = 100, m_Height = 100;
	[SerializeField] Pivot m_Pivot = Pivot.Center;
	[SerializeField] bool m_AutoResizeBoxCollider;

	public int width { get { return m_Width; } set { m_Width = value; ResizeCollider(); } }
	public int height { get { return m_Height; } set { m_Height = value; ResizeCollider(); } }
	public Pivot pivot { get { return m_Pivot; } set { m_Pivot = value; ResizeCollider(); } }
	public bool autoResizeBoxCollider { get { return m_AutoResizeBoxCollider; } set { m_AutoResizeBoxCollider = value; ResizeCollider(); } }
	public float alpha { get { return color.a; } set { color.a = value; } }
	public Vector2 pivotOffset { get { int p = (int)m_Pivot; return new Vector2(p % 3 * 0.5f, 1f - p / 3 * 0.5f); } }

	// NGUI moves a widget to the layer of the panel that draws it.
	void Start()
	{
		UIPanel panel = GetComponentInParent<UIPanel>();
		if (panel)
			gameObject.layer = panel.gameObject.layer;
	}

	// No atlas: the size stays as set.
	public void MakePixelPerfect()
	{
	}

	void ResizeCollider()
	{
		if (m_AutoResizeBoxCollider)
			NGUITools.UpdateWidgetCollider(gameObject);
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced }
	public enum AdvancedType { Invisible, Sliced }

	public Type type;
	public AdvancedType centerType = AdvancedType.Sliced;
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right }
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ResizeHeight = 3 }

	public NGUIText.Alignment alignment;
	public int fontSize = 16;
	public bool multiLine = true;
	public Overflow overflowMethod;
	[SerializeField] string m_Text = "", m_LocTag;

	public string text { get { return m_Text; } set { m_Text = value; m_LocTag = null; ProcessText(); } }

	// The game's own addition to NGUI: the label shows the localised text of its tag, and Relocalize follows a language change.
	public string locTag { get { return m_LocTag; } set { text = Localize.Text(value); m_LocTag = value; } }

	public void Relocalize()
	{
		if (m_LocTag != null)
			locTag = m_LocTag;
	}

	// No font: a character is half the font size wide and a line is the font size high.
	public void ProcessText()
	{
		if (overflowMethod != Overflow.ResizeHeight)
			return;
		int lines = 0;
		foreach (string line in m_Text.Split('\n'))
			lines += Mathf.Max(1, Mathf.CeilToInt(line.Length * fontSize * 0.5f / width));
		height = lines * fontSize;
	}
}

public class UIPanel : UIRect
{
	public int depth, sortingOrder;
}

public static class NGUITools
{
	public static void AddWidgetCollider(GameObject go)
	{
		if (!go.GetComponent<BoxCollider>())
			go.AddComponent<BoxCollider>();
		UpdateWidgetCollider(go);
	}

	// The box covers the widget's rectangle, placed by its pivot.
	public static void UpdateWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		UIWidget w = go.GetComponent<UIWidget>();
		if (!box)
			return;
		Vector2 p = w.pivotOffset;
		box.center = new Vector3((0.5f - p.x) * w.width, (0.5f - p.y) * w.height, 0f);
		box.size = new Vector3(w.width, w.height, 0f);
	}
}
