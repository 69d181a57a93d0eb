using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static StartTests;

// Space view, planet info, star routes, colonization and trade (the trade ships leave), missions, notifications, info
// panels and HUD, stats and achievements.
public class SpaceAndInfoTests
{
	static Vector3 Pixel(Component c)
	{
		// UI icons are placed with the UI camera, not the main camera.
		return UICamera.mainCamera.WorldToScreenPoint(c.transform.position);
	}

	static void MouseAt(Component c)
	{
		Player.Run(string.Format("mouse {0:0} {1:0}", Pixel(c).x, Pixel(c).y));
	}

	static UIPlanet Icon(PlanetManager pm)
	{
		return Panel_Space.Shared().m_Content.GetComponentsInChildren<UIPlanet>().First(p => p.m_Planet == pm);
	}

	// Presses the mouse on one planet icon and lets it go on another.
	static void Drag(PlanetManager from, PlanetManager to)
	{
		MouseAt(Icon(from));
		Player.Run("press 0");
		MouseAt(Icon(to));
		// The frame between moving and releasing lets the drag register its target planet.
		Player.Run("frames 1");
		Player.Run("release 0");
		Player.Run("frames 1");
	}

	static void DoubleClick(PlanetManager pm)
	{
		Click(Pixel(Icon(pm)), 2);
		Player.Run("frames 90");
	}

	// Clicks the n-th input field of the ui and types text into it.
	static void TypeInto(int n, string text)
	{
		// Input fields are counted in ui order, so the indices below depend on the route panel's
		// layout.
		Click(At(Player.Run("ui").Split('\n').Where(l => l.Contains("[input")).ElementAt(n)));
		Player.Run("type " + text);
	}

	[Fact]
	public void ColonizingAndTradingFromTheSpaceView()
	{
		// The two ArrowLeft 3 clicks are the option settings that the trailing comment says turn
		// off monsters.
		PlanetManager home = NewGame("20240611", "ArrowLeft 3", "ArrowLeft 3");	// no monsters: no trolls on the colony
		Inventory stock = home.GetBuildings().OfType<Ship>().First().m_Inventory;
		stock.Add(new ResourceCount(Resource.IRON, 100));
		stock.Add(new ResourceCount(Resource.WOOD, 100));
		stock.Add(new ResourceCount(Resource.STONE, 100));
		// Peab labour at full loads and at once: the game's debug switches, to stay within the first season.
		DebugController.WideLoads = DebugController.InstantWork = true;
		System.IO.TextWriter errors = Console.Error;
		System.IO.StringWriter log = new System.IO.StringWriter();
		// Standard error is captured so the achievement messages can be counted. It is restored in
		// the finally block.
		Console.SetError(log);
		try
		{
			Player.Run("key Alpha3");
			Player.Run("key M");
			Player.Run("frames 60");
			PlanetManager colony = GameController.GetPlanets().First(p => p != home);

			Click(Pixel(Icon(home)));
			Player.Run("frames 1");
			// The home world starts with 5 adults and 2 children, 7 in all.
			Assert.Contains("Name " + home.m_PlanetName + " Type Temperate Adults 5 Children 2", Shown());
			Player.Run("click ButtonClose(Clone)");
			Drag(home, colony);
			// Without a launchpad, dragging between planets offers no colonization mission.
			Assert.DoesNotContain("Colonization Mission", Player.Run("ui"));	// no launchpad yet

			Player.Run("key M");
			Player.Run("frames 60");
			Place<Launchpad>(home, "Factory", "Rocket", null, true);
			Player.Run("key M");
			Player.Run("frames 60");
			Drag(home, colony);
			TypeInto(1, "0");	// food
			TypeInto(2, "0");	// energy
			TypeInto(3, "0");	// iron
			TypeInto(9, "0");	// wood
			TypeInto(11, "1");	// colonists
			Player.Run("click Okay");
			Ship ship = GameController.GetShips().Single();
			RunUntil(() => ship.ReadyToLaunch(), 3000);
			Click(Pixel(Panel_Space.Shared().m_Content.GetComponentInChildren<UIStarRoute>()));
			Player.Run("frames 1");
			Player.Run("click Launch");
			RunUntil(() => colony.GetPeabs().Count > 0, 1500);
			Assert.Single(colony.GetPeabs());
			// The home world plus the new colony make two colonized worlds.
			Assert.Equal(2, GameController.GetNumColonizedWorlds());

			// Trade: a launchpad on the colony, then a route from home, 30 food there and 20 stone back.
			DoubleClick(colony);
			Place<Launchpad>(colony, "Factory", "Rocket", null, true);
			Player.Run("key M");
			Player.Run("frames 60");
			DoubleClick(home);
			Player.Run("key M");
			Player.Run("frames 60");
			Drag(home, colony);
			TypeInto(1, "30");
			// Field 17 is the stone to bring back.
			TypeInto(17, "20");
			Player.Run("click Okay");
			Ship trader = GameController.GetShips().Single();
			RunUntil(() => trader.m_Planet == colony, 3000);
			Assert.Equal(30, trader.m_Inventory.GetCountForType(Resource.FOOD));
			RunUntil(() => trader.m_Planet != colony, 1500);
			Assert.Equal(0, trader.m_Inventory.GetCountForType(Resource.FOOD));
			Assert.Equal(20, trader.m_Inventory.GetCountForType(Resource.STONE));
			RunUntil(() => trader.m_State.Index == (int)Ship.ShipState.TRADE_SETTLE_ACCOUNTS, 600);
			Assert.Equal(home, trader.m_Planet);
			Assert.Equal(1, PlayerPrefs.GetInt(SocialController.c_Cheevo_OSS));
			// The message appears once, even though the achievement is given every frame.
			Assert.Single(Regex.Matches(log.ToString(), "Achievement: " + SocialController.c_Cheevo_OSS));	// given every frame, recorded once
			// The trade ship starts the trade route of the 7th mission, reached by the game's developer switch that completes
			// the missions before it, one a frame.
			MissionController missions = GameObject.Find("MissionController").GetComponent<MissionController>();
			while (MissionController.GetCurrentMission().m_DescriptionLocTag != "Mission 7 Title - Grow Civilization")
			{
				missions.m_DebugCompleteMission = true;
				Player.Run("frames 1");
			}
			Assert.True(MissionController.IsObjectiveComplete(2));
		}
		finally
		{
			Console.SetError(errors);
			DebugController.WideLoads = DebugController.InstantWork = false;
		}
	}

