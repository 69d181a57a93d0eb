using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// The Unity scene, built in code: the controllers, the world and UI cameras and the scene-placed UI,
// with the fields the scene set. The host and the tests start the game through Build.
public static class GameScene
{
	static readonly List<GameObject> s_Roots = new List<GameObject>();
	const int c_UILayer = 5;

	public static void Build()
	{
		Engine.Reset();
		// Unity reloads the scripts for each play; here games run one after another in one process, so the game's
		// static references to scene objects (s_Shared singletons, NGUI's current objects) are cleared as a reload would.
		foreach (Type t in typeof(GameController).Assembly.GetTypes())
			if (!t.ContainsGenericParameters)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsLiteral && !f.IsInitOnly && typeof(Object).IsAssignableFrom(f.FieldType))
						f.SetValue(null, null);
		UITooltip.Hide();
		s_Roots.Clear();

		GameController game = Add<GameController>("GameController", null);
		game.m_PlanetCore = Add<MeshRenderer>("Planet Core", null).gameObject;
		game.m_MainLight = Add<Light>("Directional Light", null);
		game.m_NumPlanetsToSpawnOnStart = 50;
		game.m_RunSpawnersOnThread = false;
		game.m_SproingFactor = 1f;

		Camera world = Add<Camera>("Main Camera", null);
		world.tag = "MainCamera";
		world.gameObject.AddComponent<UICamera>().eventReceiverMask = 1 << 0 | 1 << 9 | 1 << 11;
		CameraController cameras = world.gameObject.AddComponent<CameraController>();
		cameras.m_Camera = world;
		cameras.m_Atmosphere = Add<MeshRenderer>("Atmosphere", null).gameObject;
		cameras.m_KeyboardSpeed = -0.02f;	// a step a frame toward m_MinZoom, the nearest, while ZoomIn is held
		BackgroundController background = Add<BackgroundController>("Background", world.transform);
		background.m_GradientRender = Add<MeshRenderer>("Gradient", background.transform);

		Add<InputController>("InputController", null).m_RegisterAsGlobal = true;
		AudioController audio = Add<AudioController>("AudioController", null);
		audio.m_Entries = new List<AudioEntry>();
		foreach (FieldInfo f in typeof(AudioController).GetFields())
			if (f.Name.StartsWith("e_"))
				audio.m_Entries.Add(new AudioEntry { m_ID = (string)f.GetValue(null), m_AudioList = new List<AudioClip> { Resources.Load<AudioClip>("Audio/" + f.GetValue(null)) },
					m_MinPitch = 1, m_MaxPitch = 1 });
		MusicController music = Add<MusicController>("MusicController", null);
		foreach (FieldInfo f in typeof(MusicController).GetFields())
			if (f.FieldType == typeof(AudioClip))
				f.SetValue(music, Resources.Load<AudioClip>("Music/" + f.Name));
		Add<NotificationController>("NotificationController", null);
		Add<MissionController>("MissionController", null);
		Add<CloudController>("CloudController", null);
		Add<FishController>("FishController", null);
		Add<EffectsController>("EffectsController", null).m_Entries = new List<VisualEntry>();

		// NGUI's UI Root at the world origin, at its pixel scale (a local unit is a screen pixel from the centre), on the
		// UI layer: its camera sees and casts rays at that layer only, and the world camera leaves it out.
		Transform uiRoot = Add<Transform>("UI Root", null);
		uiRoot.localScale = Vector3.one * (2f / Screen.height);
		Camera ui = Add<Camera>("Camera", uiRoot);
		ui.orthographic = true;
		ui.orthographicSize = 1;
		ui.nearClipPlane = -10;
		ui.farClipPlane = 10;
		ui.depth = 1;
		ui.cullingMask = 1 << c_UILayer;
		world.cullingMask = ~ui.cullingMask;
		ui.gameObject.AddComponent<UICamera>();
		Transform root = ui.transform;

		UIPanel space = Add<UIPanel>("Panel_Space", root);
		space.gameObject.AddComponent<Panel_Space>();
		BoxCollider drag = space.gameObject.AddComponent<BoxCollider>();
		drag.size = new Vector3(Screen.width, Screen.height, 0);
		drag.center = new Vector3(0, 0, 1);	// behind the widgets, so that they take the clicks
		ButtonSet("Space", space.transform);

		MenuController menu = Add<MenuController>("MenuController", null);
		menu.m_PermanentSpacePanels = new List<UIPanel> { space };
		menu.m_PermanentWorldPanels = new List<UIPanel> {
			ButtonSet("Main", root), Panel<Panel_InGame>(root), Panel<Panel_PlanetInventory>(root), Panel<Panel_PlanetPopulation>(root) };
		menu.m_PauseNote = Add<UIPanel>("Pause Note", root);
		Add<UILabel>("Text", menu.m_PauseNote.transform).locTag = "Pause";
		menu.m_PropertyMarker = Add<PropertyMarker>("PropertyMarker", root);
		menu.m_PropertyMarker.m_Icon = Add<UISprite>("Icon", menu.m_PropertyMarker.transform);
		menu.m_PropertyMarker.m_Text = Add<UILabel>("Text", menu.m_PropertyMarker.transform);
		menu.m_PropertyMarker.gameObject.SetActive(false);
		Panel<Panel_MenuPause>(root).gameObject.SetActive(false);
		Panel<Panel_Notifications>(root);

		Utils.SetLayerRecursively(uiRoot, c_UILayer, -1);
		foreach (GameObject g in s_Roots)
			g.SetActive(true);
	}

	// A new object carrying T under parent; an object at the root waits inactive until the scene is complete,
	// as Unity sets the scene's fields before Awake.
	static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject g = new GameObject(name);
		if (parent)
			g.transform.SetParent(parent, false);
		else
		{
			g.SetActive(false);
			s_Roots.Add(g);
		}
		return g.GetComponent<T>() ?? g.AddComponent<T>();
	}

	static UIPanel Panel<T>(Transform parent) where T : MonoBehaviour
	{
		UIPanel panel = Add<UIPanel>(typeof(T).Name, parent);
		panel.gameObject.AddComponent<T>();
		return panel;
	}

	// A HUD bar of CoreButtons (CoreButtonSet.FetchButtonData) at the bottom of the screen.
	static UIPanel ButtonSet(string dataSet, Transform parent)
	{
		UIPanel panel = Add<UIPanel>(dataSet, parent);
		panel.transform.localPosition = new Vector3(0, 40 - Screen.height / 2, 0);
		panel.gameObject.AddComponent<UISprite>();
		panel.gameObject.AddComponent<CoreButtonSet>().m_DataSet = dataSet;
		return panel;
	}
}
