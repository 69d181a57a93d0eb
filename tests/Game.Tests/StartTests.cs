using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The game and its stand-ins are static: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	// A game started as the player starts it: the scene, with a fresh folder for saves and settings.
	internal static void Start()
	{
		string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(data);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		GameScene.Build();
		Player.Run("frames 1");
	}

	// A new game from the front end's defaults but the seed typed in (one world for every test that names none), run
	// until the ship's Peabs stand on the home world.
	internal static PlanetManager NewGame(string seed = "12345678")
	{
		Start();
		Player.Run("click New Game");
		Player.Run("click " + GameController.GetRandomSeed());
		Player.Run("type " + seed);
		return Go();
	}

	// Go in the New Game menu once the home world is ready, then run until the ship's Peabs stand on it.
	internal static PlanetManager Go()
	{
		for (int i = 0; i < 50000 && !GameController.IsHomeWorldReady(); i += 10)
			Player.Run("frames 10");
		Player.Run("click Go");
		for (int i = 0; i < 3000 && GameController.GetActivePlanet().GetPeabs().Count == 0; i += 10)
			Player.Run("frames 10");
		return GameController.GetActivePlanet();
	}

	// A click of the mouse on the last control that the ui shows with that text: a sub-menu's or a panel's, where the
	// HUD's bar shows the same.
	internal static void ClickLast(string text)
	{
		Match m = Regex.Matches(Player.Run("ui"), @"\] " + Regex.Escape(text) + @" @(-?\d+),(-?\d+)").Cast<Match>().Last();
		Player.Run("mouse " + m.Groups[1] + " " + m.Groups[2]);
		Player.Run("press 0");
		Player.Run("release 0");
	}

	// The research that unlocks the building, and those before it in its line, each chosen in the Menus' Research panel
	// and completed by the points of a Lab's work.
	internal static void Research(string building)
	{
		ResearchData research = Data.GetResearchThatUnlocksBuilding(Data.GetBuilding(building));
		Player.Run("click MenuList");
		Player.Run("click School");
		while (!GameController.IsResearchComplete(research))
		{
			ClickLast(new[] { "Fish", "Factory", "Farming", "School" }[(int)research.m_Type]);
			GameController.MakeProgressOnResearch((int)GameController.GetCurrentResearch().m_ResearchRequired);
		}
		ClickLast("WhiteSquare");
	}

	// The ui's controls, without their screen positions.
	internal static string[] Controls()
	{
		return Player.Run("ui").Split('\n').Where(l => l.StartsWith("[")).Select(l => Regex.Replace(l, @" @-?\d+,-?\d+\s*$", "")).ToArray();
	}

	// Typed input that ends, with no Exit of the game's, ends the run as the player quits it: its stats are kept.
	[Fact]
	public void TheEndOfTheInputKeepsTheRunsStats()
	{
		string commands = Path.GetTempFileName();
		File.WriteAllLines(commands, new[] { "click New Game", "frames 3000", "click Go", "frames 100" });
		Start();
		Player.Main(new[] { commands });
		GameScene.Build();
		Assert.Equal(7f, UnityEngine.PlayerPrefs.GetFloat(SocialController.c_Stat_LargestPop));
	}

	[Fact]
	public void NewGameThenGoLeavesTheFrontEndForTheWorldAndItsHud()
	{
		Start();
		Assert.Equal(new[] { "[button] New Game", "[button] Load Game", "[button] Options", "[button] Exit" }, Controls());

		Player.Run("click New Game");
		for (int i = 0; i < 50000 && !GameController.IsHomeWorldReady(); i += 10)
			Player.Run("frames 10");
		Assert.Equal("", Player.Run("click Go"));

		string[] hud = CoreButtonSet.FetchButtonData("Main").Where(d => d.m_Type != CoreButtonData.ButtonType.MISSION).Select(d => "[button] " + d.m_Icon).ToArray();
		Assert.Equal(hud, Controls().Take(hud.Length));
		Assert.True(MenuController.InViewMode(MenuController.View.WORLD));
	}
}
