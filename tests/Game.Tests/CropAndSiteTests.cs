using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

public class CropAndSiteTests
{
	// A new game on a fixed seed, starting that many seasons after spring, run at x5 until the Peabs stand on the home world.
	static PlanetManager NewGame(int seasons = 0)
	{
		PlanetManager pm = StartTests.NewGame("4242", Enumerable.Repeat("ArrowRight 0", seasons).ToArray());
		Player.Run("key Alpha3");
		FaceShip(pm);
		return pm;
	}

	// A building from the HUD on the free land (or sea) nearest that point (the ship), with room around it.
	static T Place<T>(PlanetManager pm, string menu, string button, bool land = true, Vector3? near = null, bool instantly = false) where T : Building
	{
		// 0.35 is the room kept free around the building. With no point given, the spot is sought
		// near the ship.
		return StartTests.Place<T>(pm, menu, button, () => Spots(pm, land, near ?? Landing(pm), 0.35f), instantly);
	}

	// Turns the planet with the rotate keys until the landing site faces the camera, as a player looks for it.
	static void FaceShip(PlanetManager pm)
	{
		// This is the cosine between the landing site's direction and the camera's, both from the
		// planet's centre. It reads 1 when the site faces the camera straight on.
		Func<float> facing = () => Vector3.Dot((pm.transform.TransformPoint(Landing(pm)) - pm.transform.position).normalized, (Camera.main.transform.position - pm.transform.position).normalized);
		foreach (string key in new[] { "W", "S", "A", "D" })
			for (float before = facing(); Player.Run("key " + key) == "" && facing() > before; before = facing()) { }
	}

	static Vector3 Landing(PlanetManager pm)
	{
		return pm.GetBuildings().OfType<Ship>().First().transform.localPosition;
	}

	// Commands/Wood on the thickest wood of the trees nearest that point: the Peabs fell the trees around it and store the wood.
	// None nearer the ship than that point, so that the wood is stored there when a storage stands there.
	static void GatherWood(PlanetManager pm, Vector3 near)
	{
		// Of the 8 trees nearest the point, only those no nearer the ship than the point are kept.
		// When the point is the landing site, every tree passes. The one with the most wood
		// objects within 0.2 comes first.
		StartTests.Place<CommandHarvest>(pm, "Pin", "Forest", () => Pixels(pm, Trees(pm, near).Take(8).Select(t => t.transform.localPosition).Where(t => Vector3.Distance(t, near) <= Vector3.Distance(t, Landing(pm)))
			.OrderByDescending(t => pm.GetWorldObjects().Count(w => w.m_Data.MainResource() == Resource.WOOD && Vector3.Distance(w.transform.localPosition, t) < 0.2f)), 9));
	}

	static List<FarmObject> Crops(PlanetManager pm)
	{
		return pm.GetWorldObjects().OfType<FarmObject>().ToList();
	}

	// The panel a click on the building opens, a frame later: the game paused meanwhile, so that no Peab (nor the icon over
	// one) walks in front of it.
	static string Info(Building b)
	{
		// Space toggles pause. The presses come in pairs, so the game ends paused or running as it
		// began.
		Player.Run("key Space");
		for (int i = 0; i < 20 && !PointAt(b); i++)
		{
			Player.Run("key Space");
			// Each retry lets 5 frames run, so a Peab in the way can walk off before the next
			// attempt.
			Player.Run("frames 5");
			Player.Run("key Space");
		}
		Player.Run("press 0");
		Player.Run("release 0");
		Player.Run("frames 1");
		string shown = Player.Run("ui");
		Player.Run("key Space");
		return shown;
	}

	// Points the mouse at the building's centre or, where a Peab or an icon stands in front of that (the progress icon of
	// the ship on a launchpad stands over both), 10 pixels beside it: true once the building shows there.
	static bool PointAt(Building b)
	{
		Vector3 s = Camera.main.WorldToScreenPoint(b.transform.position);
		foreach (Vector3 d in new[] { Vector3.zero, Vector3.up, -Vector3.up, -Vector3.right, Vector3.right })
		{
			Player.Run(string.Format("mouse {0:0} {1:0}", s.x + 10 * d.x, s.y + 10 * d.y));
			GameObject o = UICamera.hoveredObject;
			Building shown = o ? o.GetComponentInParent<Building>() : null;
			// At the centre, any hover that is not a Creature or world icon counts, and so does no
			// hover at all. Beside it, the hovered building only has to stand where b stands.
			if (d == Vector3.zero ? !o || !o.GetComponentInParent<Creature>() && !o.GetComponent<UIWorldIcon>() : shown && shown.transform.position == b.transform.position)
				return true;
		}
		return false;
	}

