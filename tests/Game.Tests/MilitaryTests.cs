using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MilitaryTests
{
	static void Click(Vector3 screen, int times = 1)
	{
		Player.Run(string.Format("mouse {0} {1}", (int)screen.x, (int)screen.y));
		for (int i = 0; i < times; i++)
		{
			Player.Run("press 0");
			Player.Run("release 0");
		}
	}

	static void ClickAt(Vector3 world)
	{
		Click(Camera.main.WorldToScreenPoint(world));
	}

	// A click on the last button showing that icon: a sub-menu's, where the bar below shows the same icon.
	static void ClickLast(string icon)
	{
		string line = Player.Run("ui").Split('\n').Last(l => l.Trim().StartsWith("[button] " + icon + " @"));
		string[] xy = line.Substring(line.LastIndexOf('@') + 1).Split(',');
		Click(new Vector3(float.Parse(xy[0]), float.Parse(xy[1])));
	}

	// The points that face the camera.
	static IEnumerable<Vector3> Facing(PlanetManager pm, IEnumerable<Vector3> points)
	{
		Vector3 eye = Camera.main.transform.position;
		return points.Where(p => Vector3.Dot((p - pm.transform.position).normalized, (eye - p).normalized) > 0.5f);
	}

	// Land farther than that from the planet's ship (or from what is given), nearest first.
	static IEnumerable<Vector3> Land(PlanetManager pm, float distance, Vector3? from = null)
	{
		Vector3 ship = pm.transform.InverseTransformPoint(from ?? pm.GetBuildings().OfType<Ship>().Single().transform.position);
		return pm.m_SurfaceGround.GetFaces(Surface.c_GetFacesForLandBuilding).Select(f => f.m_Centroid).Where(c => Vector3.Distance(c, ship) > distance)
			.OrderBy(c => Vector3.Distance(c, ship)).Select(c => pm.transform.TransformPoint(c));
	}

	// A building from a build menu, placed as the player does, trying spot after spot until it can stand.
	static T Place<T>(PlanetManager pm, string menu, string icon, System.Func<IEnumerable<Vector3>> spots) where T : Building
	{
		for (int turn = 0; turn < 30 && !pm.GetBuildings().OfType<T>().Any(); turn++)
		{
			if (turn > 0)
				Player.Run("key A");	// none of the spots in view took it: the planet turns to show others
			foreach (Vector3 at in spots())
			{
				Player.Run("click " + menu);
				Player.Run("click " + icon);
				ClickAt(at);
				if (pm.GetBuildings().OfType<T>().Any())
					break;
			}
		}
		return pm.GetBuildings().OfType<T>().Single();
	}

	static void Until(System.Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i += 5)
			Player.Run("frames 5");
	}

	// A troll world is generated with its ten trolls; the player views it from the space map and sets a Fort among
	// them, which shoots once it has energy. Nobody lives there to build or fuel it: the build job's and the
	// delivery's own completion handlers stand in for the Peabs' work.
	[Fact]
	public void ATrollWorldHoldsTrollsThatAFortShootsOnceItHasEnergy()
	{
		PlanetManager home = StartTests.NewGame();
		PlanetManager world = null;
		Until(() => (world = GameController.GetPlanets().Find(p => p != home && p.GetAllCreatures().Count > 0)) != null, 20000);
		Assert.Equal(10, world.GetAllCreatures().Count(c => c is Troll && c.m_Faction == Creature.Faction.TROLL));

		Player.Run("key M");
		Until(() => MenuController.InViewMode(MenuController.View.SPACE), 300);
		UIPlanet icon = Engine.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<UIPlanet>()).First(u => u.m_Planet == world);
		Click(UICamera.mainCamera.WorldToScreenPoint(icon.transform.position), 2);
		Until(() => MenuController.InViewMode(MenuController.View.WORLD), 300);
		Assert.Same(world, GameController.GetActivePlanet());

		System.Func<IEnumerable<Vector3>> trolls = () => Facing(world, world.GetAllCreatures().Select(c => c.transform.position));
		for (int i = 0; i < 120 && !trolls().Any(); i++)
			Player.Run("key D");
		Vector3 troll = trolls().First();
		Place<ConstructionSite>(world, "Office", "Tower", () => Facing(world, Land(world, 0f, troll))).CompleteConstruction(null);
		Player.Run("frames 30");
		Fort fort = world.GetBuildings().OfType<Fort>().Single();
		Assert.True(fort.IsErect());
		Assert.All(world.GetAllCreatures(), c => Assert.Equal(1f, c.m_Health));

		fort.CompleteDelivery(ResourceCube.Create(world, fort.transform.localPosition, Quaternion.identity, new ResourceCount(Resource.ENERGY, 5)));
		Until(() => world.GetAllCreatures().Exists(c => c.m_Health < 1f), 900);
		Assert.Contains(1f - (float)Tweak.GetGroup("Building - Fort")["Shot Damage"], world.GetAllCreatures().Select(c => c.m_Health));
	}

	// A year after the landing, as the planet's own update counts it, trolls come by ship: it flies in from space,
	// lands and lets out as many trolls as the difficulty asks, who go for the colony.
	[Fact]
	public void AYearOnAColonyBringsATrollInvasion()
	{
		PlanetManager pm = StartTests.NewGame();
		pm.OfflineUpdate(GameController.RealSecondsPerGameYear);
		Ship invader = GameController.GetShips().Single(s => s.m_Type == Ship.Type.INVASION);
		Assert.Null(invader.m_Planet);
		Until(() => pm.GetAllCreatures().OfType<Troll>().Any(t => t.m_Target), 3000);

		Assert.Equal(pm, invader.m_Planet);
		Assert.Equal(Mathf.CeilToInt(5 * GameController.DifficultyScale), pm.GetAllCreatures().OfType<Troll>().Count());
		Assert.Contains(pm.GetAllCreatures().OfType<Troll>(), t => t.m_Target && t.m_Faction == Creature.Faction.TROLL);
		Assert.True(pm.GetInvasionTimer() > 0.9f);
	}

	// The Commands menu as the player uses it: a wood harvest flags the trees in its ring, a prioritize marks the
	// jobs in its own ring, a rally calls every Peab, a click on the harvest's ground opens its panel whose Cancel
	// takes its jobs back, and the food harvest is offered beside them.
	[Fact]
	public void CommandsHarvestPrioritizeRallyAndCancel()
	{
		PlanetManager pm = StartTests.NewGame();
		System.Func<IEnumerable<Vector3>> wood = () => Facing(pm, pm.GetWorldObjects().Where(w => w.m_Data.MainResource() == Resource.WOOD).Select(w => w.transform.position));
		for (int i = 0; i < 30 && !wood().Any(); i++)
			Player.Run("key A");	// turns the planet until trees show
		CommandHarvest harvest = Place<CommandHarvest>(pm, "Pin", "Forest", wood);
		Player.Run("frames 1");
		WorldObject[] trees = pm.GetWorldObjects().Where(w => w.m_Data.MainResource() == Resource.WOOD
			&& Vector3.Distance(w.transform.localPosition, harvest.transform.localPosition) < harvest.m_Data.m_WorkingRadius).ToArray();
		Job[] jobs = pm.GetJobs().Where(j => j.m_Type == Job.Type.HARVEST).ToArray();
		Assert.Equal(trees.OrderBy(w => w.GetInstanceID()), jobs.Select(j => j.m_Target.GetComponent<WorldObject>()).Where(w => w.m_Data.MainResource() == Resource.WOOD).OrderBy(w => w.GetInstanceID()));

		CommandPrioritize prioritize = Place<CommandPrioritize>(pm, "Pin", "Fast2x", () => trees.Reverse().Select(t => t.transform.position));
		Assert.All(jobs, j => Assert.Equal(Vector3.Distance(j.m_Target.transform.localPosition, prioritize.transform.localPosition) < prioritize.m_Data.m_WorkingRadius, j.m_Prioritized));

		foreach (Vector3 at in Facing(pm, Land(pm, 0.4f)).TakeWhile(at => !pm.HasBuilding(typeof(CommandRally))))
		{
			Player.Run("click Pin");
			ClickLast("Pin");
			ClickAt(at);
		}
		Until(() => pm.GetPeabs().All(p => p.m_State.Index == (int)Peab.State.RALLYING), 600);
		Assert.Equal(pm.GetBuildings().OfType<CommandRally>().Single().transform.localPosition, pm.GetRallyPoint());
		Assert.All(pm.GetPeabs(), p => Assert.Equal((int)Peab.State.RALLYING, p.m_State.Index));

		ClickAt(harvest.transform.position);
		ClickLast("Cancel");
		Assert.False(harvest);
		Assert.DoesNotContain(pm.GetJobs(), j => j.m_Type == Job.Type.HARVEST && trees.Contains(j.m_Target.GetComponent<WorldObject>()));

		Player.Run("click Pin");
		Player.Run("click Grain");
		Assert.Equal(Resource.FOOD, ((CommandHarvest)Building.GetPlacementBuilding()).m_HarvestType);
	}

	// Research chosen in the Menus' Research panel progresses as the Lab, offered with the service buildings, completes
	// its recipe; the building work is left to the construction job's own completion handler.
	[Fact]
	public void ALabsWorkAdvancesTheResearchChosenInTheMenu()
	{
		PlanetManager pm = StartTests.NewGame();
		Player.Run("click MenuList");
		Player.Run("click School");
		Assert.Contains("No Active Research", Player.Run("ui"));
		Player.Run("click Fish");
		ResearchData research = GameController.GetCurrentResearch();
		Assert.Equal(ResearchData.Type.MILITARY, research.m_Type);
		Assert.Contains(Localize.Text(research.m_Name + "_Title"), Player.Run("ui"));

		Place<ConstructionSite>(pm, "Office", "School", () => Facing(pm, Land(pm, 0.1f))).CompleteConstruction(null);
		Player.Run("key Alpha3");
		Until(() => GameController.GetResearchProgress(research) > 0f, 1500);
		Assert.True(pm.GetBuildings().OfType<Lab>().Single().IsErect());
		Assert.Equal((float)HabitationManager.c_OccupancyCapacity / research.m_ResearchRequired, GameController.GetResearchProgress(research));
		Assert.Contains(string.Format("[bar {0:0.00}]", GameController.GetResearchProgress(research)), Player.Run("ui"));
	}
}
