/*
 * Shows a floating world panel for assigning the active planet's workers to professions, with one
 * picker per listed building. Create refuses to build without an active planet, since the pickers
 * are bound to it. Each frame, Update rewrites the free-worker label and re-runs the two-column
 * grid, so a row with an active warning pushes later rows down. When the last picker's Y changes,
 * the frame is asked to lay itself out again. OnProfessionChange forwards a profession delta to
 * the planet.
 */
using UnityEngine;
using System.Collections.Generic;

public class InfoProfessions : MonoBehaviour
{
	/// <summary>
	/// Kept so Update can ask the frame to re-layout when the grid height changes.
	/// </summary>
	FloatingFrame m_FF;
	List<UIProfessionPicker> m_Professions;
	UILabel m_LabelWorkers;
	/// <summary>
	/// Y of the last picker in the previous layout, compared each frame to detect a change.
	/// </summary>
	float m_LastGridHeight;
	
	/// <summary>
	/// Returns null rather than a frame when no planet is active.
	/// </summary>
	public static FloatingFrame Create()
	{
		if (GameController.GetActivePlanet() == null)
		{
			return null;
		}
		
		FloatingFrame ff = FloatingFrame.FindTwin(MenuController.View.WORLD, MenuController.PanelType.PROFESSIONS);
		if (ff)
		{
			return ff;
		}
		
		GameObject obj = new GameObject("Info Professions");
		
		InfoProfessions ip = obj.AddComponent<InfoProfessions>();
		ip.CreateElements();
		ip.Layout();
		ip.AssignColors();
		
		ip.m_FF = FloatingFrame.Create(
			MenuController.View.WORLD,
			"Professions",
			ip.transform,
			UICamera.mainCamera.transform,
			true,
			true);
		
		ip.m_FF.m_PanelType = MenuController.PanelType.PROFESSIONS;
		
		TweakGroup group = Tweak.GetGroup("UI Info Professions");
		group.Listen(ip.m_FF.gameObject, "Layout");
		return ip.m_FF;
	}
	
	/// <summary>
	/// The order here is the grid order, two per row, left then right: Farm and Boat share the
	/// first row, Forest and Iron Mine the second.
	/// </summary>
	void CreateElements()
	{
		Transform t = transform;
		
		m_Professions = new List<UIProfessionPicker>();
		PlanetManager pm = GameController.GetActivePlanet();
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Farm")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Boat")));
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Forest")));
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Iron Mine")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Coal Mine")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Quarry")));
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Workshop")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Foundry")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Armory")));
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Dump")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Office")));
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("CoalGenerator")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Windmill")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("SolarCell")));
		
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("School")));
		m_Professions.Add(UIProfessionPicker.Create(t, pm, Data.GetBuilding("Hospital")));
		
		m_LabelWorkers = Utils.LoadUITextCommon(transform);
	}
	
	void Layout()
	{                   
		TweakGroup group = Tweak.GetGroup("UI Info Professions");
		group.Listen(gameObject, "Layout");
		
		m_LabelWorkers.transform.localPosition = (Vector3)group["Workers Position"];
		m_LabelWorkers.width = (int)group["Workers Width"];
		m_LabelWorkers.alignment = NGUIText.Alignment.Center;
		
		float width = (float)group["Grid Width"];
		float height = (float)group["Grid Height"];
		Vector3 pos = (Vector3)group["Grid Start"];
		
		// Generating an n-column grid sounds awesome and all, but since we need
		// to shuffle this literally every frame for mid-update layouts, we need to
		// inline it for performance (the grid thing generates garbage).
		LayoutGrid();
		 
		// Seeds the comparison so the first Update sees no spurious change.
		m_LastGridHeight = m_Professions[m_Professions.Count - 1].transform.localPosition.y;
	}

	/// <summary>
	/// Even indices go in the left column and odd ones in the right. After each odd index, the row
	/// advances by Grid Height plus the warning extra if either picker in that row had a warning.
	/// For example, with height 40, extra 20 and a warning on picker 3: row 0 sits at y0, row 1 at
	/// y0+40 and row 2 at y0+100.
	/// </summary>
	void LayoutGrid()
	{
		TweakGroup group = Tweak.GetGroup("UI Info Professions");
		group.Listen(gameObject, "Layout");
		
		m_LabelWorkers.transform.localPosition = (Vector3)group["Workers Position"];
		m_LabelWorkers.width = (int)group["Workers Width"];
		m_LabelWorkers.alignment = NGUIText.Alignment.Center;
		
		float width = (float)group["Grid Width"];
		float height = (float)group["Grid Height"];
		Vector3 pos = (Vector3)group["Grid Start"];
		
		Vector3 vec = pos;
		float warningOffset = 0.0f;
		for (int i = 0; i < m_Professions.Count; ++i)
		{
			UIProfessionPicker p = m_Professions[i];
			p.transform.localPosition = vec;
			if (p.IsWarningActive())
			{
				warningOffset = (float)group["Grid Height With Warning"];
			}
			
			if ((i & 0x1) == 0)
			{
				vec.x = pos.x + width;
			}
			else
			{
				vec.x = pos.x;
				vec.y += height + warningOffset;
				warningOffset = 0.0f;
			}
		}
	}
	
	void AssignColors()
	{
		TweakGroup group = Tweak.GetGroup("UIColorPalette");
		group.Listen(gameObject, "AssignColors");
	}

	void Update()
	{
		PlanetManager pm = GameController.GetActivePlanet();
		if (pm == null)
		{
			return;
		}
		
		// Free workers are those assigned to Profession.NONE, shown against the whole working
		// population.
		m_LabelWorkers.text = "Free Workers: " + pm.GetNumAssignedToProfession(Profession.NONE) + " / " + pm.GetWorkingPopulation();
		
		LayoutGrid();
		
		float lastGridHeight = m_Professions[m_Professions.Count - 1].transform.localPosition.y;
		// Only a change in the last picker's Y triggers a frame relayout, so a warning appearing
		// or clearing resizes the frame.
		if (lastGridHeight != m_LastGridHeight && m_FF)
		{
			m_FF.Layout();
		}
		
		m_LastGridHeight = lastGridHeight;
	}
	
	/// <summary>
	/// Adjusts the planet's count for profession p by inc; ignored when no planet is active.
	/// </summary>
	public void OnProfessionChange(Profession p, int inc)
	{
		PlanetManager pm = GameController.GetActivePlanet();
		if (pm == null)
		{
			return;
		}
		
		pm.AdjustProfession(p, inc);
	}
}
