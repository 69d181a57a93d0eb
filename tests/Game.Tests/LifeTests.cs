using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Peab life, professions, camera and time controls, seasons (issue 13 jobs 17, 18, 23, 24), the P/I/J keys (issue 12).
public class LifeTests
{
	// Clicks the n-th control showing text where it stands on the screen, as the player's mouse does.
	static void ClickAt(string text, int n)
	{
		Match m = Regex.Matches(Player.Run("ui"), @"\] " + Regex.Escape(text) + @" @(-?\d+),(-?\d+)")[n];
		Player.Run("mouse " + m.Groups[1] + " " + m.Groups[2]);
		Player.Run("press 0");
		Player.Run("release 0");
	}

	// Screen points where the player sees the planet's ground, from the middle out.
	static IEnumerable<Vector3> Land()
	{
		for (int r = 0; r < 300; r += 20)
			for (int a = 0; a < 360; a += 30)
			{
				Vector3 p = new Vector3(640 + r * Mathf.Cos(a * Mathf.Deg2Rad), 400 + r * Mathf.Sin(a * Mathf.Deg2Rad), 0);
				RaycastHit hit;
				if (Physics.Raycast(Camera.main.ScreenPointToRay(p), out hit, 100f, 1 << 9))
					yield return p;
			}
	}

	// Picks a HUD menu's n-th button and clicks the ground with it until the building or command stands.
	static void Place(string menu, string button, int n, Func<bool> placed)
	{
		foreach (Vector3 p in Land())
		{
			Player.Run("click " + menu);
			ClickAt(button, n);
			Player.Run("mouse " + (int)p.x + " " + (int)p.y);
			Player.Run("press 0");
			Player.Run("release 0");
			if (placed())
				return;
		}
		Assert.Fail("nowhere to place " + button);
	}

	// A building finished as soon as it is placed (the game's own debug switch), standing in for its construction.
	static void PlaceInstantly(PlanetManager pm, string menu, string button, int n)
	{
		int count = pm.GetBuildings().Count;
		DebugController.InstantBuildings = true;
		try
		{
			Place(menu, button, n, () => pm.GetBuildings().Count > count);
		}
		finally
		{
			DebugController.InstantBuildings = false;
		}
	}

	// New Game with the given selector arrows ("ArrowLeft 2" = the settlers' left arrow), Go, until Peabs stand on the home world.
	static PlanetManager NewGame(params string[] arrows)
	{
		StartTests.Start();
		Player.Run("click New Game");
		foreach (string a in arrows)
			ClickAt(a.Split(' ')[0], int.Parse(a.Split(' ')[1]));
		return StartTests.Go();
	}

	// Runs until every Peab has left the ship and stands idle.
	static PlanetManager Settled(PlanetManager pm)
	{
		for (int i = 0; i < 100 && pm.GetPeabs().Exists(p => p.m_State.Index != (int)Peab.State.IDLE); ++i)
			Player.Run("frames 10");
		return pm;
	}

	// Job 17 with issue 6's StateMachine trigger and issue 12's I key: Peabs get hungry and older with game time,
	// children twice as fast; a Peab runs a state's entry code once each time it enters the state.
	[Fact]
	public void PeabsGrowHungryAndOldWithGameTimeAndEnterEachStateOnce()
	{
		PlanetManager pm = Settled(StartTests.NewGame());
		Peab peab = pm.GetPeabs()[0];
		Vector3 idle = peab.m_Destination;
		Player.Run("frames 1");
		Assert.Equal(idle, peab.m_Destination);
		Vector3 rally = peab.transform.localPosition;
		pm.SetRallyPoint(rally);
		Player.Run("frames 1");
		Assert.Equal((int)Peab.State.RALLYING, peab.m_State.Index);
		Assert.Equal(0.2f, Vector3.Distance(rally, peab.m_Destination), 3);
		Vector3 rallying = peab.m_Destination;
		pm.ClearRallyPoint();
		Player.Run("frames 2");
		Vector3 again = peab.m_Destination;
		Player.Run("frames 1");
		Assert.Equal((int)Peab.State.IDLE, peab.m_State.Index);
		Assert.NotEqual(rallying, again);
		Assert.Equal(again, peab.m_Destination);

		Player.Run("key Alpha3");
		List<Peab> peabs = pm.GetPeabs().ToList();
		float[] age = peabs.Select(p => p.m_Age).ToArray(), hunger = peabs.Select(p => p.m_Hunger).ToArray();
		Player.Run("frames 150");
		float year = 150 / 30f * 5 / GameController.RealSecondsPerGameYear;
		Assert.Contains(peabs, p => !p.IsAdult());
		for (int i = 0; i < peabs.Count; ++i)
		{
			Assert.Equal(year * (peabs[i].IsAdult() ? 10 : 20), peabs[i].m_Age - age[i], 2);
			Assert.Equal(year * 5, hunger[i] - peabs[i].m_Hunger, 3);
		}
		Assert.Matches(@"\] FOOD @\d+,\d+\s+450\s+ENERGY\s+200\s", Player.Run("key I") + Player.Run("ui"));
	}

