using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static StartTests;

// Peab life, professions, camera and time controls, seasons, the P/I/J keys.
public class LifeTests
{
	// Runs until every Peab has left the ship and stands idle.
	static PlanetManager Settled(PlanetManager pm)
	{
		RunUntil(() => pm.GetPeabs().TrueForAll(p => p.m_State.Index == (int)Peab.State.IDLE), 1000);
		return pm;
	}

	// Peabs get hungry and older with game time, children twice as fast; a Peab runs a state's entry code once each time
	// it enters the state; the I key shows the planet's stores.
	[Fact]
	public void PeabsGrowHungryAndOldWithGameTimeAndEnterEachStateOnce()
	{
		PlanetManager pm = Settled(NewGame());
		Peab peab = pm.GetPeabs()[0];
		Vector3 idle = peab.m_Destination;
		Player.Run("frames 1");
		Assert.Equal(idle, peab.m_Destination);
		Vector3 rally = peab.transform.localPosition;
		pm.SetRallyPoint(rally);
		Player.Run("frames 1");
		Assert.Equal((int)Peab.State.RALLYING, peab.m_State.Index);
		// The rally destination is placed 0.2 from the rally point, checked to 3 decimals.
		Assert.Equal(0.2f, Vector3.Distance(rally, peab.m_Destination), 3);
		Vector3 rallying = peab.m_Destination;
		pm.ClearRallyPoint();
		Player.Run("frames 2");
		Vector3 again = peab.m_Destination;
		Player.Run("frames 1");
		Assert.Equal((int)Peab.State.IDLE, peab.m_State.Index);
		// Leaving RALLYING picks a new idle destination once. It must not change on the next
		// frame.
		Assert.NotEqual(rallying, again);
		Assert.Equal(again, peab.m_Destination);

		Player.Run("key Alpha3");
		List<Peab> peabs = pm.GetPeabs().ToList();
		float[] age = peabs.Select(p => p.m_Age).ToArray(), hunger = peabs.Select(p => p.m_Hunger).ToArray();
		Player.Run("frames 150");
		// Taking a frame as 1/30 second at x5, 150 frames are 25 game seconds, and year is that
		// share of a game year.
		float year = 150 / 30f * 5 / GameController.RealSecondsPerGameYear;
		Assert.Contains(peabs, p => !p.IsAdult());
		for (int i = 0; i < peabs.Count; ++i)
		{
			Assert.Equal(year * (peabs[i].IsAdult() ? 10 : 20), peabs[i].m_Age - age[i], 2);
			Assert.Equal(year * 5, hunger[i] - peabs[i].m_Hunger, 3);
		}
		// Prefixing the key's reply lets any error it returns break the match.
		Assert.Matches(@"\] FOOD @\d+,\d+\s+450\s+ENERGY\s+200\s", Player.Run("key I") + Player.Run("ui"));
	}

	// In winter a Peab without a heated home freezes; the last death ends the game with one notification.
	[Fact]
	public void WinterFreezesPeabsWithoutAHeatedHomeAndTheLastDeathEndsTheGame()
	{
		// One step back from spring starts the game in winter.
		PlanetManager pm = Settled(NewGame("12345678", "ArrowLeft 0"));
		Player.Run("key Alpha3");
		Assert.All(pm.GetPeabs(), p => Assert.Equal(UIWorldIcon.Style.EXPOSED_HOMELESS, p.m_RequestedIcon));
		RunUntil(() => pm.GetPeabs().Count == 0, 1500);
		Player.Run("frames 30");
		Assert.Empty(pm.GetPeabs());
		MatchCollection notes = Regex.Matches(Player.Run("ui"), @"HollowCircle_64 @(\d+),(\d+)");
		Match last = notes[notes.Count - 1];
		Player.Run("mouse " + last.Groups[1] + " " + last.Groups[2]);
		Player.Run("frames 30");
		string ui = Player.Run("ui");
		Assert.Contains("] All your Peabs are gone. Game over. @" + last.Groups[1], ui);
		Assert.Equal(notes.Count, Regex.Matches(ui, " @" + last.Groups[1] + ",").Count);
		Assert.Matches(@"\n0\n", ui);
	}