	static string Shown()
	{
		// Positions are cut out together with their surrounding whitespace, and remaining
		// whitespace is collapsed. "[button] Go @640,360\n[button] X" becomes "[button] Go
		// [button] X".
		return Regex.Replace(Player.Run("ui"), @"\s*@\d+,\d+\s*|\s+", " ");
	}

	[Fact]
	public void SurveyingThePlanetCompletesTheFirstMission()
	{
		NewGame();
		Player.Run("mouse 640 600");
		foreach (string wheel in new[] { "scroll -1", "scroll 1", "scroll -1", "scroll 1" })
			Player.Run(wheel);
		for (int i = 0; i < 6; i++)
			Player.Run("key A");
		// Holding mouse button 1 while moving shifts the camera.
		Player.Run("press 1");
		for (int x = 650; x <= 720; x += 10)
			Player.Run("mouse " + x + " 600");
		Player.Run("release 1");
		// Hovering over the mission button shows the mission's objectives.
		MouseAt(UICamera.mainCamera.GetComponentInChildren<MissionButton>());
		Player.Run("frames 20");
		Assert.Contains("[button] Survey the Planet [s]Rotate the planet [s]Zoom the camera in or out [s]Shift the camera Recenter the camera", Shown());

		Player.Run("click MenuList");
		Player.Run("click globe_center");
		MouseAt(UICamera.mainCamera.GetComponentInChildren<MissionButton>());
		Player.Run("frames 20");
		Assert.Contains("[button] Collect Resources Harvest 25 wood Harvest 25 stone", Shown());
		Player.Run("key V");
		Assert.Contains("Mission complete: you have surveyed the planet.", Shown());
	}

	[Fact]
	public void TheIntroNoteShowsItsMessageAndClosesOnClickButStaysInTheLog()
	{
		NewGame();
		// A null or destroyed component converts to false, so the wait lasts until a note is
		// shown.
		RunUntil(() => Panel_Notifications.GetTransform().GetComponentInChildren<UINotificationItem>(), 300);
		Player.Run("frames 60");
		MouseAt(Panel_Notifications.GetTransform().GetComponentInChildren<UINotificationItem>());
		Player.Run("frames 20");
		const string intro = "Your ship has crashed! Gather wood and stone, then build farms and houses for your Peabs.";
		Assert.Contains(intro + " Click to close", Shown());
		Player.Run("press 0");
		Player.Run("release 0");
		Player.Run("frames 2");
		Assert.DoesNotContain(intro, Shown());
		Player.Run("key V");
		Assert.Contains(intro, Shown());
	}

	[Fact]
	public void TheHudAndTheInfoPanelsDescribeTheHomeWorld()
	{
		PlanetManager home = NewGame();
		Player.Run("frames 60");
		Assert.Contains("[clickable] 450 [clickable] 200 [bar 0.65] [clickable] WhiteSquare 7", Shown());

		Player.Run("key Space");
		Peab peab = null;
		// For each Peab in turn, the mouse moves onto it. The search stops at the first one the UI
		// reports as hovered.
		for (int i = 0; i < 60 && !(peab = home.GetPeabs().FirstOrDefault(p =>
			{
				Vector3 at = Camera.main.WorldToScreenPoint(p.transform.position);
				Player.Run(string.Format("mouse {0} {1}", (int)at.x, (int)at.y));
				return UICamera.hoveredObject && UICamera.hoveredObject.GetComponentInParent<Peab>() == p;
			})); i++)
			Player.Run("key A");	// turn the planet until the mouse finds a Peab, not behind a panel
		Player.Run("press 0");
		Player.Run("release 0");
		Player.Run("frames 1");
		// The age is shown truncated to whole years.
		Assert.Contains("[clickable] " + peab.m_GivenName + " Age " + (int)peab.m_Age + " Current job: NONE Holding: ", Shown());
	}

	[Fact]
	public void StatsKeepTheirHighestValueIntoALaterGame()
	{
		NewGame();
		// Seven is the starting population.
		Assert.Equal(7f, PlayerPrefs.GetFloat(SocialController.c_Stat_LargestPop));
		Player.Run("key Escape");
		Player.Run("click Quit to Desktop");
		Player.Run("click Okay");

		// A later run on the same data, with few settlers.
		GameScene.Build();
		Player.Run("frames 1");
		Player.Run("click New Game");
		// Index 2 picks the third row's left arrow, which lowers the number of settlers.
		Click(Control("ArrowLeft", 2));
		Go();
		Assert.Equal(4, GameController.GetUniversalPopulation());
		// The lower population of 4 does not replace the stored highest value.
		Assert.Equal(7f, PlayerPrefs.GetFloat(SocialController.c_Stat_LargestPop));
	}
}

