/*
 * Draws one objective row: a label, a bullet, a tooltip icon and an optional connector line drawn
 * to a world point. Text and completion state are stored and the label is rebuilt by UpdateText,
 * so SetText and SetCompleted may be called in either order.
 */
using UnityEngine;

public class MissionElement : MonoBehaviour
{
	public UILabel m_Label;
	public UISprite m_TooltipIcon;
	public UISprite m_BulletPoint;
	public UIConnector m_Connection;

	public string m_Text;
	public bool m_Complete;

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public void SetText(string text)
	{
		m_Text = text;
		UpdateText();
	}

	public void SetDepth(int d)
	{
		m_Label.depth = d;
		m_TooltipIcon.depth = d;
		m_BulletPoint.depth = d;
	}

	public void SetCompleted(bool complete)
	{
		m_Complete = complete;
		UpdateText();
	}

	public void UpdateText()
	{
		if (m_Complete)
		{
			// NGUI's [s] markup strikes the text through for a completed objective; green marks
			// done and yellow marks pending.
			m_Label.text = "[s]" + m_Text;
			m_Label.color = Color.green;
			m_BulletPoint.color = Color.green;
		}
		else
		{
			m_Label.text = m_Text;
			m_Label.color = Color.yellow;
			m_BulletPoint.color = Color.yellow;
		}
	}

	public void ShowTooltip(bool show)
	{
		m_TooltipIcon.gameObject.SetActive(show);
	}

	public void SetWidth(int width)
	{
		m_Label.width = width;
	}

	public int GetHeight()
	{
		// Forces the label to recompute its size now, so a width or text change made this frame is
		// reflected in the returned height.
		m_Label.ProcessText();
		return m_Label.height;
	}

	public void HideConnection()
	{
		if (m_Connection)
		{
			m_Connection.gameObject.SetActive(false);
		}
	}

	public void ShowConnection(Vector3 world_pos)
	{
		// The target is converted into the bullet's local space; the connector is placed at the
		// bullet's position, so the path below starts at the bullet.
		Vector3 os_pos = m_BulletPoint.transform.worldToLocalMatrix.MultiplyPoint(world_pos);
		// One connector is created on first use and then reused, cleared by Reset each time.
		if (m_Connection == null)
		{
			m_Connection = UIConnector.Create(transform);
		}
		else
		{
			m_Connection.Reset();
		}

		m_Connection.gameObject.SetActive(true);
		m_Connection.Depth = m_BulletPoint.depth;
		m_Connection.transform.localPosition = m_BulletPoint.transform.localPosition;

		// go down, over, down
		Vector3 os_last_pos = Vector3.zero;
		// Targets above or only slightly below the bullet are routed around the left side. For a
		// target at (100, 50) the points are (-30, 0), (-30, 80), (100, 80), (100, 50). For one at
		// (100, -100) the path is just (100, 0) and then (100, -100).
		if (os_pos.y > -20)
		{
			os_last_pos.x = -30; // go outside of frame
			m_Connection.LineTo(os_last_pos, Color.yellow);
			os_last_pos.y = os_pos.y + 30;
			m_Connection.LineTo(os_last_pos, Color.yellow);
		}
		os_last_pos.x = os_pos.x;
		m_Connection.LineTo(os_last_pos, Color.yellow);
		os_last_pos.y = os_pos.y;
		m_Connection.LineTo(os_last_pos, Color.yellow);

		m_Connection.AddDot(Color.yellow);
	}
}
