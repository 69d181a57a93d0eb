/*
 * Shows the current mission's icon, fills a progress sprite toward total mission progress, and
 * bounces while the mission index is new until the pointer hovers over it. On hover it opens a
 * MissionPopup child, which then hides itself. All timing uses unscaled time, so the button keeps
 * animating whatever the time scale.
 */
using UnityEngine;

public class MissionButton : MonoBehaviour
{
	public UISprite m_Icon;
	public UISprite m_Progress;

	public MissionPopup m_Popup;

	/// <summary>
	/// Starting at -1 makes the first index other than -1 count as a change and start a bounce.
	/// </summary>
	private int m_LastActiveMissionIdx = -1;
	private bool m_DoBounce = false;
	private float m_DisplayedProgress = 0;
	private float m_BounceParam = 0;
	/// <summary>
	/// Resting y captured in Start; the bounce offsets from it and the idle branch returns to it.
	/// </summary>
	private float m_BaseY;

	// Use this for initialization
	void Start ()
	{
		m_Popup = Utils.LoadPrefab<MissionPopup>("UI/CoreButtonSet/MissionPopup", transform);
		m_Popup.transform.localPosition = Science.UnitY * 40;
		m_Popup.gameObject.SetActive(false);

		m_BaseY = transform.localPosition.y;
	}

	public void Update()
	{
		int idx = MissionController.GetCurrentMissionIndex();
		if (idx != m_LastActiveMissionIdx)
		{
			m_LastActiveMissionIdx = idx;
			m_DoBounce = true;
		}
		MissionController.MissionDesc mission = MissionController.GetCurrentMission();
		if (mission != null)
		{
			m_Icon.spriteName = mission.m_IconName;
		}

		// progress
		float t = MissionController.GetTotalMissionProgress();
		// Drops in progress show at once; rises step toward t through Science.Delt with a step of
		// 5 times the unscaled frame time.
		if (t < m_DisplayedProgress)
		{
			m_DisplayedProgress = t;
		}
		else
		{
			m_DisplayedProgress = Science.Delt(m_DisplayedProgress, t, 5 * Time.unscaledDeltaTime);
		}
		m_Progress.fillAmount = m_DisplayedProgress;

		// bounce (new achievement)
		if (m_DoBounce)
		{
			TweakGroup group = Tweak.GetGroup("UI Missions");
			m_BounceParam += (float)group["Bounce Rate"] * Time.unscaledDeltaTime;
			// The parameter wraps back to 0 past 1, so the bounce repeats until OnHover clears
			// m_DoBounce.
			if (m_BounceParam > 1.0f)
			{
				m_BounceParam = 0;
			}
			if (m_BounceParam > 0)
			{
				// |sin(2πp)| gives two humps while p runs from 0 to 1, damped by (1 - p). With an
				// end factor of 0.5 the motion fills the first half of each cycle and the button
				// rests for the second half.
				float param = Mathf.Min(1.0f, m_BounceParam / (float)group["Bounce End Factor"]);
				float cycle = Mathf.Abs(Mathf.Sin(param * Mathf.PI * 2));
				Vector3 v = transform.localPosition;
				v.y = m_BaseY + (float)group["Bounce Height"] * cycle * (1.0f - param);
				transform.localPosition = v;
			}
		}
		else
		{
			Vector3 v = transform.localPosition;
			v.y = m_BaseY;
			transform.localPosition = v;
		}
	}

	/// <summary>
	/// Only the hover-on edge is handled; the popup hides itself in its own Update once the pointer
	/// leaves.
	/// </summary>
	public void OnHover(bool on)
	{
		if (on)
		{
			m_Popup.Show();
			m_DoBounce = false;
		}
	}
}
