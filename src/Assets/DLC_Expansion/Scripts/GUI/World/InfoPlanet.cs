/*
 * Shows a floating info panel for a planet in the space view, anchored to its UIPlanet widget.
 * Create builds six label/value pairs, stacks them in one column and wraps them in a
 * FloatingFrame. Update rewrites every pair each frame from the PlanetManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class InfoPlanet : MonoBehaviour
{
	FloatingFrame m_Frame;
	
	PlanetManager m_Planet;
	
	UITextPair m_Name;
	UITextPair m_Ecology;
	
	UITextPair m_PopAdults;
	UITextPair m_PopChildren;
		
	UITextPair m_IronResources;
	UITextPair m_CoalResources;
		
	float m_LifetimeCounter;
		
	List<UITextPair> m_Pairs;
	
	public static FloatingFrame Create(PlanetManager pm, UIPlanet ui)
	{
		FloatingFrame ff = FloatingFrame.FindTwin(MenuController.View.SPACE, ui.gameObject);
		if (ff)
		{
			return ff;
		}
		
		GameObject obj = new GameObject("Info Planet");
		
		InfoPlanet ip = obj.AddComponent<InfoPlanet>();
		ip.m_Planet = pm;
		ip.CreateElements();
		ip.Layout();
		
		ff = FloatingFrame.Create(
			MenuController.View.SPACE,
			"Planet",
			ip.transform,
			UICamera.mainCamera.transform,
			true,
			true);
		
		ff.m_PanelType = MenuController.PanelType.UNKNOWN;
		ff.SetFollowTarget(ui.gameObject, false);
		// Kept so OnDisable can tear down the whole frame.
		ip.m_Frame = ff;
		
		TweakGroup group = Tweak.GetGroup("UI Info Planet");
		group.Listen(ff.gameObject, "Layout");
		return ff;
	}
	
	void CreateElements()
	{
		Transform t = transform;

		
		m_Name			= Utils.LoadUITextPair(t);
		m_Ecology		= Utils.LoadUITextPair(t);
		
		m_PopAdults		= Utils.LoadUITextPair(t);
		m_PopChildren	= Utils.LoadUITextPair(t);
				
		m_IronResources = Utils.LoadUITextPair(t);
		m_CoalResources = Utils.LoadUITextPair(t);
		
		m_Pairs = new List<UITextPair>() { m_Name,
			m_Ecology,
			m_PopAdults, m_PopChildren,
			m_IronResources, m_CoalResources };
	}
	
	/// <summary>
	/// Places the pairs in one column from the tweaked start position and Y step, giving every pair
	/// the same width.
	/// </summary>
	void Layout()
	{
		TweakGroup group = Tweak.GetGroup("UI Info Planet");
		group.Listen(gameObject, "Layout");
		
		int pairWidth = (int)group["Pair Width"];
		Utils.GenerateGrid(
			m_Pairs.Count,
			1,
			(Vector3)group["Pair Start Pos"],
			0.0f,
			(float)group["Pair Step Y"],
			(i, v) =>
		{
			m_Pairs[i].transform.localPosition = v;
			m_Pairs[i].Width = pairWidth;
		});
	}
	
	/// <summary>
	/// Skipped until Create assigns a planet. The counter uses unscaled time, so it keeps running
	/// while the game is paused or slowed.
	/// </summary>
	void Update()
	{
		if (m_Planet == null)
		{
			return;
		}
		
		m_LifetimeCounter += Time.unscaledDeltaTime;
		
		int popAdults = 0;
		int popChildren = 0;
		m_Planet.GetPopulationByAge(out popAdults, out popChildren);
		
		m_Name.SetPair("Name", m_Planet.m_PlanetName);
		m_PopAdults.SetPair("Adults", popAdults.ToString());
		m_PopChildren.SetPair("Children", popChildren.ToString());
		m_Ecology.SetPair("Type", Localize.Text(m_Planet.m_Ecology.ToString()));
		
		m_IronResources.SetPair("Iron", m_Planet.m_ResourceQualityIron.ToString());
		m_CoalResources.SetPair("Coal", m_Planet.m_ResourceQualityCoal.ToString());
	}
	
	/// <summary>
	/// A panel disabled within its first second of unscaled lifetime destroys its whole frame;
	/// after that, disabling leaves the frame in place. For example, a panel opened and hidden 0.4
	/// s later is removed.
	/// </summary>
	public void OnDisable()
	{
		if (m_Frame && m_Frame.gameObject)
		{
			if (m_LifetimeCounter < 1.0f)
			{
				Destroy(m_Frame.gameObject);
			}
		}
	}
}
