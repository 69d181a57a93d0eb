/*
 * Checks building in a new game driven by Player.Run commands and the StartTests helpers: a House
 * placed from the build menu and built by Peabs, the menu's research and population checks, no
 * House on the sea, demolition whose timber is carried to storage, a quarry's workers and stone
 * limit, and a House taking in tenants. Every test begins with World, so the planet and camera
 * have settled before OnScreen turns buildings into screen points.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

public class BuildingTests
{
	// A new game, run until the home world has turned to face the camera and the camera stands still.
	static PlanetManager World()
	{
		PlanetManager pm = NewGame();
		Vector3 cam = Vector3.zero;
		// Runs 10 frames per step for at most 600, stopping once the planet's rotation equals its
		// ideal one and the camera moved less than about 1e-5 during the last step (Vector3 !=
		// compares the squared distance with roughly 1e-10); if 600 frames pass first, the planet
		// is returned unsettled.
		for (int i = 0; i < 600 && (pm.transform.localRotation != pm.GetIdealRotation() || cam != Camera.main.transform.position); i += 10)
		{
			cam = Camera.main.transform.position;
			Player.Run("frames 10");
		}
		return pm;
	}

	// The screen point nearest the building's centre where the mouse meets it first, not a Peab at work in front of it.
	static Vector3 OnScreen(Building b)
	{
		Vector3 c = Camera.main.WorldToScreenPoint(b.transform.position);
		// Depth is zeroed so the candidates are plain pixels and their distances ignore it.
		c.z = 0;
		RaycastHit hit;
		// Tries a 9 by 9 pixel grid around the centre, nearest first (i = 0 gives offset (-4, -4),
		// i = 40 the centre); a point counts only when a ray of 100 units on layers 0, 9 and 11
		// first hits the building's own GameObject, and First throws if none does.
		return Enumerable.Range(0, 81).Select(i => c + new Vector3(i % 9 - 4, i / 9 - 4)).OrderBy(p => Vector3.Distance(p, c)).First(p =>
			Physics.Raycast(Camera.main.ScreenPointToRay(p), out hit, 100f, 1 | 1 << 9 | 1 << 11) && hit.collider.gameObject == b.gameObject);
	}

	[Fact]
	public void AHouseFromTheBuildMenuGoesUnderTheMouseAndPeabsBuildIt()
	{
		PlanetManager pm = World();
		Ship ship = pm.GetBuildings().OfType<Ship>().Single();
		ship.m_Inventory.Add(Resource.WOOD, 10);	// the timber a House takes, as if harvested
		ConstructionSite site = Place<ConstructionSite>(pm, "House", "House");

		House house = pm.GetBuildings().OfType<House>().Single();
		Assert.Equal(house.transform.localPosition, site.transform.localPosition);
		Assert.True(pm.m_SurfaceGround.m_Faces[house.m_OccupiedFaceIndices[0]].m_Occupied);
		Assert.False(house.gameObject.activeSelf);

		Player.Run("key Alpha3");
		HashSet<Job.Type> done = new HashSet<Job.Type>();
		RunUntil(() =>
		{
			// Only jobs a worker currently holds are recorded, not ones merely waiting on the
			// site.
			done.UnionWith(pm.GetJobs().Where(j => j.m_Target == site.gameObject && j.m_Worker && j.m_Worker.m_Job == j).Select(j => j.m_Type));
			return house.IsErect();
		}, 3000);
		Assert.True(house.IsErect() && house.gameObject.activeSelf);
		Assert.False(site);
		// Exactly BUILD and DELIVER work was done on the site, nothing else.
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

		// The Fish entry under Farming places a Boat once the Boat research is done.
		Research("Boat");
		Pick("Farming", "Fish");
		Player.Run("frames 1");
		Assert.IsType<Boat>(Building.GetPlacementBuilding());
	}

	[Fact]
	public void AHouseCannotBePlacedOnTheSea()
	{
		PlanetManager pm = World();
		Pick("House", "House");
		Vector3 sea = Spots(pm, false).First();
		Player.Run(string.Format("mouse {0:0} {1:0}", sea.x, sea.y));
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
		Building storage = Place<Storage>(pm, "Office", "Storage", () => Spots(pm, true, -ship.transform.localPosition), true);
		Building house = Place<House>(pm, "House", "House", () => Spots(pm, true, storage.transform.localPosition), true);
		// Read before the click so the freed face can be checked once the house is gone.
		int face = house.m_OccupiedFaceIndices[0];
		Pick("Pin", "Demolish");
		Assert.True(GameController.IsInDemolitionMode());
		Click(OnScreen(house));

		Assert.False(house);
		Assert.DoesNotContain(pm.GetBuildings(), b => b is House);
		Assert.False(pm.m_SurfaceGround.m_Faces[face].m_Occupied);
		Assert.False(GameController.IsInDemolitionMode());
		ResourceCube timber = pm.GetComponentsInChildren<ResourceCube>().Single(c => c.m_ResourceCount.m_Resource == Resource.WOOD);
		// Single needs exactly one wood cube on the planet, and it holds 5 timber.
		Assert.Equal(5, timber.m_ResourceCount.m_Count);

		Player.Run("key Alpha3");
		// Waits until the cube has been picked up and the storage holds at least 5 wood.
		RunUntil(() => !timber && storage.m_Inventory.GetCountForType(Resource.WOOD) >= 5, 3000);	// picked up, then carried
		Assert.True(storage.m_Inventory.GetCountForType(Resource.WOOD) >= 5);
		Assert.Equal(0, ship.m_Inventory.GetCountForType(Resource.WOOD));
	}

	[Fact]
	public void AQuarryWorkedByThePeabItsPlanetAssignsCutsStoneUpToTheLimitSetInItsPanel()
	{
		PlanetManager pm = World();
		Building quarry = Place<Building>(pm, "Farming", "Mine_Stone", null, true);
		Player.Run("frames 1");
		// Placing the quarry made exactly one CRAFT job, aimed at the quarry.
		Job craft = pm.GetJobs().Single(j => j.m_Type == Job.Type.CRAFT);
		Assert.Equal(quarry.gameObject, craft.m_Target);

		Player.Run("frames 15");	// a click on a building just placed is ignored
		Click(OnScreen(quarry));
		Click(Control("ArrowRight", -1));
		Assert.Equal(2, quarry.m_DesiredWorkerCnt);
		Click(Control("999", -1));
		Player.Run("type 0");
		// Typing 0 into the field that showed 999 sets the planet's stone limit to 0.
		Assert.Equal(0, pm.GetProductionLimitFor(Resource.STONE));

		Player.Run("key Alpha3");
		RunUntil(() => !craft, 6000);
		Assert.Contains(craft.m_Worker, quarry.m_Workers);
		// With the limit at 0 the year's tally still shows 2 stone cut, and 30 frames later no
		// CRAFT job remains.
		Assert.Equal(2, quarry.m_YieldTally.m_TallyThisYear.Sum(r => r.m_Resource == Resource.STONE ? r.m_Count : 0));
		Player.Run("frames 30");
		Assert.DoesNotContain(pm.GetJobs(), j => j.m_Type == Job.Type.CRAFT);

		Click(Control("Active:", -1));
		Assert.False(quarry.m_Active);
		Assert.Empty(quarry.m_Workers);
	}

	[Fact]
	public void AHouseTakesInFivePeabsAndKeepsItselfInEnergy()
	{
		PlanetManager pm = World();
		House house = Place<House>(pm, "House", "House", null, true);
		Player.Run("key Alpha3");
		RunUntil(house.IsEnergized, 3000);
		Assert.True(house.IsEnergized());
		List<Peab> tenants = pm.GetPeabs().FindAll(p => p.m_House == house);
		Assert.Equal(HabitationManager.c_OccupancyCapacity, tenants.Count);
		Assert.Equal(7, pm.GetPeabs().Count);

		Click(OnScreen(house));
		string ui = Player.Run("ui");
		// Clicking the House brings each tenant's given name into the UI text.
		Assert.All(tenants, p => Assert.Contains(p.m_GivenName, ui));
	}
}