	// A free home and stored food bring a child within a year (through the planet's update the game runs for planets out
	// of view); the P key shows the population.
	[Fact]
	public void AFreeHomeAndStoredFoodBringAChildWithinAYear()
	{
		PlanetManager pm = NewGame("12345678", "ArrowLeft 2");
		Place<House>(pm, "House", "House", null, true);
		// Before the child there is exactly one free home.
		Assert.Equal(pm.GetPeabs().Count + 1, pm.GetTotalHousing());
		// One game year passed through the offline update.
		pm.OfflineUpdate(GameController.RealSecondsPerGameYear);
		Assert.Equal(pm.GetTotalHousing(), pm.GetPeabs().Count);
		Assert.InRange(pm.GetPeabs().Last().m_Lifetime, 75, 105);
		// 4 settlers and the child fill the 5 homes: 3 adults and 2 children.
		Assert.Matches(@"Adults: 3 @\d+,\d+\s+\[bar [\d.]+\] @\d+,\d+\s+Children: 2\s+Housing: 5 / 5", Player.Run("key P") + Player.Run("ui"));
	}

	// The arrows of the professions panel (the J key) set how many Peabs work at the planet's farms.
	[Fact]
	public void ProfessionArrowsSetHowManyPeabsWorkTheFarms()
	{
		PlanetManager pm = NewGame();
		Place<Farm>(pm, "Farming", "Grain", null, true);
		Player.Run("frames 2");
		int adults = pm.GetWorkingPopulation();
		// A new Farm takes 1 of its 3 workers from the free adults.
		Assert.Matches(@"\] Farm @\d+,\d+\s+1 / 3\s", Player.Run("key J") + Player.Run("ui"));
		Assert.Contains("Free Workers: " + (adults - 1) + " / " + adults, Player.Run("ui"));
		// Each right arrow adds one farm worker, up to 3. A left arrow takes one away.
		Player.Run("click ArrowRight");
		Player.Run("click ArrowRight");
		Player.Run("frames 2");
		string ui = Player.Run("ui");
		Assert.Matches(@"\] Farm @\d+,\d+\s+3 / 3\s", ui);
		Assert.Contains("Free Workers: " + (adults - 3) + " / " + adults, ui);
		Assert.Equal(3, pm.GetNumAssignedToProfession(Profession.FARM));
		Player.Run("click ArrowLeft");
		Player.Run("frames 2");
		Assert.Contains("Free Workers: " + (adults - 2) + " / " + adults, Player.Run("ui"));
	}

	// Rotate keys, the wheel, a right-button drag and Center Camera move the view and complete the survey
	// mission; M flies to the map and back; the speed keys and buttons set game time and stopped time shows the note.
	[Fact]
	public void CameraAndTimeControlsMoveTheViewAndSetGameSpeed()
	{
		PlanetManager pm = NewGame();
		Func<Vector3> onScreen = () => Camera.main.WorldToScreenPoint(pm.transform.position);
		Func<float> distance = () => Vector3.Distance(Camera.main.transform.position, pm.transform.position);
		Quaternion turned = pm.transform.localRotation;
		for (int i = 0; i < 8; ++i)
			Player.Run("key A");
		Quaternion q = pm.transform.localRotation;
		// The angle between rotations is 2 acos(|dot|). The absolute value treats q and -q as one
		// rotation. 8 presses of 3 degrees give 24, within 1.
		Assert.Equal(8 * 3f, 2 * (float)Math.Acos(Mathf.Abs(q.x * turned.x + q.y * turned.y + q.z * turned.z + q.w * turned.w)) * Mathf.Rad2Deg, 1);
		float far = distance();
		for (int i = 0; i < 4; ++i)
			Player.Run("scroll 0.05");
		Assert.True(distance() > far);
		far = distance();
		Player.Run("key Plus");
		Assert.InRange(far - distance(), 0.01f, 0.5f);	// a step nearer
		Player.Run("key Minus");
		Assert.Equal(far, distance(), 3);
		Vector3 centre = onScreen();
		Player.Run("mouse 640 360");
		Player.Run("press 1");
		// A right-button drag of 80 pixels in 10-pixel steps.
		for (int i = 1; i <= 8; ++i)
			Player.Run("mouse " + (640 + 10 * i) + " 360");
		Player.Run("release 1");
		Assert.True(onScreen().x > centre.x + 20);
		Assert.Contains("[button] Survey", Controls());
		Player.Run("click MenuList");
		Player.Run("click globe_center");
		Player.Run("frames 60");
		// Precision 0 compares to the whole pixel.
		Assert.Equal(centre.x, onScreen().x, 0);
		Assert.Contains("[button] Forest", Controls());
		Player.Run("mouse 640 360");
		Player.Run("press 1");
		Player.Run("mouse 720 360");
		Player.Run("release 1");
		Assert.True(onScreen().x > centre.x + 20);
		Player.Run("key C");	// Center Camera's shortcut
		Player.Run("frames 60");
		Assert.Equal(centre.x, onScreen().x, 0);
		Player.Run("key M");
		Player.Run("frames 60");
		Assert.True(MenuController.InViewMode(MenuController.View.SPACE));
		Player.Run("key M");
		Player.Run("frames 60");
		Assert.True(MenuController.InViewMode(MenuController.View.WORLD));

		// Each pair is a command and the time scale expected after it. Space pauses, then restores
		// 2. The Pause note shows only at 0.
		foreach (string[] c in new[] { new[] { "key Alpha3", "5" }, new[] { "key Alpha2", "2" }, new[] { "key Space", "0" }, new[] { "key Space", "2" },
			new[] { "key Alpha1", "1" }, new[] { "click Clock", "1" }, new[] { "click Fast5x", "5" }, new[] { "click Pause", "0" } })
		{
			Player.Run(c[0]);
			Assert.Equal(float.Parse(c[1]), Time.timeScale);
			Assert.Equal(c[1] == "0", Player.Run("ui").Contains("\nPause\n"));
		}
	}

