/*
 * Shows a floating panel with the active planet's total stored resources, one counter per Resource
 * value. Update copies the planet's combined inventory into the counters every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class InfoPlanetStorage : MonoBehaviour
{
	List<UIResourceCounter> m_Resources;
	
	/// <summary>
	/// An existing frame is matched by panel type STORAGE, which is set on each new frame below, so
	/// a second call returns the first panel.
	/// </summary>
	public static FloatingFrame Create()
	{
		FloatingFrame ff = FloatingFrame.FindTwin(MenuController.View.WORLD, MenuController.PanelType.STORAGE);
		if (ff)
		{
			return ff;
		}
		
		GameObject obj = new GameObject("Info Storage");
		InfoPlanetStorage ips = obj.AddComponent<InfoPlanetStorage>();
		ips.CreateElements();
		ips.Layout();
		
		ff = FloatingFrame.Create(
			MenuController.View.WORLD,
			"Storage",
			ips.transform,
			UICamera.mainCamera.transform,
			true,
			true);
		
		ff.m_PanelType = MenuController.PanelType.STORAGE;
		
		TweakGroup group = Tweak.GetGroup("UI Info Storage");
		group.Listen(ff.gameObject, "Layout");
		return ff;
	}
	
	/// <summary>
	/// Creates one counter for each value below Resource.COUNT, in enum order.
	/// </summary>
	void CreateElements()
	{
		Transform t = transform;
		
		m_Resources = new List<UIResourceCounter>();
		for (int i = 0; i < (int)Resource.COUNT; ++i)
		{
			UIResourceCounter c = UIResourceCounter.Create(t);
			m_Resources.Add(c);
		}
	}
	
	/// <summary>
	/// Counters are placed in two columns from Counter Start Pos, stepping by Counter Step X and Y,
	/// each one Counter Width wide.
	/// </summary>
	void Layout()
	{
		TweakGroup group = Tweak.GetGroup("UI Info Population");
		group.Listen(gameObject, "Layout");
		
		float popHeight = (float)group["Pop Height"];
		float popAdultX = (float)group["Pop Adult X"];
		float popChildX = (float)group["Pop Child X"];
		
		Vector3 counterStart = (Vector3)group["Counter Start Pos"];
		float counterStepX = (float)group["Counter Step X"];
		float counterStepY = (float)group["Counter Step Y"];
		int counterWidth = (int)group["Counter Width"];
		
		Utils.GenerateGrid(
			m_Resources.Count,
			2,
			counterStart,
			counterStepX,
			counterStepY,
			(i, v) =>
		{
			m_Resources[i].transform.localPosition = v;
			m_Resources[i].Width = counterWidth;
		});
	}
	
	/// <summary>
	/// With no active planet, the counters keep their last values.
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
		
		Inventory inv = pm.GetTotalInventory();
		UIResourceCounter.SetFromInventory(inv, m_Resources);
	}
}