	[Fact]
	public void FarmBuiltFromTheHudIsSownOnItsWorkedFacesInSpringAndItsCropsGrow()
	{
		PlanetManager pm = NewGame();
		Farm farm = Place<Farm>(pm, "Farming", "Grain");
		GatherWood(pm, Landing(pm));
		// A growth above 0.01 marks a crop as sown.
		RunUntil(() => Crops(pm).Count(c => c.GetRelativeGrowth() > 0.01f) >= 3, 1500);

		Assert.True(farm.IsErect());
		List<FarmObject> sown = Crops(pm).FindAll(c => c.GetRelativeGrowth() > 0.01f);
		Assert.True(sown.Count >= 3);
		Assert.All(sown, c => Assert.Equal("Wheat", c.m_VisualData.m_Name));
		Vector3 loc;
		Assert.All(Crops(pm), c => Assert.Contains(pm.GetFaceIndexOnSurface(c.transform.localPosition, out loc), farm.m_WorkedFaceIndices));
		// The bar must read 0.x with a nonzero digit after any zeros: a maturity above zero and
		// below 1.
		Assert.Matches(@"Current crop maturity:\s*\[bar 0\.0*[1-9]", Info(farm));
	}

	[Fact]
	public void NothingIsSownOutsideThePlantingSeason()
	{
		PlanetManager pm = NewGame(2);
		Farm farm = Place<Farm>(pm, "Farming", "Grain", instantly: true);
		Player.Run("frames 300");

		Assert.Equal("Fall", GameController.GetSeasonName(GameController.GetSeasonValue()));
		Assert.True(farm.IsErect() && Crops(pm).Count > 0);
		// A crop with no visual data has not been sown.
		Assert.DoesNotContain(Crops(pm), c => c.m_VisualData != null);
		Assert.DoesNotContain(pm.GetJobs(), j => j.m_Type == Job.Type.PLANT);
	}

	[Fact]
	public void ForestSowsPinesOnlyOnEveryOtherSlot()
	{
		PlanetManager pm = NewGame();
		Farm forest = Place<Farm>(pm, "Farming", "Forest", instantly: true);
		RunUntil(() => Crops(pm).Count(c => c.m_VisualData != null) >= 3, 1000);

		List<FarmObject> sown = Crops(pm).FindAll(c => c.m_VisualData != null);
		Assert.True(sown.Count >= 3);
		Assert.All(sown, c => Assert.Equal("Pine", c.m_VisualData.m_Name));
		Assert.All(sown, c => Assert.Equal(2, c.m_DitherLevel));
		Assert.Contains(Crops(pm), c => c.m_DitherLevel < 2);
		Assert.All(pm.GetJobs().FindAll(j => j.m_Type == Job.Type.PLANT), j => Assert.Equal(2, j.m_Target.GetComponent<FarmObject>().m_DitherLevel));
	}

	[Fact]
	public void BoatOnTheWaterFishesFood()
	{
		PlanetManager pm = NewGame();
		Research("Boat");
		Building boat = Place<Boat>(pm, "Farming", "Fish", false, instantly: true);
		RunUntil(() => boat.m_YieldTally.CountThisYear(Resource.FOOD) > 0, 1500);

		Assert.True(boat.m_YieldTally.CountThisYear(Resource.FOOD) > 0);
		Assert.Equal(Profession.FISHING, boat.m_Workers[0].m_Profession);
	}

	[Fact]
	public void StorageAcceptsResourcesOnceBuilt()
	{
		PlanetManager pm = NewGame();
		GatherWood(pm, Landing(pm));
		// The storage goes more than 0.5 from the ship, so the wood stored later reaches it rather
		// than the ship.
		Vector3 away = Trees(pm, Landing(pm)).First(t => Vector3.Distance(t.transform.localPosition, Landing(pm)) > 0.5f).transform.localPosition;
		Storage storage = Place<Storage>(pm, "Office", "Storage", near: away);
		RunUntil(() => storage.IsErect(), 1500);
		Assert.Empty(storage.m_Inventory.m_Resources);
		GatherWood(pm, storage.transform.localPosition);
		RunUntil(() => storage.m_Inventory.GetCountForType(Resource.WOOD) > 0, 1800);

		Assert.True(storage.m_Inventory.GetCountForType(Resource.WOOD) > 0);
		// A fill shown as 0.0 means under a tenth.
		Assert.Contains("[bar 0.0", Info(storage));
	}

