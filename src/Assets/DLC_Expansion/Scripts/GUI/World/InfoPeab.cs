/*
 * Shows a floating world panel for one Peab. Create reuses a frame already attached to that Peab;
 * otherwise it builds the labels, lays them out, registers for palette tweaks, binds the target
 * and wraps everything in a FloatingFrame that follows the Peab. After that, Update rewrites every
 * value label each frame from the target's fields, and stops once the target is gone.
 */
using UnityEngine;

public class InfoPeab : MonoBehaviour
{
	public Peab m_Target;
	
	public UILabel m_LabelName;
	public UILabel m_LabelAge;

	public UILabel m_TitleOccupation;
	public UILabel m_LabelOccupation;

	public UILabel m_TitleHolding;
	public UILabel m_LabelHolding;

	public UILabel m_TitleHealth;
	public UILabel m_LabelHealth;
	
	public UILabel m_TitleHunger;
	public UILabel m_LabelHunger;
	
	public UILabel m_TitleEducation;
	public UILabel m_LabelEducation;
	
	public UILabel m_TitleHappiness;
	public UILabel m_LabelHappiness;

	public UILabel m_TitleTool;
	public UILabel m_LabelTool;
	
	public UILabel m_TitleWeapon;
	public UILabel m_LabelWeapon;
	
	public UILabel m_TitleCombat;
	public UILabel m_LabelCombat;
	
	/// <summary>
	/// Returning the existing frame keeps repeated requests for the same Peab from stacking panels.
	/// The order matters: labels must exist before Layout positions them, and SetTarget comes last
	/// so its first fill finds every label created.
	/// </summary>
	public static FloatingFrame Create(Peab target)
	{
		FloatingFrame ff = FloatingFrame.FindTwin(MenuController.View.WORLD, target.gameObject);
		if (ff)
		{
			return ff;
		}
		
		GameObject obj = new GameObject("Info Peab");
		Transform t = obj.transform;
		
		InfoPeab ip = obj.AddComponent<InfoPeab>();
		ip.CreateElements(t);
		ip.Layout();
		ip.AssignColors();
		ip.SetTarget(target);
		
		ff = FloatingFrame.Create(
			MenuController.View.WORLD,
			"Peab",
			t,
			UICamera.mainCamera.transform,
			true,
			true);
		
		ff.SetFollowTarget(target.gameObject, true);
		
		// The frame object is also registered under "Layout", alongside the panel's own
		// registration made in Layout.
		TweakGroup group = Tweak.GetGroup("UI Info Peab");
		group.Listen(ff.gameObject, "Layout");
		return ff;
	}

	/// <summary>
	/// Each title gets fixed localized text, while its value label stays blank until
	/// UpdateTargetInfo fills it.
	/// </summary>
	void CreateElements(Transform container)
	{
		m_LabelName = Utils.LoadUITextCommon(container);
		m_LabelAge = Utils.LoadUITextCommon(container);

		m_TitleOccupation = Utils.LoadUITextCommonLocalized(container, "Current Job:");
		m_LabelOccupation = Utils.LoadUITextCommon(container);

		m_TitleHolding = Utils.LoadUITextCommonLocalized(container, "Holding:");
		m_LabelHolding = Utils.LoadUITextCommon(container);

		m_TitleHealth = Utils.LoadUITextCommonLocalized(container, "Health:");
		m_LabelHealth = Utils.LoadUITextCommon(container);

		m_TitleHunger = Utils.LoadUITextCommonLocalized(container, "Hunger:");
		m_LabelHunger = Utils.LoadUITextCommon(container);

		m_TitleEducation = Utils.LoadUITextCommonLocalized(container, "Education:");
		m_LabelEducation = Utils.LoadUITextCommon(container);

		m_TitleHappiness = Utils.LoadUITextCommonLocalized(container, "Happiness:");
		m_LabelHappiness = Utils.LoadUITextCommon(container);

		m_TitleTool = Utils.LoadUITextCommonLocalized(container, "Has Tools:");
		m_LabelTool = Utils.LoadUITextCommon(container);

		m_TitleWeapon = Utils.LoadUITextCommonLocalized(container, "Has Weapon:");
		m_LabelWeapon = Utils.LoadUITextCommon(container);

		m_TitleCombat = Utils.LoadUITextCommonLocalized(container, "Combat Skill:");
		m_LabelCombat = Utils.LoadUITextCommon(container);
	}