	// Job 17: in winter a Peab without a heated home freezes; the last death ends the game with one notification.
	[Fact]
	public void WinterFreezesPeabsWithoutAHeatedHomeAndTheLastDeathEndsTheGame()
	{
		PlanetManager pm = Settled(NewGame("ArrowLeft 0"));
		Assert.Matches(@"Winter, Year 1 @\d+,\d+\s+Cold", Player.Run("key C") + Player.Run("ui"));
		Player.Run("key Alpha3");
		Assert.All(pm.GetPeabs(), p => Assert.Equal(UIWorldIcon.Style.EXPOSED_HOMELESS, p.m_RequestedIcon));
		for (int i = 0; i < 1500 && pm.GetPeabs().Count > 0; i += 50)
			Player.Run("frames 50");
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

	// Job 17 with issue 3 and issue 12's P key: a free home and stored food bring a child within a year (through the
	// planet's update the game runs for planets out of view); the newborn gets Awake at birth, then Start and Update in the next frame.
	[Fact]
	public void AFreeHomeAndStoredFoodBringAChildWithinAYear()
	{
		PlanetManager pm = NewGame("ArrowLeft 2");
		PlaceInstantly(pm, "House", "House", 1);
		Assert.Equal(pm.GetPeabs().Count + 1, pm.GetTotalHousing());
		pm.OfflineUpdate(GameController.RealSecondsPerGameYear);
		Assert.Equal(pm.GetTotalHousing(), pm.GetPeabs().Count);
		Peab child = pm.GetPeabs().Last();
		Assert.NotEqual("Peab Peaberson", child.m_GivenName);
		Assert.InRange(child.m_Lifetime, 75, 105);
		Assert.Equal(0, child.m_TopSpeed);
		Assert.Equal(0, child.m_Age);
		Player.Run("frames 1");
		Assert.Equal(0.04f, child.m_TopSpeed);
		Assert.True(child.m_Age > 0);
		Assert.Matches(@"Adults: 3 @\d+,\d+\s+\[bar [\d.]+\] @\d+,\d+\s+Children: 2\s+Housing: 5 / 5", Player.Run("key P") + Player.Run("ui"));
	}

	// Job 18 with issue 12's J key: the professions panel's arrows set how many Peabs work at the planet's farms.
	[Fact]
	public void ProfessionArrowsSetHowManyPeabsWorkTheFarms()
	{
		PlanetManager pm = StartTests.NewGame();
		PlaceInstantly(pm, "Farming", "Grain", 0);
		Player.Run("frames 2");
		int adults = pm.GetWorkingPopulation();
		Assert.Matches(@"\] Farm @\d+,\d+\s+1 / 3\s", Player.Run("key J") + Player.Run("ui"));
		Assert.Contains("Free Workers: " + (adults - 1) + " / " + adults, Player.Run("ui"));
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

	// Job 23: rotate keys, the wheel, a right-button drag and Center Camera move the view and complete the survey
	// mission; M flies to the map and back; the speed keys and buttons set game time and stopped time shows the note.
	[Fact]
	public void CameraAndTimeControlsMoveTheViewAndSetGameSpeed()
	{
		PlanetManager pm = StartTests.NewGame();
		Func<Vector3> onScreen = () => Camera.main.WorldToScreenPoint(pm.transform.position);
		Func<float> distance = () => Vector3.Distance(Camera.main.transform.position, pm.transform.position);
		Quaternion turned = pm.transform.localRotation;
		for (int i = 0; i < 8; ++i)
			Player.Run("key A");
		Quaternion q = pm.transform.localRotation;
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
		for (int i = 1; i <= 8; ++i)
			Player.Run("mouse " + (640 + 10 * i) + " 360");
		Player.Run("release 1");
		Assert.True(onScreen().x > centre.x + 20);
		Assert.Contains("[button] Survey", StartTests.Controls());
		Player.Run("click MenuList");
		Player.Run("click globe_center");
		Player.Run("frames 60");
		Assert.Equal(centre.x, onScreen().x, 0);
		Assert.Contains("[button] Forest", StartTests.Controls());
		Player.Run("key M");
		Player.Run("frames 60");
		Assert.True(MenuController.InViewMode(MenuController.View.SPACE));
		Player.Run("key M");
		Player.Run("frames 60");
		Assert.True(MenuController.InViewMode(MenuController.View.WORLD));

		foreach (string[] c in new[] { new[] { "key Alpha3", "5" }, new[] { "key Alpha2", "2" }, new[] { "key Space", "0" }, new[] { "key Space", "2" },
			new[] { "key Alpha1", "1" }, new[] { "click Clock", "1" }, new[] { "click Fast5x", "5" }, new[] { "click Pause", "0" } })
		{
			Player.Run(c[0]);
			Assert.Equal(float.Parse(c[1]), Time.timeScale);
			Assert.Equal(c[1] == "0", Player.Run("ui").Contains("\nPause\n"));
		}
	}

	// Job 24: the start season sets the calendar and the seasonal look (fallen leaves in the fall); at a new year the
	// planet's yields of this year become last year's.
	[Fact]
	public void FallStartShowsItsCalendarAndLeavesAndANewYearRollsTheYields()
	{
		PlanetManager pm = NewGame("ArrowRight 0", "ArrowRight 0");
		Assert.Matches(@"Fall, Year 1 @\d+,\d+\s+Comfortable", Player.Run("key C") + Player.Run("ui"));
		Assert.NotEmpty(Regex.Matches(Player.Run("scene"), @"\n\s+Leaves \["));
		Place("Pin", "Forest", 0, () => pm.GetJobs().Count > 0);
		Player.Run("key Alpha3");
		for (int i = 0; i < 1000 && !pm.DescribeGlobalYield(Resource.WOOD).Contains("Harvested"); i += 20)
			Player.Run("frames 20");
		string harvested = Regex.Match(pm.DescribeGlobalYield(Resource.WOOD), @"\+\d+   Harvested").Value;
		Assert.NotEqual("", harvested);
		pm.HandleNewYear();
		string[] year = Regex.Split(pm.DescribeGlobalYield(Resource.WOOD), "Last Year:");
		Assert.DoesNotContain("Harvested", year[0]);
		Assert.Contains(harvested, year[1]);
	}

	// Issue 6: the same seed typed in New Game makes the same home world again; another seed makes another.
	[Fact]
	public void TheSameSeedMakesTheSameHomeWorld()
	{
		StartTests.Start();
		Player.Run("click New Game");
		Func<string, string> world = seed =>
		{
			Player.Run("click " + GameController.GetRandomSeed());
			Player.Run("type " + seed);
			for (int i = 0; i < 50000 && !GameController.IsHomeWorldReady(); i += 10)
				Player.Run("frames 10");
			PlanetManager pm = GameController.GetPlanets()[0];
			return pm.m_PlanetData.m_Name + pm.m_OceanHeight + string.Join(";", pm.m_SurfaceGround.m_Vertices);
		};
		string first = world("12345678");
		Assert.Equal(first, world("12345678"));
		Assert.NotEqual(first, world("87654321"));
	}
}
