using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

public class MilitaryTests
{
	// A troll world is generated with its ten trolls; the player views it from the space map and sets a Fort among
	// them, which shoots once it has energy. Nobody lives there to build or fuel it: the build job's and the
	// delivery's own completion handlers stand in for the Peabs' work.
	[Fact]
	public void ATrollWorldHoldsTrollsThatAFortShootsOnceItHasEnergy()
	{
		// Twenty thousand frames leave room for the other worlds to be generated. The first world
		// besides home that has creatures is taken as the troll world.
		PlanetManager home = NewGame();
		PlanetManager world = null;
		RunUntil(() => (world = GameController.GetPlanets().Find(p => p != home && p.GetAllCreatures().Count > 0)) != null, 20000);
		// Only creatures that are both Trolls and of the TROLL faction count toward the ten.
		Assert.Equal(10, world.GetAllCreatures().Count(c => c is Troll && c.m_Faction == Creature.Faction.TROLL));

		Player.Run("key M");
		RunUntil(() => MenuController.InViewMode(MenuController.View.SPACE), 300);
		UIPlanet icon = Engine.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<UIPlanet>()).First(u => u.m_Planet == world);
		// A double click on the planet's icon enters it. A single click only selects it.
		Click(UICamera.mainCamera.WorldToScreenPoint(icon.transform.position), 2);
		RunUntil(() => MenuController.InViewMode(MenuController.View.WORLD), 300);
		Assert.Same(world, GameController.GetActivePlanet());

		// This is re-evaluated on every call, so after each turn it yields only the trolls the
		// camera now sees on the ground layer.
		System.Func<IEnumerable<Vector3>> trolls = () => world.GetAllCreatures().Select(c => world.transform.InverseTransformPoint(c.transform.position)).Where(t => Seen(world, t, 9) != null);
		// The planet is turned at most 120 times. If no troll comes into view, First throws on the
		// next line.
		for (int i = 0; i < 120 && !trolls().Any(); i++)
			Player.Run("key D");
		Vector3 troll = trolls().First();
		// The Office menu's Tower button puts down a construction site, which is placed as near
		// the troll as a free face allows. CompleteConstruction finishes the site without any
		// builder.
		Place<ConstructionSite>(world, "Office", "Tower", () => Spots(world, true, troll)).CompleteConstruction(null);
		Player.Run("frames 30");
		Fort fort = world.GetBuildings().OfType<Fort>().Single();
		Assert.True(fort.IsErect());
		// Without energy the Fort does not fire, so every creature is still at full health.
		Assert.All(world.GetAllCreatures(), c => Assert.Equal(1f, c.m_Health));

