using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static StartTests;

public class MenuTests
{
	// Clicks an arrow of the n-th selector row where the ui shows it, as a player's mouse does.
	static void Arrow(int row, string side, int times = 1)
	{
		// row counts selector rows from 0, top down.
		Click(Control("Arrow" + side, row), times);
	}

	// A later run of the game, on the settings of this one.
	static void Restart()
	{
		// Rebuilding the scene starts a run that reads back the settings saved by this one.
		GameScene.Build();
		Player.Run("frames 1");
	}

	static string[] Shown()
	{
		return Player.Run("ui").Split('\n').Select(l => l.Trim()).ToArray();
	}

	// A click sent as UICamera sends it on the front end's own buttons runs their handlers.
	[Fact]
	public void FrontEndOpensOptionsTakesItBackAndExits()
	{
		Start();
		Player.Run("click Options");
		Assert.Contains("[button] Key Bindings", Controls());
		Assert.DoesNotContain("[button] New Game", Controls());

		Player.Run("click Done");
		Assert.Equal(new[] { "[button] New Game", "[button] Load Game", "[button] Options", "[button] Exit" }, Controls());

		Player.Run("click Exit");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void NewGameStartsTheWorldChosenInTheMenu()
	{
		Start();
		Player.Run("click New Game");
		// Substring(8) drops the "[input] " prefix, which is 8 characters, leaving the field's
		// text to click.
		Player.Run("click " + Controls().First(c => c.StartsWith("[input]")).Substring(8));
		Player.Run("type Terra");
		Arrow(0, "Right");		// Summer
		Arrow(1, "Right");		// Abundant supplies
		Arrow(2, "Left");		// Few settlers
		Arrow(3, "Right");		// Overwhelming monsters
		Arrow(4, "Left");		// Tiny universe
		Player.Run("click " + GameController.GetRandomSeed());
		Player.Run("type 12345678");
		Assert.Equal("12345678", GameController.GetRandomSeed());
		Assert.Contains("The ship carries 600 food and 300 energy.", Shown());

		for (int i = 0; i < 50000 && !GameController.IsHomeWorldReady(); i += 10)
			Player.Run("frames 10");
		Player.Run("click Go");
		Ship ship = GameController.GetShips()[0];
		Assert.Equal(600, ship.m_Inventory.GetCountForType(UnityEngine.Resource.FOOD));
		Assert.Equal(300, ship.m_Inventory.GetCountForType(UnityEngine.Resource.ENERGY));
		Assert.Equal(4, ship.m_CreaturesOnBoard.Count);
		PlanetSpawner[] spawners = Engine.GetRootGameObjects().Select(g => g.GetComponent<PlanetSpawner>()).Where(s => s).ToArray();
		Assert.Equal(8, spawners.Length);
		Assert.Equal(1f, GameController.DifficultyScale);
		Assert.Equal("Terra", GameController.GetHomeWorldName());
		Assert.Equal(Season.SUMMER, GameController.GetCurrentSeason());
		Assert.True(MenuController.InViewMode(MenuController.View.WORLD));

		for (int i = 0; i < 3000 && GameController.GetActivePlanet().GetPeabs().Count == 0; i += 10)
			Player.Run("frames 10");
		Assert.Equal(4, GameController.GetActivePlanet().GetPeabs().Count);
	}

	// Each row's setting is applied at once, kept, and applied and shown again by a later run (anti-aliasing is
	// applied; the frame-rate row shows the rate set rather than always "Unlimited"); music and sound play at the volumes set.
	[Fact]
	public void OptionsApplyEachSettingAndALaterRunKeepsAndShowsThem()
	{
		Start();
		Player.Run("frames 60");
		Assert.True(GameObject.Find("MusicController").GetComponentsInChildren<AudioSource>().Max(m => m.volume) > 0.4f);
		Player.Run("click Options");
		Arrow(1, "Right");		// 1600 x 900
		Player.Run("click Confirm");
		Arrow(2, "Right");		// 30 frames
		Arrow(3, "Right");		// soft shadows
		Arrow(4, "Right");		// very high shadow quality
		Arrow(5, "Right");		// simple anti-aliasing
		// Six steps left take the music to 0.
		Arrow(6, "Left", 6);	// music 0
		Arrow(7, "Left", 3);	// sound 3 of 11
		Arrow(8, "Right");		// auto-save every 15 minutes
		string[] toggles = Player.Run("ui").Split('\n').Where(l => l.StartsWith("[toggle")).ToArray();
		Click(At(toggles[0]));	// clouds off
		Click(At(toggles[1]));	// not windowed
		Click(At(toggles[3]));	// v-sync on
		Player.Run("click Done");
		// The checks run twice, first in this run and then after one Restart. The loop breaks
		// after the second.
		for (int run = 0; ; run++)
		{
			Player.Run("frames 60");
			Assert.Equal(0f, GameObject.Find("MusicController").GetComponentsInChildren<AudioSource>().Max(m => m.volume));
			Player.Run("click New Game");
			Player.Run("click Back");
			Assert.Equal(3 / 11f, GameObject.Find("AudioController").GetComponentInChildren<AudioSource>().volume, 4);
			Assert.Equal(30, Application.targetFrameRate);
			Assert.Equal(LightShadows.Soft, GameObject.Find("Directional Light").GetComponent<Light>().shadows);
			Assert.Equal(ShadowResolution.VeryHigh, QualitySettings.shadowResolution);
			Assert.Equal(2, QualitySettings.antiAliasing);
			// 900 seconds are the 15 minutes chosen.
			Assert.Equal(900f, typeof(GameController).GetField("m_AutoSaveTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameObject.Find("GameController").GetComponent<GameController>()));
			Assert.Null(GameObject.Find("Clouds"));
			Assert.Equal(1, QualitySettings.vSyncCount);
			if (run == 1)
				break;
			Restart();
		}
		Player.Run("click Options");
		string[] shown = Shown();
		// The 9 values follow "V-Sync:", with bracketed controls skipped, in row order.
		Assert.Equal(new[] { "English", "1600 x 900", "30", "Soft", "Very High", "Simple", "0", "3", "15 Minutes" }, shown.SkipWhile(l => l != "V-Sync:").Skip(1).Where(l => !l.StartsWith("[")).Take(9));
		Assert.Equal(new[] { "[toggle off]", "[toggle off]", "[toggle off]", "[toggle on]" }, Controls().Where(c => c.StartsWith("[toggle")));
	}

	// The key-bind panel lists the default bindings; a key typed in a field remaps its action, a later run
	// keeps it, and "Restore Defaults" brings the default back.
	[Fact]
	public void KeyBindingsListRemapKeepAndRestore()
	{
		Start();
		Player.Run("click Options");
		Player.Run("click Key Bindings");
		// Only keyboard bindings are listed. KeyCode values from Mouse0 up are left out.
		IEnumerable<InputDefaultMapping> listed = InputController.c_DefaultMappings.Where(m => m.m_DefaultKeyCode < KeyCode.Mouse0);
		// Each binding shows two lines, its action's text and its key field. The " @x,y" screen
		// position is stripped.
		Assert.Equal(listed.SelectMany(m => new[] { Localize.Text(m.m_ActionName), "[input] " + m.m_DefaultKeyCode }),
			Shown().Skip(1).TakeWhile(l => !l.StartsWith("[button]")).Select(l => Regex.Replace(l, @" @\d+,\d+$", "")));

		// The field showing M belongs to the map transition. It takes the key pressed, N.
		Player.Run("click M");
		Player.Run("key N");
		Player.Run("type N");
		Assert.Equal(KeyCode.N, InputController.Shared().GetKeyForAction(InputController.c_ActionMapTransition));

		Restart();
		Assert.Equal(KeyCode.N, InputController.Shared().GetKeyForAction(InputController.c_ActionMapTransition));
		Player.Run("click Options");
		Player.Run("click Key Bindings");
		Assert.Equal("[input] N", Controls()[0]);
		Player.Run("click Restore Defaults");
		Assert.Equal("[input] M", Controls()[0]);
		Assert.Equal(KeyCode.M, InputController.Shared().GetKeyForAction(InputController.c_ActionMapTransition));
	}

	// The language chosen in the options re-localises the shown texts at once, and a later run starts in it.
	[Fact]
	public void LanguageChangesTheTextsAndIsKept()
	{
		Start();
		Player.Run("click Options");
		Arrow(0, "Right");
		Assert.Contains("Langue :", Shown());
		Assert.Contains("Français", Shown());
		Assert.Equal("lang-fr", Engine.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<UISelectorBar>()).First(b => b.m_Icon).m_Icon.spriteName);
		string[] french = { "[button] Nouvelle partie", "[button] Charger une partie", "[button] Options", "[button] Quitter" };
		Player.Run("click Done");
		Assert.Equal(french, Controls());
		Restart();
		Assert.Equal(french, Controls());
	}

	// Data and Localize load the shipped files as the game does; every name the code looks up is in the data,
	// and every localisation key the code and data show has a text in each language.
	[Fact]
	public void DataAndLocalizationHoldEveryNameAndKeyTheGameAsksFor()
	{
		Data.Load();
		List<string> missing = new List<string>(), keys = new List<string>(), prefixes = new List<string>();
		// CallerFilePath fixes this file's path at compile time, so the sources must sit at
		// ../../src from where it was compiled.
		foreach (string file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Here()), "../../src"), "*.cs", SearchOption.AllDirectories))
		{
			string code = File.ReadAllText(file);
			// Every Data.GetX("name") call in the code needs a static Data.GetX(string), and it
			// must find the name.
			foreach (Match m in Regex.Matches(code, @"Data\.Get(\w+)\(\s*""([^""]+)"""))
				if (typeof(Data).GetMethod("Get" + m.Groups[1].Value, new[] { typeof(string) }).Invoke(null, new object[] { m.Groups[2].Value }) == null)
					missing.Add(m.Value);
			foreach (Match m in Regex.Matches(code, @"(?:Request|Associate)\(\s*""([^""]+)""|m_CompletionNote\s*=\s*""([^""]+)"""))
				if (Data.GetNotification(m.Groups[1].Value + m.Groups[2].Value) == null)
					missing.Add(m.Value);
			foreach (Match m in Regex.Matches(code, @"Localize\.Text\(\s*""([^""]*)""\s*\)|Load\w*Localized\([^,()]+,\s*""([^""]*)""|LoadUIButtonText\([^,]+,[^,]+,\s*""([^""]*)""|\.locTag\s*=\s*""([^""]*)""|SetPair\(\s*""([^""]*)""|new (?:MissionDesc\([^,]+,|ObjectiveDesc\()\s*""([^""]*)"""))
				keys.Add(Regex.Unescape(string.Concat(m.Groups.Cast<Group>().Skip(1).Select(g => g.Value))));
			foreach (Match m in Regex.Matches(code, @"new UISelectorInfo\(\s*(?:""([^""]*)""|(\w+))\s*,[^\n]*"))
				if (!m.Value.Contains("false)"))
					keys.Add(m.Groups[1].Success ? m.Groups[1].Value : Regex.Match(code, @"const string " + m.Groups[2].Value + @"\s*=\s*""([^""]*)""").Groups[1].Value);
			// A prefix passes only if some longer key starts with it.
			foreach (Match m in Regex.Matches(code, @"Localize\.Text\(\s*""([^""]+)""\s*\+"))
				prefixes.Add(m.Groups[1].Value);
		}
		foreach (BuildingData b in Data.GetBuildings())
			keys.AddRange(new[] { b.m_Name, b.m_PropertyMarkerTag });
		foreach (CoreButtonData d in new[] { "Main", "Space" }.SelectMany(CoreButtonSet.FetchButtonData))
			keys.AddRange(new[] { d }.Concat(CoreButtonSet.FetchButtonData(d.m_Target)).Select(b => b.m_Building != null ? "Tooltip for " + b.m_Building.m_Name : b.m_Tooltip));
		foreach (ResearchData r in Data.GetResearch())
			keys.AddRange(new[] { r.m_Name + "_Title", r.m_Name + "_Desc" });
		keys.AddRange(Data.GetNotifications().Select(n => n.m_Message));
		keys.AddRange(Data.GetPlanets().Select(p => p.m_Ecology.ToString()));
		keys.AddRange(Data.GetResources().Select(r => r.m_Resource.ToString()));
		keys.AddRange(InputController.c_DefaultMappings.Where(m => m.m_DefaultKeyCode < KeyCode.Mouse0).Select(m => m.m_ActionName));

		Dictionary<string, LocalizedString> table = Localize.GetTable();
		LocalizedString s;
		// The || short-circuit means s is read only after TryGetValue has set it. Every language
		// needs a non-empty text.
		missing.AddRange(keys.Where(k => !string.IsNullOrEmpty(k)).Distinct().Where(k => !table.TryGetValue(k, out s)
			|| Enum.GetValues(typeof(Localize.Language)).Cast<Localize.Language>().Any(l => string.IsNullOrEmpty(s.GetForLanguage(l)))));
		missing.AddRange(prefixes.Where(p => !table.Keys.Any(k => k.StartsWith(p) && k != p)));
		Assert.True(missing.Count == 0, string.Join("\n", missing));
	}

	static string Here([CallerFilePath] string path = "")
	{
		return path;
	}
}
