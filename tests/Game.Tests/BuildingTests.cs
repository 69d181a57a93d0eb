using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class BuildingTests
{
	// A new game, run until the home world has turned to face the camera and the camera stands still.
	static PlanetManager World()
	{
		PlanetManager pm = StartTests.NewGame();
		Vector3 cam = Vector3.zero;
		for (int i = 0; i < 600 && (pm.transform.localRotation != pm.GetIdealRotation() || cam != Camera.main.transform.position); i += 10)
		{
			cam = Camera.main.transform.position;
			Player.Run("frames 10");
		}
		return pm;
	}

	static void Tap(Vector3 screen)
	{
		Player.Run("mouse " + screen.x + " " + screen.y);
		Player.Run("press 0");
		Player.Run("release 0");
	}

	// Where the ui shows the control with that text or icon: the first, or the last (a sub-menu's) when several do.
	static Vector3 Control(string text, bool last)
	{
		MatchCollection m = Regex.Matches(Player.Run("ui"), @"\] " + Regex.Escape(text) + @" @(-?\d+),(-?\d+)");
		Match c = m[last ? m.Count - 1 : 0];
		return new Vector3(float.Parse(c.Groups[1].Value), float.Parse(c.Groups[2].Value));
	}

	// Opens a menu of the HUD's bar and picks one of its buttons.
	static void Pick(string menu, string button)
	{
		Tap(Control(menu, false));
		Tap(Control(button, true));
	}

	// The screen point over the centre of a free land (or sea) face, its neighbours free too, nearest to a world point.
	static Vector3 Spot(PlanetManager pm, bool land, Vector3 near)
	{
		Surface s = land ? pm.m_SurfaceGround : pm.m_SurfaceOcean;
		Surface.GetFaceRequestParams rp = land ? Surface.c_GetFacesForLandBuilding : Surface.c_GetFacesForWaterBuilding;
		foreach (Vector3 w in s.GetFaces(rp).Where(f => f.MatchesParams(rp) && f.m_Neighbors.All(n => s.m_Faces[n].MatchesParams(rp)))
			.Select(f => pm.transform.TransformPoint(f.m_Centroid)).OrderBy(w => Vector3.Distance(w, near)))
		{
			Vector3 p = Camera.main.WorldToScreenPoint(w);
			p.z = 0;
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(p), out hit, 100f, 2560) && Vector3.Distance(hit.point, w) < 0.01f)
				return p;
		}
		throw new Exception("no free face in sight");
	}

	// Builds from the HUD at the free land face nearest a world point, as the developers' instant buildings switch has it.
	static Building BuildInstantly(PlanetManager pm, string menu, string button, Vector3 near)
	{
		DebugController.InstantBuildings = true;
		try
		{
			Pick(menu, button);
			Tap(Spot(pm, true, near));
		}
		finally
		{
			DebugController.InstantBuildings = false;
		}
		return pm.GetBuildings().Last(b => b.m_Data.m_Name != "Ship");
	}

	static Vector3 ShipPosition(PlanetManager pm)
	{
		return pm.GetBuildings().OfType<Ship>().Single().transform.position;
	}

	// The screen point nearest the building's centre where the mouse meets it first, not a Peab at work in front of it.
	static Vector3 OnScreen(Building b)
	{
		Vector3 c = Camera.main.WorldToScreenPoint(b.transform.position);
		c.z = 0;
		RaycastHit hit;
		return Enumerable.Range(0, 81).Select(i => c + new Vector3(i % 9 - 4, i / 9 - 4)).OrderBy(p => Vector3.Distance(p, c)).First(p =>
			Physics.Raycast(Camera.main.ScreenPointToRay(p), out hit, 100f, 1 | 1 << 9 | 1 << 11) && hit.collider.gameObject == b.gameObject);
	}

	[Fact]
	public void AHouseFromTheBuildMenuGoesUnderTheMouseAndPeabsBuildIt()
	{
		PlanetManager pm = World();
		Ship ship = pm.GetBuildings().OfType<Ship>().Single();
		ship.m_Inventory.Add(Resource.WOOD, 10);	// the timber a House takes, as if harvested
		Pick("House", "House");
		Tap(Spot(pm, true, ship.transform.position));

		House house = pm.GetBuildings().OfType<House>().Single();
		ConstructionSite site = pm.GetBuildings().OfType<ConstructionSite>().Single();
		Assert.Equal(house.transform.localPosition, site.transform.localPosition);
		Assert.True(pm.m_SurfaceGround.m_Faces[house.m_OccupiedFaceIndices[0]].m_Occupied);
		Assert.False(house.gameObject.activeSelf);

		Player.Run("key Alpha3");
		HashSet<Job.Type> done = new HashSet<Job.Type>();
		for (int i = 0; i < 3000 && !house.IsErect(); i += 10)
		{
			done.UnionWith(pm.GetJobs().Where(j => j.m_Target == site.gameObject && j.m_Worker && j.m_Worker.m_Job == j).Select(j => j.m_Type));
			Player.Run("frames 10");
		}
		Assert.True(house.IsErect() && house.gameObject.activeSelf);
		Assert.False(site);
		Assert.Equal("BUILD DELIVER", string.Join(" ", done.OrderBy(t => t)));
	}

	// The build menu refuses a building whose research isn't complete, or whose population isn't reached, its tooltip
	// saying why, and offers it once that research completes.
	[Fact]
	public void ABuildingIsOfferedOnceItsResearchCompletes()
	{
		World();
		Pick("House", "Hospital");
		Player.Run("frames 20");
		Assert.Contains("Required population: 10", Player.Run("ui"));
		Assert.False(Building.GetPlacementBuilding());

		Pick("Farming", "Fish");
		Player.Run("frames 20");
		Assert.Contains("Research required", Player.Run("ui"));
		Assert.False(Building.GetPlacementBuilding());

		StartTests.Research("Boat");
		Pick("Farming", "Fish");
		Player.Run("frames 1");
		Assert.IsType<Boat>(Building.GetPlacementBuilding());
	}

	[Fact]
	public void AHouseCannotBePlacedOnTheSea()
	{
		PlanetManager pm = World();
		Pick("House", "House");
		Vector3 sea = Spot(pm, false, ShipPosition(pm));
		Player.Run("mouse " + sea.x + " " + sea.y);
		Assert.Contains("Must be built on land", Player.Run("ui"));

		Player.Run("press 0");
		Player.Run("release 0");
		Assert.Empty(pm.GetBuildings().OfType<House>());
		Assert.False(Building.GetPlacementBuilding());
	}

	[Fact]
	public void DemolishTakesDownTheClickedBuildingWhoseTimberGoesToTheNearestStorage()
	{
		PlanetManager pm = World();
		Ship ship = pm.GetBuildings().OfType<Ship>().Single();
		Building storage = BuildInstantly(pm, "Office", "Storage", 2 * pm.transform.position - ship.transform.position);
		Building house = BuildInstantly(pm, "House", "House", storage.transform.position);
		int face = house.m_OccupiedFaceIndices[0];
		Pick("Pin", "Demolish");
		Assert.True(GameController.IsInDemolitionMode());
		Tap(OnScreen(house));

		Assert.False(house);
		Assert.DoesNotContain(pm.GetBuildings(), b => b is House);
		Assert.False(pm.m_SurfaceGround.m_Faces[face].m_Occupied);
		Assert.False(GameController.IsInDemolitionMode());
		ResourceCube timber = pm.GetComponentsInChildren<ResourceCube>().Single(c => c.m_ResourceCount.m_Resource == Resource.WOOD);
		Assert.Equal(5, timber.m_ResourceCount.m_Count);

		Player.Run("key Alpha3");
		for (int i = 0; i < 3000 && (timber || storage.m_Inventory.GetCountForType(Resource.WOOD) < 5); i += 10)	// picked up, then carried
			Player.Run("frames 10");
		Assert.True(storage.m_Inventory.GetCountForType(Resource.WOOD) >= 5);
		Assert.Equal(0, ship.m_Inventory.GetCountForType(Resource.WOOD));
	}

	[Fact]
	public void AQuarryWorkedByThePeabItsPlanetAssignsCutsStoneUpToTheLimitSetInItsPanel()
	{
		PlanetManager pm = World();
		Building quarry = BuildInstantly(pm, "Farming", "Mine_Stone", ShipPosition(pm));
		Player.Run("frames 1");
		Job craft = pm.GetJobs().Single(j => j.m_Type == Job.Type.CRAFT);
		Assert.Equal(quarry.gameObject, craft.m_Target);

		Player.Run("frames 15");	// a click on a building just placed is ignored
		Tap(OnScreen(quarry));
		Tap(Control("ArrowRight", true));
		Assert.Equal(2, quarry.m_DesiredWorkerCnt);
		Tap(Control("999", true));
		Player.Run("type 0");
		Assert.Equal(0, pm.GetProductionLimitFor(Resource.STONE));

		Player.Run("key Alpha3");
		for (int i = 0; i < 6000 && craft; i += 10)
			Player.Run("frames 10");
		Assert.Contains(craft.m_Worker, quarry.m_Workers);
		Assert.Equal(2, quarry.m_YieldTally.m_TallyThisYear.Sum(r => r.m_Resource == Resource.STONE ? r.m_Count : 0));
		Player.Run("frames 30");
		Assert.DoesNotContain(pm.GetJobs(), j => j.m_Type == Job.Type.CRAFT);

		Tap(Control("Active:", true));
		Assert.False(quarry.m_Active);
		Assert.Empty(quarry.m_Workers);
	}

	[Fact]
	public void AHouseTakesInFivePeabsAndKeepsItselfInEnergy()
	{
		PlanetManager pm = World();
		House house = (House)BuildInstantly(pm, "House", "House", ShipPosition(pm));
		Player.Run("key Alpha3");
		for (int i = 0; i < 3000 && !house.IsEnergized(); i += 10)
			Player.Run("frames 10");
		Assert.True(house.IsEnergized());
		List<Peab> tenants = pm.GetPeabs().FindAll(p => p.m_House == house);
		Assert.Equal(HabitationManager.c_OccupancyCapacity, tenants.Count);
		Assert.Equal(7, pm.GetPeabs().Count);

		Tap(OnScreen(house));
		string ui = Player.Run("ui");
		Assert.All(tenants, p => Assert.Contains(p.m_GivenName, ui));
	}
}