		fort.CompleteDelivery(ResourceCube.Create(world, fort.transform.localPosition, Quaternion.identity, new ResourceCount(Resource.ENERGY, 5)));
		RunUntil(() => world.GetAllCreatures().Exists(c => c.m_Health < 1f), 900);
		// A hit troll has lost exactly one shot's damage. With a Shot Damage of 0.25, its health
		// is 0.75.
		Assert.Contains(1f - (float)Tweak.GetGroup("Building - Fort")["Shot Damage"], world.GetAllCreatures().Select(c => c.m_Health));
	}

	// A year after the landing, as the planet's own update counts it, trolls come by ship: it flies in from space,
	// lands and lets out as many trolls as the difficulty asks, who go for the colony.
	[Fact]
	public void AYearOnAColonyBringsATrollInvasion()
	{
		PlanetManager pm = NewGame();
		// One year's worth of real seconds is passed in a single offline step, so the invasion is
		// due at once.
		pm.OfflineUpdate(GameController.RealSecondsPerGameYear);
		Ship invader = GameController.GetShips().Single(s => s.m_Type == Ship.Type.INVASION);
		// A null planet means the ship is still in space and has not landed.
		Assert.Null(invader.m_Planet);
		RunUntil(() => pm.GetAllCreatures().OfType<Troll>().Any(t => t.m_Target), 3000);

		Assert.Equal(pm, invader.m_Planet);
		// The troll count is rounded up. A DifficultyScale of 1.5 gives ceil(7.5) = 8 trolls.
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
		PlanetManager pm = NewGame();
		Vector3 ship = pm.GetBuildings().OfType<Ship>().Single().transform.localPosition;
		CommandHarvest harvest = Place<CommandHarvest>(pm, "Pin", "Forest", () => Pixels(pm, Trees(pm, ship).Select(t => t.transform.localPosition), 9));
		// The harvest creates its jobs within one frame.
		Player.Run("frames 1");
		WorldObject[] trees = pm.GetWorldObjects().Where(w => w.m_Data.MainResource() == Resource.WOOD
			&& Vector3.Distance(w.transform.localPosition, harvest.transform.localPosition) < harvest.m_Data.m_WorkingRadius).ToArray();
		Job[] jobs = pm.GetJobs().Where(j => j.m_Type == Job.Type.HARVEST).ToArray();
		// Both sides are sorted by instance ID, so this compares the two sets regardless of list
		// order. Only jobs whose target is wood are counted.
		Assert.Equal(trees.OrderBy(w => w.GetInstanceID()), jobs.Select(j => j.m_Target.GetComponent<WorldObject>()).Where(w => w.m_Data.MainResource() == Resource.WOOD).OrderBy(w => w.GetInstanceID()));

		CommandPrioritize prioritize = Place<CommandPrioritize>(pm, "Pin", "Fast2x", () => trees.Reverse().Select(t => Camera.main.WorldToScreenPoint(t.transform.position)));
		// A job is prioritized exactly when its target lies inside the pin's working radius, and
		// not otherwise.
		Assert.All(jobs, j => Assert.Equal(Vector3.Distance(j.m_Target.transform.localPosition, prioritize.transform.localPosition) < prioritize.m_Data.m_WorkingRadius, j.m_Prioritized));

		// A room of 0.4 keeps the rally pin clear of the harvest and prioritize pins.
		Place<CommandRally>(pm, "Pin", "Pin", () => Spots(pm, true, ship, 0.4f));
		RunUntil(() => pm.GetPeabs().All(p => p.m_State.Index == (int)Peab.State.RALLYING), 600);
		Assert.Equal(pm.GetBuildings().OfType<CommandRally>().Single().transform.localPosition, pm.GetRallyPoint());
		Assert.All(pm.GetPeabs(), p => Assert.Equal((int)Peab.State.RALLYING, p.m_State.Index));

		Click(Camera.main.WorldToScreenPoint(harvest.transform.position));
		// Using -1 picks the last Cancel shown, which is the panel's, over any HUD control with
		// the same label.
		Click(Control("Cancel", -1));
		// A destroyed Unity object compares as false.
		Assert.False(harvest);
		Assert.DoesNotContain(pm.GetJobs(), j => j.m_Type == Job.Type.HARVEST && trees.Contains(j.m_Target.GetComponent<WorldObject>()));

		Player.Run("click Pin");
		Player.Run("click Grain");
		// The Grain button chooses a food harvest for the building waiting to be placed. Nothing
		// is placed yet.
		Assert.Equal(Resource.FOOD, ((CommandHarvest)Building.GetPlacementBuilding()).m_HarvestType);
	}

	// Research chosen in the Menus' Research panel progresses as the Lab, offered with the service buildings, completes
	// its recipe; the building work is left to the construction job's own completion handler.
	[Fact]
	public void ALabsWorkAdvancesTheResearchChosenInTheMenu()
	{
		PlanetManager pm = NewGame();
		Player.Run("click MenuList");
		Player.Run("click School");
		Assert.Contains("No Active Research", Player.Run("ui"));
		// Fish is the first tab, the same position that StartTests.Research gives the MILITARY
		// type.
		Player.Run("click Fish");
		ResearchData research = GameController.GetCurrentResearch();
		Assert.Equal(ResearchData.Type.MILITARY, research.m_Type);
		Assert.Contains(Localize.Text(research.m_Name + "_Title"), Player.Run("ui"));

		// The Office menu's School button places the Lab.
		Place<ConstructionSite>(pm, "Office", "School").CompleteConstruction(null);
		Player.Run("key Alpha3");
		RunUntil(() => GameController.GetResearchProgress(research) > 0f, 1500);
		Assert.True(pm.GetBuildings().OfType<Lab>().Single().IsErect());
		// After one completed recipe, progress equals the occupancy capacity divided by the
		// research requirement.
		Assert.Equal(HabitationManager.c_OccupancyCapacity / research.m_ResearchRequired, GameController.GetResearchProgress(research));
		// The bar shows progress to two decimals, for example 0.04 as "[bar 0.04]".
		Assert.Contains(string.Format("[bar {0:0.00}]", GameController.GetResearchProgress(research)), Player.Run("ui"));
	}
}