	// The start season sets the calendar and the seasonal look (fallen leaves in the fall); at a new year the
	// planet's yields of this year become last year's.
	[Fact]
	public void FallStartShowsItsCalendarAndLeavesAndANewYearRollsTheYields()
	{
		// Two steps from spring start the game in Fall.
		PlanetManager pm = NewGame("12345678", "ArrowRight 0", "ArrowRight 0");
		Assert.Matches(@"Fall, Year 1 @\d+,\d+\s+Comfortable", Player.Run("key C") + Player.Run("ui"));
		Assert.NotEmpty(Regex.Matches(Player.Run("scene"), @"\n\s+Leaves \["));
		Vector3 ship = pm.GetBuildings().OfType<Ship>().Single().transform.localPosition;
		Place<CommandHarvest>(pm, "Pin", "Forest", () => Pixels(pm, Trees(pm, ship).Select(t => t.transform.localPosition), 9));
		Player.Run("key Alpha3");
		RunUntil(() => pm.DescribeGlobalYield(Resource.WOOD).Contains("Harvested"), 1000);
		// The harvest line is kept so it can be found under Last Year after the roll.
		string harvested = Regex.Match(pm.DescribeGlobalYield(Resource.WOOD), @"\+\d+   Harvested").Value;
		Assert.NotEqual("", harvested);
		pm.HandleNewYear();
		// year[0] is this year's part and year[1] last year's.
		string[] year = Regex.Split(pm.DescribeGlobalYield(Resource.WOOD), "Last Year:");
		Assert.DoesNotContain("Harvested", year[0]);
		Assert.Contains(harvested, year[1]);
	}

	// The same seed typed in New Game makes the same home world again; another seed makes another.
	[Fact]
	public void TheSameSeedMakesTheSameHomeWorld()
	{
		Start();
		Player.Run("click New Game");
		Func<string, string> world = seed =>
		{
			// The seed field is clicked by the seed it shows, then the new seed is typed.
			Player.Run("click " + GameController.GetRandomSeed());
			Player.Run("type " + seed);
			RunUntil(GameController.IsHomeWorldReady, 50000);
			PlanetManager pm = GameController.GetPlanets()[0];
			// A world's fingerprint: its name, ocean height and every surface vertex.
			return pm.m_PlanetData.m_Name + pm.m_OceanHeight + string.Join(";", pm.m_SurfaceGround.m_Vertices);
		};
		string first = world("12345678");
		Assert.Equal(first, world("12345678"));
		Assert.NotEqual(first, world("87654321"));
	}
}
