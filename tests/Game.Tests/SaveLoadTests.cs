using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static StartTests;

public class SaveLoadTests
{
	static string Saves()
	{
		// Start sets this variable to a fresh folder for each test, so each test sees only its own
		// saves.
		return Path.Combine(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH"), "Saves");
	}

	// The load list's element of a save file: its button stands above the file's name.
	static void ClickSave(string file)
	{
		string[] ui = Player.Run("ui").Split('\n');
		// Only the lines above the file's name are kept, and the last button among them is that
		// file's.
		Click(At(ui.Take(Array.FindIndex(ui, l => l.Trim() == file)).Last(l => l.Contains("[button]"))));
	}

	// New Game from the front end with its defaults, until the ship's Peabs stand on the home world.
	static PlanetManager Play()
	{
		Player.Run("click New Game");
		return Go();
	}

	static string[] Peabs(PlanetManager pm)
	{
		// The names are sorted so the comparison does not depend on the order Peabs are listed in.
		// Armed Peabs carry a suffix.
		return pm.GetPeabs().Select(p => p.m_GivenName + (p.m_Weaponness > 0 ? " armed" : "")).OrderBy(n => n).ToArray();
	}

	// Each building with its place, and a construction site's progress.
	static string[] Buildings(PlanetManager pm)
	{
		// Positions are printed to four decimals, so values restored from the save compare equal
		// as text. Buildings that are not construction sites print a progress of 0.
		return pm.GetBuildings().Select(b => string.Format("{0} {1:F4} {2:F4} {3:F4} {4}", b.m_Data.m_Name, b.transform.localPosition.x, b.transform.localPosition.y, b.transform.localPosition.z,
			b is ConstructionSite ? ((ConstructionSite)b).m_ConstructionProgress : 0)).ToArray();
	}

	// The worlds still to be generated, each with its landform.
	static string[] Spawners()
	{
		return Engine.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<PlanetSpawner>()).Select(s => s.m_PlanetName + " " + s.m_Landform).ToArray();
	}

	static string[] Storage(PlanetManager pm)
	{
		return pm.GetBuildings().OfType<Ship>().Single().m_Inventory.m_Resources.Select(r => r.m_Resource + " " + r.m_Count).ToArray();
	}