	[Fact]
	public void DumpTakesTheTrashOutOfStorageAndDisposesOfIt()
	{
		PlanetManager pm = NewGame();
		Dump dump = Place<Dump>(pm, "Factory", "Worker", instantly: true);
		Building ship = pm.GetBuildings().OfType<Ship>().First();
		ship.m_Inventory.Add(Resource.TRASH, 10);	// as a foundry's trash is stored
		Assert.Matches(@"TRASH\s+10\s", Info(ship));	// the crashed ship's storage panel
		Click(Control("WhiteSquare", -1));
		int most = 0;
		// most holds the peak seen. The loop ends once the count falls below it, that is, once the
		// dump disposes of some trash.
		RunUntil(() => (most = Math.Max(most, dump.m_Inventory.GetCountForType(Resource.TRASH))) > dump.m_Inventory.GetCountForType(Resource.TRASH), 1500);

		Assert.Equal(0, ship.m_Inventory.GetCountForType(Resource.TRASH));
		Assert.True(dump.m_Inventory.GetCountForType(Resource.TRASH) < most);
		Assert.Equal(Profession.DUMP, dump.m_Workers[0].m_Profession);
		Assert.Contains("Workers assigned to this type of building.", Info(dump));
	}

	[Fact]
	public void CemeteryClearsTreesAndRocksAroundItAndDrawsItsGround()
	{
		PlanetManager pm = NewGame();
		Vector3 wood = Trees(pm, Landing(pm)).First(t => Vector3.Distance(t.transform.localPosition, Landing(pm)) > 0.2f).transform.localPosition;
		Cemetery cemetery = Place<Cemetery>(pm, "House", "tombstone", near: wood, instantly: true);
		List<WorldObject> around = pm.GetWorldObjects().FindAll(w => Vector3.Distance(w.transform.localPosition, cemetery.transform.localPosition) < cemetery.m_Data.m_WorkingRadius);

		Assert.NotEmpty(around);
		Assert.All(around, w => Assert.Contains(pm.GetJobs(), j => j.m_Type == Job.Type.HARVEST && j.m_Target == w.gameObject));
		Assert.NotEmpty(cemetery.m_WorkedFaceIndices);
		Assert.Contains(pm.GetComponentsInChildren<Transform>(), t => t.name == "Dirt");
		Assert.DoesNotContain("[button] WhiteSquare", Info(cemetery));
	}

	[Fact]
	public void WindmillsWorkerMakesEnergy()
	{
		PlanetManager pm = NewGame();
		Research("Windmill");
		Windmill windmill = Place<Windmill>(pm, "Office", "Windmill", instantly: true);
		RunUntil(() => windmill.m_YieldTally.CountThisYear(Resource.ENERGY) > 0, 1500);

		Assert.Equal(Profession.GENERATOR, windmill.m_Workers[0].m_Profession);
		Assert.Matches(@"Yield This Year:[\s\S]*ENERGY\s+3\s", Info(windmill));	// its recipe's 2 and the 1 that Turbines adds
	}

	[Fact]
	public void ObservatoryShowsTheTimeUntilTheNextInvasion()
	{
		PlanetManager pm = NewGame();
		Observatory observatory = Place<Observatory>(pm, "Office", "Office", instantly: true);
		Assert.Contains("Time until next invasion:", Info(observatory));
		Player.Run("frames 300");

		Assert.True(pm.GetInvasionTimer() < 0.99f);
		// {0:0.00} matches the two decimals the panel shows.
		Assert.Contains(string.Format("{0:0.00} Years", pm.GetInvasionTimer()), Player.Run("ui"));
	}

	[Fact]
	public void LaunchpadShowsTheShipBuiltOnIt()
	{
		PlanetManager pm = NewGame();
		Launchpad launchpad = Place<Launchpad>(pm, "Factory", "Rocket", instantly: true);
		Assert.DoesNotContain("[button] WhiteSquare", Info(launchpad));
		// Any planet but this one serves as the route's destination.
		Ship ship = GameController.SpawnShipOnRoute(pm, GameController.GetPlanets().First(p => p != pm), Ship.Type.COLONIZATION);
		Player.Run("frames 2");

		Assert.Equal(ship, launchpad.m_ActiveShip);
		Assert.Contains("[button] Cancel", Info(launchpad));
	}

	[Fact]
	public void SchoolTeachesTheChildren()
	{
		PlanetManager pm = NewGame();
		Assert.All(pm.GetPeabs(), p => Assert.Equal(0f, p.m_Education));
		Place<School>(pm, "House", "School", instantly: true);
		Player.Run("frames 300");

		// Education rises for children only.
		Assert.All(pm.GetPeabs(), p => Assert.Equal(!p.IsAdult(), p.m_Education > 0f));
		Assert.Contains(pm.GetPeabs(), p => !p.IsAdult());
	}
}
