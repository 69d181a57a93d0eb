using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The game and its stand-ins are static: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	// A game started as the player starts it: the scene, with a fresh folder for saves and settings.
	internal static void Start()
	{
		// A new folder per test keeps saves and settings from leaking between tests.
		string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(data);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		GameScene.Build();
		Player.Run("frames 1");
	}

	// A new game from the front end's defaults but the seed typed in (one world for every test that names none) and the
	// selector arrows clicked ("ArrowLeft 2": the third row's left arrow), run until the ship's Peabs stand on the home world.
	internal static PlanetManager NewGame(string seed = "12345678", params string[] arrows)
	{
		Start();
		Player.Run("click New Game");
		// The seed field is found by the random seed it currently shows.
		Player.Run("click " + GameController.GetRandomSeed());
		Player.Run("type " + seed);
		foreach (string a in arrows)
			Click(Control(a.Split(' ')[0], int.Parse(a.Split(' ')[1])));
		return Go();
	}

	// Go in the New Game menu once the home world is ready, then run until the ship's Peabs stand on it.
	internal static PlanetManager Go()
	{
		// World generation can take many frames, so the limit here is large.
		RunUntil(GameController.IsHomeWorldReady, 50000);
		Player.Run("click Go");
		RunUntil(() => GameController.GetActivePlanet().GetPeabs().Count > 0, 3000);
		return GameController.GetActivePlanet();
	}

	internal static void RunUntil(Func<bool> done, int frames)
	{
		// Frames are run in steps of 10, so a limit of 300 gives at most 30 checks. Hitting the
		// limit does not fail anything: the asserts that follow must catch it.
		for (int i = 0; i < frames && !done(); i += 10)
			Player.Run("frames 10");
	}

	// The screen pixel that a line of the ui gives its control.
	internal static Vector3 At(string uiLine)
	{
		// Only a position at the end of the line counts. If there is none, both groups are empty
		// and float.Parse throws.
		Match m = Regex.Match(uiLine, @"@(-?\d+),(-?\d+)\s*$");
		return new Vector3(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value));
	}

	static bool Shows(string uiLine, string text)
	{
		// The text must fill the whole label between the tag and the position, so "Load" does not
		// match "Load Game".
		return Regex.IsMatch(uiLine, @"\] " + Regex.Escape(text) + " @");
	}

	// Where the ui shows the n-th control with that text (counted from the last when n is negative: a panel's, where
	// the HUD shows the same).
	internal static Vector3 Control(string text, int n = 0)
	{
		string[] lines = Player.Run("ui").Split('\n').Where(l => Shows(l, text)).ToArray();
		// A negative n counts from the end, so -1 is the last match. No match at all throws.
		return At(lines[n < 0 ? lines.Length + n : n]);
	}

	// The mouse's click at a screen pixel, as the player clicks, that many times.
	internal static void Click(Vector3 screen, int times = 1)
	{
		Player.Run(string.Format("mouse {0:0} {1:0}", screen.x, screen.y));
		for (int i = 0; i < times; i++)
		{
			Player.Run("press 0");
			Player.Run("release 0");
		}
	}

	// A menu of the HUD's bar, then a button of its sub-menu: the first after the menu's own.
	internal static void Pick(string menu, string button)
	{
		Click(Control(menu));
		// The button is searched only below the menu's line, so a control with the same label
		// earlier in the ui is skipped.
		Click(At(Player.Run("ui").Split('\n').SkipWhile(l => !Shows(l, menu)).Skip(1).First(l => Shows(l, button))));
	}

	// The screen pixel of a planet point, if the camera sees it there, facing it, on the given layer (9 ground, 11 ocean).
	internal static Vector3? Seen(PlanetManager pm, Vector3 local, int layer)
	{
		Vector3 world = pm.transform.TransformPoint(local), s = Camera.main.WorldToScreenPoint(world);
		RaycastHit hit;
		// A dot product above 0.5 means the point faces the camera within 60 degrees. The mask
		// 2560 is 512 + 2048, bits 9 and 11, so the ray can stop only on ground or ocean. The hit
		// must land within 0.05 of the point, so nothing stands in front of it.
		return s.x > 20 && s.x < 1260 && s.y > 150 && s.y < 700 && Vector3.Dot((world - pm.transform.position).normalized, (Camera.main.transform.position - world).normalized) > 0.5f
			&& Physics.Raycast(Camera.main.ScreenPointToRay(s), out hit, 100f, 2560) && hit.collider.gameObject.layer == layer && Vector3.Distance(hit.point, world) < 0.05f ? s : (Vector3?)null;
	}

	// The screen pixels of those planet points that the camera sees, in their order.
	internal static IEnumerable<Vector3> Pixels(PlanetManager pm, IEnumerable<Vector3> locals, int layer)
	{
		return locals.Select(l => Seen(pm, l, layer)).Where(v => v != null).Select(v => v.Value);
	}

	// The screen pixels of the land (or sea) faces in view that a building may take, nearest that planet point first
	// (the one facing the camera when none is given), none within room of a building but the ship.
	internal static IEnumerable<Vector3> Spots(PlanetManager pm, bool land = true, Vector3? near = null, float room = 0f)
	{
		// With no point given, faces are sorted by their distance from the camera in the planet's
		// local space.
		Vector3 from = near ?? pm.transform.InverseTransformPoint(Camera.main.transform.position);
		List<Vector3> others = pm.GetBuildings().Where(b => !(b is Ship)).Select(b => b.transform.localPosition).ToList();
		return Pixels(pm, (land ? pm.m_SurfaceGround : pm.m_SurfaceOcean).GetFaces(land ? Surface.c_GetFacesForLandBuilding : Surface.c_GetFacesForWaterBuilding)
			.Select(f => f.m_Centroid).Where(c => !others.Exists(o => Vector3.Distance(o, c) < room)).OrderBy(c => Vector3.Distance(c, from)), land ? 9 : 11);
	}

	// The trees in view, nearest that planet point first.
	internal static IEnumerable<WorldObject> Trees(PlanetManager pm, Vector3 near)
	{
		return pm.GetWorldObjects().Where(w => w.m_Data.MainResource() == Resource.WOOD && Seen(pm, w.transform.localPosition, 9) != null)
			.OrderBy(w => Vector3.Distance(w.transform.localPosition, near));
	}

	// Builds from the HUD as the player does: the menu, the sub-menu's button, then a click at each spot in view (of
	// Spots' when none are given) until the game takes the place; the planet turns to show others while none in view
	// does. Instantly: finished at once by the game's own developer switch, for what a building does once built.
	internal static T Place<T>(PlanetManager pm, string menu, string button, Func<IEnumerable<Vector3>> spots = null, bool instantly = false) where T : Building
	{
		// The switch is always cleared in the finally block, so a throw cannot leave later
		// buildings instant.
		DebugController.InstantBuildings = instantly;
		try
		{
			for (int turn = 0; turn < 30; turn++)
			{
				if (turn > 0)
					Player.Run("key A");
				// The spots are read once per turn, before any click changes the planet.
				foreach (Vector3 spot in (spots ?? (() => Spots(pm)))().Take(20).ToList())
				{
					int count = pm.GetBuildings().Count;
					Pick(menu, button);
					Click(spot);
					Player.Run("frames 20");	// the camera's tap settles
					// A rejected placement leaves the building count unchanged. The new building
					// is taken to be the last of its type.
					if (pm.GetBuildings().Count > count)
						return pm.GetBuildings().OfType<T>().Last();
				}
			}
			throw new Exception("nowhere to place " + button);
		}
		finally
		{
			DebugController.InstantBuildings = false;
		}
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
			// The research type indexes the tab labels. Using -1 takes the panel's control rather
			// than the HUD's.
			Click(Control(new[] { "Fish", "Factory", "Farming", "School" }[(int)research.m_Type], -1));
			// One call grants the current research's full requirement. Earlier research in the
			// line completes first, until the target is done.
			GameController.MakeProgressOnResearch((int)GameController.GetCurrentResearch().m_ResearchRequired);
		}
		Click(Control("WhiteSquare", -1));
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
		// The stat is read in a freshly built scene, so it must outlast the run that set it.
		Assert.Equal(7f, PlayerPrefs.GetFloat(SocialController.c_Stat_LargestPop));
	}

	[Fact]
	public void NewGameThenGoLeavesTheFrontEndForTheWorldAndItsHud()
	{
		Start();
		Assert.Equal(new[] { "[button] New Game", "[button] Load Game", "[button] Options", "[button] Exit" }, Controls());

		Player.Run("click New Game");
		RunUntil(GameController.IsHomeWorldReady, 50000);
		// Any text returned by the click fails the test.
		Assert.Equal("", Player.Run("click Go"));

		string[] hud = CoreButtonSet.FetchButtonData("Main").Where(d => d.m_Type != CoreButtonData.ButtonType.MISSION).Select(d => "[button] " + d.m_Icon).ToArray();
		// The HUD's buttons, without the mission button, come first in the ui and in this order.
		Assert.Equal(hud, Controls().Take(hud.Length));
		Assert.True(MenuController.InViewMode(MenuController.View.WORLD));

		// Clouds gather over the world, more than two hundred, each with its texture coordinates.
		Mesh clouds = GameObject.Find("Clouds").GetComponent<MeshFilter>().mesh;
		Func<Vector3[], int[]> shown = v => Enumerable.Range(0, v.Length).Where(i => v[i] != Vector3.zero).ToArray();
		// Each cloud has 6 vertices, and unshown vertices are at zero. So more than 1200 shown
		// vertices means more than 200 clouds.
		RunUntil(() => shown(clouds.vertices).Length > 6 * 200, 3000);
		int[] seen = shown(clouds.vertices);
		Vector2[] uv = clouds.uv;
		Assert.True(seen.Length > 6 * 200);
		// Within each group of six vertices, the first three have u = 0 and the last three have u
		// = 1.
		Assert.All(seen, i => Assert.Equal(i % 6 < 3 ? 0f : 1f, uv[i].x));
	}
}
