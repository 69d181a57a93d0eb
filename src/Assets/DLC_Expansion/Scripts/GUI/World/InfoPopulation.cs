/*
 * Shows a floating world panel with the active planet's adult, child and housing counts, growth
 * progress and a fixed tip. Create returns any existing POPULATION frame, or else builds, lays out
 * and frames a new panel. Update refreshes the texts each frame.
 */
using UnityEngine;

public class InfoPopulation : MonoBehaviour
{
	UILabel m_LabelAdults;
	UILabel m_LabelChildren;
	UILabel m_LabelHousing;
	
	UILabel m_LabelProTip;
	
	UIProgressBar m_TimeToPopGrowth;
	
	public static FloatingFrame Create()
	{
		FloatingFrame ff = FloatingFrame.FindTwin(MenuController.View.WORLD, MenuController.PanelType.POPULATION);
		if (ff)
		{
			return ff;
		}
		
		GameObject obj = new GameObject("Info Population");
		
		InfoPopulation ip = obj.AddComponent<InfoPopulation>();
		ip.CreateElements();
		ip.Layout();
		
		ff = FloatingFrame.Create(
			MenuController.View.WORLD,
			"Population",
			ip.transform,
			UICamera.mainCamera.transform,
			true,
			true);
		
		ff.m_PanelType = MenuController.PanelType.POPULATION;
		
		TweakGroup group = Tweak.GetGroup("UI Info Population");
		group.Listen(ff.gameObject, "Layout");
		return ff;
	}
	
	/// <summary>
	/// Adults are left-aligned and housing right-aligned; children keeps the loader's default
	/// alignment.
	/// </summary>
	void CreateElements()
	{
		
		Transform t = transform;
		
		m_TimeToPopGrowth	= Utils.LoadUIProgressBar(t);
		
		m_LabelAdults		= Utils.LoadUITextCommon(transform);
		m_LabelChildren		= Utils.LoadUITextCommon(transform);
		m_LabelHousing		= Utils.LoadUITextCommon(transform);
		m_LabelProTip		= Utils.LoadUITextCommon(transform);
		
		m_LabelAdults.alignment = NGUIText.Alignment.Left;
		m_LabelHousing.alignment = NGUIText.Alignment.Right;
	}
	
	/// <summary>
	/// The three count labels share one row at Pop Height and differ only in X. The progress bar
	/// width is set on its background widget.
	/// </summary>
	void Layout()
	{
		TweakGroup group = Tweak.GetGroup("UI Info Population");
		group.Listen(gameObject, "Layout");
		
		float popHeight = (float)group["Pop Height"];
		float popAdultX = (float)group["Pop Adult X"];
		float popChildX = (float)group["Pop Child X"];
		float popHouseX = (float)group["Pop House X"];
		
		m_LabelAdults.transform.localPosition = new Vector3(popAdultX, popHeight, 0.0f);
		m_LabelChildren.transform.localPosition = new Vector3(popChildX, popHeight, 0.0f);
		m_LabelHousing.transform.localPosition = new Vector3(popHouseX, popHeight, 0.0f);
		m_LabelProTip.transform.localPosition = (Vector3)group["Protip Pos"];
		
		m_TimeToPopGrowth.transform.localPosition = (Vector3)group["Growth Pos"];
		m_TimeToPopGrowth.backgroundWidget.width = (int)group["Growth Width"];
		
		m_LabelProTip.width = (int)group["Protip Width"];
		m_LabelProTip.color = (Color)group["Protip Color"];
	}
	
	/// <summary>
	/// With no active planet, the labels keep their last text.
	/// </summary>
	void Update()
	{
		PlanetManager pm = GameController.GetActivePlanet();
		if (pm == null)
		{
			return;
		}
		
		int adult = 0;
		int child = 0;
		pm.GetPopulationByAge(out adult, out child);
		
		int housing = pm.GetTotalHousing();
		
		m_LabelAdults.text = Localize.Text("Adults:") + " " + adult;
		m_LabelChildren.text = Localize.Text("Children:") + " " + child;
		// Housing shows occupants over capacity: 7 adults and 3 children with 8 housing reads "10
		// / 8" and turns red, while exactly equal stays white.
		m_LabelHousing.text = Localize.Text("Housing:") + " " + (adult + child) + " / " + housing;
		m_TimeToPopGrowth.value = pm.GetGrowthProgress();
		
		m_LabelHousing.color = (adult + child) <= housing ? Color.white : Color.red;
		
		// Localized every frame, so a language change shows without reopening the panel.
		m_LabelProTip.text = Localize.Text("Your population grows faster when there is more available housing");
	}
}