	// Autosave waits 300 s of real time (9000 frames): the test lets its timer run out instead.
	static void EndAutoSaveTimer()
	{
		// The field is found by name. If it is renamed, GetField returns null and SetValue throws.
		typeof(GameController).GetField("m_AutoSaveTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameObject.Find("GameController").GetComponent<GameController>(), 0f);
	}

	// A house partly built and Peabs armed from the ship's storage, the game saved from the pause menu and quit to the
	// desktop; a later run loads it from the front end.
	[Fact]
	public void SavedFromThePauseMenuLoadsBackInALaterRun()
	{
		PlanetManager pm = NewGame();
		Ship ship = pm.GetBuildings().OfType<Ship>().Single();
		ship.m_Inventory.Add(Resource.WOOD, 10);	// the timber a House takes, as if harvested
		ship.m_Inventory.Add(Resource.WEAPONS, 3);	// as an armory's weapons are stored
		ConstructionSite site = Place<ConstructionSite>(pm, "House", "House");
		Player.Run("key Alpha3");
		// The wait lasts until both things have happened: the house is started and a Peab has
		// taken a weapon.
		RunUntil(() => site.m_ConstructionProgress > 0f && pm.GetPeabs().Exists(p => p.m_Weaponness > 0), 900);
		Player.Run("key Escape");
		string name = pm.m_PlanetName;
		string[] buildings = Buildings(pm), peabs = Peabs(pm), storage = Storage(pm);
		// The last field is the progress. Ending in neither 0 nor 1 means the house is part-built.
		Assert.Contains(buildings, b => b.StartsWith("ConstructionSite ") && !b.EndsWith(" 0") && !b.EndsWith(" 1"));
		Assert.Contains(peabs, p => p.EndsWith(" armed"));

		Player.Run("click Save Game");
		Player.Run("click Save");
		Assert.True(File.Exists(Path.Combine(Saves(), name + ".sav")));
		Assert.False(Panel_MenuPause.IsPaused());
		Player.Run("key Escape");
		Player.Run("click Quit to Desktop");
		Player.Run("click Okay");
		// Quitting only sets a flag, so the next scene is built in the same process and reads the
		// same data folder.
		Assert.True(Engine.QuitRequested);

		GameScene.Build();
		Player.Run("frames 1");
		Player.Run("click Load Game");
		// The load list shows each save's summary before the save is opened.
		Assert.Contains("Population 7, Spring, Year 1", Player.Run("ui"));
		Player.Run("click " + name);
		Player.Run("click Load");
		pm = GameController.GetActivePlanet();
		Assert.True(MenuController.InViewMode(MenuController.View.WORLD));
		Assert.Equal(name, pm.m_PlanetName);
		// The same strings after loading mean every position and progress came back to four
		// decimals.
		Assert.Equal(buildings, Buildings(pm));
		Assert.Equal(peabs, Peabs(pm));
		Assert.Equal(storage, Storage(pm));
	}

	// An empty name saves as ".sav", listed under its home world; a damaged save fails to load with the error shown
	// and the game going on as it was; the pause menu's load of a good save replaces the world.
	[Fact]
	public void PauseMenuSavesUnderAnEmptyNameAndLoadsBackButNotADamagedSave()
	{
		PlanetManager pm = NewGame();
		Player.Run("key Escape");
		string[] peabs = Peabs(pm), spawners = Spawners();
		Player.Run("click Save Game");
		Click(Control(pm.m_PlanetName));
		Player.Run("type ");
		Player.Run("click Save");
		string saved = Path.Combine(Saves(), ".sav"), damaged = Path.Combine(Saves(), "Damaged.sav");
		Assert.True(File.Exists(saved));
		SaveFile file = new SaveFile(saved);
		// Reading leaves the stream at the start of the home world's ground block and returns that
		// block's size in bytes.
		int size = file.ReadPropertyBlock(0).LoadPropertyBlockList("Planets")[0].GoToHashedPosition("Ground");
		byte[] bytes = File.ReadAllBytes(saved);
		Array.Clear(bytes, (int)file.m_Stream.Position, size);	// the home world's ground wiped
		File.WriteAllBytes(damaged, bytes);

		Player.Run("key Escape");
		Player.Run("click Load Game");
		ClickSave("Damaged.sav");
		Player.Run("click Load");
		Assert.Contains("Sorry, something went wrong. Details were written to: / " + Path.Combine(Saves(), "error.log"), Player.Run("ui"));
		Assert.Contains("File: " + damaged, File.ReadAllText(Path.Combine(Saves(), "error.log")));
		// A failed load leaves the running planet alive and active.
		Assert.True(pm && pm.gameObject.activeSelf);
		Assert.Same(pm, GameController.GetActivePlanet());

		ClickSave(".sav");
		Player.Run("click Load");
		Assert.False(Panel_MenuPause.IsPaused());
		// Loading builds a new planet object rather than reusing the old one.
		Assert.NotSame(pm, GameController.GetActivePlanet());
		Assert.Equal(pm.m_PlanetName, GameController.GetActivePlanet().m_PlanetName);
		Assert.Equal(peabs, Peabs(GameController.GetActivePlanet()));
		Assert.NotEmpty(Spawners());
		// Every world that was pending at save time is pending again. The load may add more.
		Assert.Subset(new HashSet<string>(spawners), new HashSet<string>(Spawners()));
	}

	[Fact]
	public void PauseMenuStopsTimeUntilResumedAndQuitsToTheMainMenuOnceConfirmed()
	{
		PlanetManager pm = NewGame();
		string[] menu = { "[button] Save Game", "[button] Load Game", "[button] Resume", "[button] Quit to Main Menu", "[button] Quit to Desktop" };
		Player.Run("key Escape");
		// Intersect keeps the order of Controls, so this checks both that all five buttons are
		// present and that they appear in this order.
		Assert.Equal(menu, Controls().Intersect(menu));
		// A time scale of 0 means the pause stops game time.
		Assert.Equal(0f, Time.timeScale);
		Player.Run("key Escape");
		Assert.Empty(Controls().Intersect(menu));
		Assert.Equal(1f, Time.timeScale);

		Player.Run("key Escape");
		Player.Run("click Quit to Main Menu");
		Assert.Contains("Do you really want to quit?", Player.Run("ui"));
		Player.Run("click Cancel");
		Assert.Equal(menu, Controls().Intersect(menu));
		Player.Run("click Quit to Main Menu");
		Player.Run("click Okay");
		Assert.Equal(new[] { "[button] New Game", "[button] Load Game", "[button] Options", "[button] Exit" }, Controls());
		Assert.True(MenuController.InViewMode(MenuController.View.FRONT_END));
		// The destroyed planet compares as false.
		Assert.False(pm);
	}

	// Autosave: on its timer while time runs, not while paused, and never once the Options set it Off.
	[Fact]
	public void AutosaveSavesOnItsTimerWhileTimeRunsAndNotWhenOff()
	{
		Start();
		Play();
		string autosave = Path.Combine(Saves(), "Autosave.sav");
		Player.Run("key Escape");
		EndAutoSaveTimer();
		// The timer has run out while paused, and two frames still produce no save.
		Player.Run("frames 2");
		Assert.False(File.Exists(autosave));
		Player.Run("key Escape");
		// The save happens once time runs again.
		Assert.True(File.Exists(autosave));

		File.Delete(autosave);
		Player.Run("key Escape");
		Player.Run("click Quit to Main Menu");
		Player.Run("click Okay");
		Player.Run("click Options");
		string[] ui = Player.Run("ui").Split('\n');
		// This is the left arrow on the line after "5 Minutes". One step left turns autosave Off.
		Click(At(ui.Skip(Array.FindIndex(ui, l => l.Trim() == "5 Minutes")).First(l => l.Contains("[button] ArrowLeft"))));
		Assert.Contains("Off", Player.Run("ui").Split('\n'));
		Player.Run("click Done");
		Play();
		EndAutoSaveTimer();
		Player.Run("frames 2");
		Assert.False(File.Exists(autosave));
	}
}