	/// <summary>
	/// Name and age get the same width with opposite alignment, so the name reads from the left and
	/// the age from the right. Row n sits at Start Height + n * Height Offset; for example, start
	/// 20 and offset 15 put Combat (n = 6) at 110. Combat is placed before Tool and Weapon here.
	/// </summary>
	void Layout()
	{
		TweakGroup group = Tweak.GetGroup("UI Info Peab");
		group.Listen(gameObject, "Layout");
		
		m_LabelName.alignment = NGUIText.Alignment.Left;
		m_LabelAge.alignment = NGUIText.Alignment.Right;
		int width = (int)group["Width"];
		m_LabelName.width = width;
		m_LabelAge.width = width;
		
		float start_height = (float)group["Start Height"];
		float height_offset = (float)group["Height Offset"];
		Utils.LayoutTextPair(m_TitleOccupation, m_LabelOccupation, width, Science.UnitY * start_height);
		Utils.LayoutTextPair(m_TitleHolding, m_LabelHolding, width, Science.UnitY * (start_height + height_offset * 1.0f));
		Utils.LayoutTextPair(m_TitleHealth, m_LabelHealth, width, Science.UnitY * (start_height + height_offset * 2.0f));
		Utils.LayoutTextPair(m_TitleHunger, m_LabelHunger, width, Science.UnitY * (start_height + height_offset * 3.0f));
		Utils.LayoutTextPair(m_TitleEducation, m_LabelEducation, width, Science.UnitY * (start_height + height_offset * 4.0f));
		Utils.LayoutTextPair(m_TitleHappiness, m_LabelHappiness, width, Science.UnitY * (start_height + height_offset * 5.0f));
		Utils.LayoutTextPair(m_TitleCombat, m_LabelCombat, width, Science.UnitY * (start_height + height_offset * 6.0f));
		Utils.LayoutTextPair(m_TitleTool, m_LabelTool, width, Science.UnitY * (start_height + height_offset * 7.0f));
		Utils.LayoutTextPair(m_TitleWeapon, m_LabelWeapon, width, Science.UnitY * (start_height + height_offset * 8.0f));
	}
	
	/// <summary>
	/// Only registers for palette changes; no colour is set directly here.
	/// </summary>
	void AssignColors()
	{
		TweakGroup group = Tweak.GetGroup("UIColorPalette");
		group.Listen(gameObject, "AssignColors");
	}
	
	/// <summary>
	/// A destroyed target tests false, so the panel stops refreshing instead of reading a dead
	/// object.
	/// </summary>
	void Update()
	{
		if (!m_Target)
		{
			return;
		}
		
		UpdateTargetInfo();
	}
	
	/// <summary>
	/// Fills the labels at once so the panel never shows blanks until the next Update.
	/// </summary>
	public void SetTarget(Peab target)
	{
		m_Target = target;
		
		if (m_Target)
		{
			UpdateTargetInfo();
		}
	}
	
	/// <summary>
	/// Fractions show as rounded percentages capped at 100: health 0.734 gives floor(73.4 + 0.5) =
	/// 73%, and 1.2 gives 100%. Age is truncated, not rounded.
	/// </summary>
	void UpdateTargetInfo()
	{
		m_LabelName.text = m_Target.m_GivenName;
		m_LabelAge.text = "Age " + (int)m_Target.m_Age;
		m_LabelOccupation.text = m_Target.m_Profession.ToString();
		
		m_LabelHealth.text = Mathf.FloorToInt(Mathf.Min(100.0f, 100.0f * m_Target.m_Health + 0.5f)).ToString() + "%";
		m_LabelHunger.text = Mathf.FloorToInt(Mathf.Min(100.0f, 100.0f * m_Target.m_Hunger + 0.5f)).ToString() + "%";
		m_LabelCombat.text = Mathf.FloorToInt(Mathf.Min(100.0f, 100.0f * m_Target.m_CombatSkill + 0.5f)).ToString() + "%";
		m_LabelEducation.text = Mathf.FloorToInt(Mathf.Min(100.0f, 100.0f * m_Target.m_Education + 0.5f)).ToString() + "%";
		m_LabelHappiness.text = Mathf.FloorToInt(Mathf.Min(100.0f, 100.0f * m_Target.m_Happiness + 0.5f)).ToString() + "%";
		// Any positive value counts as Yes.
		m_LabelTool.text = Localize.Text(m_Target.m_Toolness > 0 ? "Yes" : "No");
		m_LabelWeapon.text = Localize.Text(m_Target.m_Weaponness > 0 ? "Yes" : "No");
		
		// Shows the held resource and its count, for example "Iron (3)".
		if (m_Target.IsHoldingCube())
		{
			ResourceCount count = m_Target.GetHeldResource();
			m_LabelHolding.text = count.m_Resource.ToString() + " (" + count.m_Count + ")";
		}
		else
		{
			m_LabelHolding.text = "Nothing";
		}
	}
}
