/*
 * Runs one shared game controller for the scene. It holds the current game's planets, ships,
 * planet spawners and research progress, advances the season and year each frame, and exposes most
 * of its state through static methods that read s_Shared. The front end and a new game both start
 * from GenerateWorlds, which seeds Unity's random generator from the user seed, deals planet types
 * from a card deck and creates a spawner per position. Once the home-world spawner completes, it
 * drives the "sproing" intro through global shader values, the light and the ambient occlusion
 * effect. Save writes a game block and then tagged sections, and LoadLocal reads them back while
 * the previous game's objects sit in a cache that is destroyed on success or restored when Load
 * catches an exception.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;

public class GameController : MonoBehaviour {

    /// <summary>
    /// The instance every static member reads. The constructor sets it for the first
    /// GameController, and nothing in this class clears it, so static calls need that instance to
    /// exist first.
    /// </summary>
    private static GameController s_Shared;

    /// <summary>
    /// PlayerPrefs key names. UpdateQualitySettings and UpdateAutoSaveSettings read several of
    /// them, each with its own default for a missing key.
    /// </summary>
    public static readonly string c_PrefTargetFrameRate = "TargetFrameRate";
    public static readonly string c_PrefVSyncCount = "VSyncCount";
    public static readonly string c_PrefShadowResolution = "ShadowResolution";
    public static readonly string c_PrefShadowStyle = "ShadowStyle";
    public static readonly string c_PrefAAQuality = "AntiAliasing";
    public static readonly string c_PrefMusicVolume = "MusicVolume";
    public static readonly string c_PrefSoundVolume = "SoundVolume";
    public static readonly string c_PrefAutoSaveTime = "AutoSaveTime";
    public static readonly string c_PrefCloudsEnabled = "CloudsEnabled";

    /// <summary>
    /// Both image effects are optional; every use below checks them for null first.
    /// </summary>
    public UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion m_AOFx;
    public UnityStandardAssets.ImageEffects.ColorCorrectionCurves m_ColorCorrection;
    public GameObject m_PlanetCore;
    public Light m_MainLight;

    /// <summary>
    /// Decides whether spawners generate on a thread. GenerateWorlds applies it only in the editor
    /// and forces threading on in builds, while LoadLocal applies it to loaded spawners everywhere.
    /// </summary>
    public bool m_RunSpawnersOnThread = true;
    public int m_NumPlanetsToSpawnOnStart;
    public string m_HomeworldStyle = "NewEngland";
    public int m_Years = 1;
    /// <summary>
    /// Real seconds in one game year. Update adds Time.deltaTime divided by this to m_Season, so at
    /// 3000 one quarter of the year takes 750 seconds at normal speed; zero or less stops the
    /// calendar.
    /// </summary>
    public float m_RealTimeForGameYear = 3000;
    /// <summary>
    /// Fraction of the current year, kept in the range 0 to 1 by Update. SetSeason puts winter at
    /// 0, spring at 0.25, summer at 0.5 and fall at 0.75.
    /// </summary>
    [Range(0f, 1f)] public float m_Season = 0.25f;
    /// <summary>
    /// Intro progress. Restarts set it to -0.1; UpdateSproingIntro clamps it to 0 before use, so
    /// the intro holds at its first state briefly, and a value of 1 or more means the intro is
    /// over.
    /// </summary>
    [Range(0f, 1f)] public float m_SproingFactor;
    /// <summary>
    /// Radius clamp steps built by LocalSetupIntroForPlanet from the home spawner; SetPlanetSproing
    /// interpolates between neighbouring entries.
    /// </summary>
    private List<float> m_SproingSteps;
    /// <summary>
    /// Kept apart from m_PlanetSpawners. Update watches it and, once it completes, starts the intro
    /// and releases it.
    /// </summary>
    private PlanetSpawner m_HomeWorldSpawner;
    private List<PlanetSpawner> m_PlanetSpawners;
    private List<PlanetManager> m_Planets;
    private List<Ship> m_Ships;
    private List<ResearchProgress> m_Research;
    private ResearchData m_CurrentResearch;
    /// <summary>
    /// Hold the previous game's lists while LoadLocal runs, so a failed load can put them back.
    /// </summary>
    private List<PlanetSpawner> m_CachedSpawners;
    private List<PlanetManager> m_CachedPlanets;
    private List<Ship> m_CachedShips;
    private PlanetManager m_ActivePlanet;
    private bool m_DemolitionMode;
    private bool m_DebugPostLoadInit;
    /// <summary>
    /// Last nonzero speed chosen. It survives pausing, so unpausing returns to it.
    /// </summary>
    private float m_DesiredTimeScale = 1.0f;
    private bool m_Paused = false;
    private float m_DifficultyScale;
    private float m_ShaderTime;
    private float m_AutoSaveTime = 60f; // Measured in seconds.
    /// <summary>
    /// Counts down in unscaled seconds; an autosave runs when it reaches zero.
    /// </summary>
    private float m_AutoSaveTimer;
    private string m_UserRandomSeed;
    /// <summary>
    /// Stays null until StartGame or LoadLocal sets it; Save writes whatever it holds.
    /// </summary>
    private string m_OriginalGameVersion = null;

    /// <summary>
    /// Parallel lists: entry i of m_OutlinedObjectLayers holds the layer that object i had before
    /// PrepareOutlineRendering moved it.
    /// </summary>
    private List<GameObject> m_OutlinedObjects;
    private List<int> m_OutlinedObjectLayers;

    /// <summary>
    /// Unity creates MonoBehaviours itself. The first one becomes s_Shared and builds the lists;
    /// any later one destroys itself and keeps no lists of its own.
    /// </summary>
    public GameController() {
        if (s_Shared != null) {
            UnityEngine.Object.Destroy(this);
            return;
        }
        m_Planets = new List<PlanetManager>();
        m_Ships = new List<Ship>();
        m_Research = new List<ResearchProgress>();
        m_OutlinedObjects = new List<GameObject>();
        m_OutlinedObjectLayers = new List<int>();
        s_Shared = this;
    }

    public static float RealSecondsPerGameYear {
        get { return s_Shared.m_RealTimeForGameYear; }
    }

    public static float DifficultyScale {
        get { return s_Shared.m_DifficultyScale; }
        set { s_Shared.m_DifficultyScale = value; }
    }

    /// <summary>
    /// Game data loads before anything that reads it. Quality settings need m_MainLight and
    /// s_Shared already set, and the front end is entered last.
    /// </summary>
    void Start() {
        Data.Load();
        Localize.SetDefaultLanguage();
        UpdateQualitySettings();
        UpdateAutoSaveSettings();

        EnterFrontEndLocal();
    }

    /// <summary>
    /// Reads each setting with a fallback: target frame rate and vSync fall back to -1 and shadow
    /// resolution to 2 (High in Unity's enum). Shadow style falls back to 1 (Hard shadows). The
    /// anti-aliasing value is stored halved, so a stored 2 gives 4x MSAA and a missing key gives 0,
    /// which turns it off.
    /// </summary>
    public static void UpdateQualitySettings() {
        Application.targetFrameRate = PlayerPrefs.GetInt(GameController.c_PrefTargetFrameRate, -1);
        QualitySettings.vSyncCount = PlayerPrefs.GetInt(GameController.c_PrefVSyncCount, -1);
        QualitySettings.shadowResolution = (ShadowResolution)(PlayerPrefs.GetInt(GameController.c_PrefShadowResolution, 2));
        QualitySettings.antiAliasing = PlayerPrefs.GetInt(GameController.c_PrefAAQuality) * 2;
        s_Shared.m_MainLight.shadows = (LightShadows)(PlayerPrefs.GetInt(GameController.c_PrefShadowStyle, 1));
    }

    /// <summary>
    /// The stored value is in minutes and defaults to 5. For example, 0 disables autosave, 2
    /// becomes 120 seconds and is then raised to the 300-second floor, and 10 becomes 600.
    /// </summary>
    public static void UpdateAutoSaveSettings() {
        s_Shared.m_AutoSaveTime = PlayerPrefs.GetInt(GameController.c_PrefAutoSaveTime, 5) * 60f;
        if (s_Shared.m_AutoSaveTime > 0f) {
            s_Shared.m_AutoSaveTime = Mathf.Max(s_Shared.m_AutoSaveTime, 300f);
        }
    }

    public static void EnterFrontEnd() {
        s_Shared.EnterFrontEndLocal();
    }

    /// <summary>
    /// Order matters. Effects are reset and old objects destroyed first, InitSproing puts the
    /// shader into its pre-intro state, and the seed is set before GenerateWorlds uses it. Because
    /// m_Research is emptied first, ApplyResearchToGameData here only restores each building's core
    /// recipes. The list is then refilled with one ResearchProgress per research entry after the
    /// worlds are generated.
    /// </summary>
    private void EnterFrontEndLocal() {
        CloudController.Reset();
        FishController.Reset();
        DestroyEverything();
        InitSproing();
        // Random.Range with ints excludes the upper bound, so this gives 0 to 99999998. "D8" pads
        // it to eight digits, so 42 becomes "00000042".
        SetRandomSeed(UnityEngine.Random.Range(0, 99999999).ToString("D8"));
        m_Research.Clear();
        ApplyResearchToGameData();     // Set all buildings to completed tier.
        m_PlanetCore.SetActive(true);
        GenerateWorlds();              // In front-end, just show *a* planet.
        m_Season = 0.25f;              // SPRING.
        // Fill current time research with default researches - spawn buildings that can be constructed.
        List<ResearchData> all_research = Data.GetResearch();
        for (int k = 0; k < all_research.Count; ++k) {
            m_Research.Add(new ResearchProgress(all_research[k]));
        }
        MenuController.Show(MenuController.View.FRONT_END);
        CameraController.SnapToOffset(Science.UnitX * 1.2f);
        CameraController.SetZoom(0.2f);
        InfoEventLog.ClearLog();
    }

    /// <summary>
    /// Each frame advances the calendar and intro and updates the season shader values. While a
    /// game runs it also handles speed, spawning, autosave, ship cleanup, stats and game over; in
    /// the front end it spins the background instead. It then eases colour saturation, starts the
    /// intro when the home world is ready, and updates every inactive planet offline.
    /// </summary>
    void Update() {
        TweakGroup tgPlanetEffects = Tweak.GetGroup("Planet Effects");
        StateMachine.AddGlobalTime(Time.deltaTime);

        // Update absolute time.
        if (m_RealTimeForGameYear > 0) {
            // Uses scaled deltaTime, so a time scale of 5 runs the calendar five times faster and
            // pausing stops it. For example, 0.02 s at 3000 s per year adds about 0.0000067.
            float season_delta = Time.deltaTime / m_RealTimeForGameYear;
            m_Season += season_delta;
            // At most one year wraps per frame. Subtracting 1 rather than resetting to 0 keeps the
            // overshoot, and every planet gets HandleNewYear.
            if (m_Season > 1f) {
                ++m_Years;
                --m_Season;
                for (int i = 0; i < m_Planets.Count; ++i) {
                    m_Planets[i].HandleNewYear();
                }
            }
        }

        // Update sproing.
        UpdateSproingIntro();

        // Update shader constants.
        UpdateSeasonShaders();

        // Full saturation by default. While paused, the target becomes the tweak value, and the
        // colour correction eases toward whichever target is set.
        float colour_saturation = 1f;
        if (GameIsActive()) {
            UpdateTimeScaling();
            UpdatePlanetSpawning();
            if (m_Paused) {
                colour_saturation = (float)tgPlanetEffects["Saturation On Pause"];
            }
            // Auto save.
            if (m_AutoSaveTime > 0f && Time.timeScale > 0f) {
                m_AutoSaveTimer -= Time.unscaledDeltaTime;
                if (m_AutoSaveTimer <= 0f) {
                    string ignored;
                    // TrySave logs its own failures; the message is dropped here, and the timer
                    // restarts whether or not the save worked.
                    TrySave("Autosave", out ignored);
                    m_AutoSaveTimer = m_AutoSaveTime;
                }
            }
            NotificationController.UpdateNotes(m_ActivePlanet);
            // Look for and eliminate any null ship entries.
            for (int i = 0; i < m_Ships.Count; ++i) {
                // Unity's overloaded bool test is false for destroyed objects. The first dead
                // entry found triggers one RemoveAll that clears every dead entry, and the loop
                // stops because the list has just changed.
                if (!m_Ships[i]) {
                    m_Ships.RemoveAll(x => {
                        // Run the lambda over all ships. If any are null, remove them.
                        // A cast from MonoBehavior to bool will return true if it exists,
                        // or false if it's null.
                        return !x || !x.gameObject;
                    });
                    // Since we've cleared the collection, break out of the loop.
                    // We need to reevaluate.
                    break;
                }
            }
            // Update max population for this galaxy.
            int population = 0;
            // Counts only planets that have at least one Peab, so an empty planet adds nothing to
            // the colonised count.
            int planetCount = 0;
            for (int i = 0; i < m_Planets.Count; ++i) {
                PlanetManager pm = m_Planets[i];
                if (pm == null) {
                    continue;
                }
                int local_pop = pm.GetPeabs().Count;
                population += local_pop;
                if (local_pop > 0) {
                    ++planetCount;
                }
            }
            // Peabs aboard ships count toward population, so a civilisation that lives only on
            // ships is not game over. Other creature types aboard are skipped.
            for (int i = 0; i < m_Ships.Count; ++i) {
                Ship ship = m_Ships[i];
                for (int j = 0; j < ship.m_CreaturesOnBoard.Count; ++j) {
                    if (ship.m_CreaturesOnBoard[j] is Peab) {
                        ++population;
                    }
                }
            }
            // Check for cheevos.
            SocialController.MaxOutStat(SocialController.c_Stat_OldestCiv, m_Years + m_Season);
            SocialController.MaxOutStat(SocialController.c_Stat_LargestPop, population);
            if (planetCount >= 2) {
                SocialController.GiveAchievement(SocialController.c_Cheevo_OSS);
            }
            if (planetCount >= 3) {
                SocialController.GiveAchievement(SocialController.c_Cheevo_TWC);
            }
            if (planetCount >= 10) {
                SocialController.GiveAchievement(SocialController.c_Cheevo_TiE);
            }
            if (m_Years >= 5) {
                SocialController.GiveAchievement(SocialController.c_Cheevo_FYP);
            }
            // Game over logic.
            if (population <= 0) {
                m_AutoSaveTimer = Mathf.Max(m_AutoSaveTimer, 60f);
                NotificationController.Request("GameOver");
            }
        } else {
            // Front-end branch: the background spins at a tweakable speed around a normalised
            // axis, and time scale is forced to 1 so menus run at normal speed.
            TweakGroup tgPM = Tweak.GetGroup("Planet Manager");
            Vector3 axis = (Vector3)tgPM["Front End Spin Axis"];
            float speed = (float)tgPM["Front End Spin Speed"];
            Quaternion rot = Quaternion.AngleAxis(speed * Time.deltaTime, axis.normalized);
            BackgroundController.ApplyRotation(rot);
            Time.timeScale = 1;
        }

        if (m_ColorCorrection) {
            m_ColorCorrection.saturation = Science.Delt(
              m_ColorCorrection.saturation,
              colour_saturation,
              Time.unscaledDeltaTime * (float)tgPlanetEffects["Saturation Speed"]);
            // The effect stays enabled only while saturation is below 1, so it is switched off
            // once the eased value is fully back.
            m_ColorCorrection.enabled = m_ColorCorrection.saturation < 1f;
        }

        // Handle intro steup if a homebase is ready.
        if (m_HomeWorldSpawner && m_HomeWorldSpawner.IsComplete()) {
            // Very first time the home planet is created and can go in the intro sequence.
            m_PlanetCore.SetActive(false);
            // Builds the sproing steps and sets the factor to -0.1. The immediate
            // UpdateSproingIntro pushes the starting shader values before the planet object is
            // switched on, so the planet appears already in its intro state.
            SetupIntroForPlanet(m_HomeWorldSpawner);
            UpdateSproingIntro();
            m_HomeWorldSpawner.m_Planet.gameObject.SetActive(true);
            CameraController.SetRotation(m_HomeWorldSpawner.m_Planet.GetIdealRotation());
            BackgroundController.FreezeRotation();
            Destroy(m_HomeWorldSpawner.gameObject);
            m_HomeWorldSpawner = null;
        }

        // Only planets whose GameObject is inactive get OfflineUpdate, which here means every
        // planet except the active one (see SetActivePlanet). Suppression is switched on around
        // the loop and off after it.
        AudioController.SetSuppression(true);
        for (int i = 0; i < m_Planets.Count; ++i) {
            PlanetManager planet = m_Planets[i];
            if (planet.gameObject.activeSelf) {
                continue;
            }
            planet.OfflineUpdate(Time.deltaTime);
        }
        AudioController.SetSuppression(false);

        // Debug things.
        UpdateDebugOptions();
    }

    /// <summary>
    /// The home world is m_Planets[0] throughout this class: StartGame, Save and LoadLocal all rely
    /// on that index.
    /// </summary>
    public static void SetHomeWorldName(string name) {
        if (s_Shared.m_Planets != null && s_Shared.m_Planets[0] != null) {
            s_Shared.m_Planets[0].m_PlanetName = name;
        }
    }
    public static string GetHomeWorldName() {
        return s_Shared.m_Planets[0].m_PlanetName;
    }
    /// <summary>
    /// True as soon as any planet has been registered.
    /// </summary>
    public static bool IsHomeWorldReady() {
        return s_Shared.m_Planets.Count > 0;
    }
    public static void SetupIntroForPlanet(PlanetSpawner sp) {
        s_Shared.LocalSetupIntroForPlanet(sp);
    }
    /// <summary>
    /// Builds five radius steps that dip below the planet's size and then rise past it. For
    /// example, ocean depth 0.1 and extrude height 0.05 give 0.8, 0.9, 1.05, 1.1 and 1.15.
    /// </summary>
    public void LocalSetupIntroForPlanet(PlanetSpawner sp) {
        m_SproingSteps = new List<float> {
      1f - sp.m_OceanDepth * 2.0f,
      1f - sp.m_OceanDepth,
      1f + sp.m_ExtrudeHeight,
      1f + sp.m_ExtrudeHeight * 2.0f,
      1f + sp.m_ExtrudeHeight * 3.0f,
    };

        m_ActivePlanet = sp.m_Planet;
        // A start below zero gives the intro a short hold before any visible change, since
        // UpdateSproingIntro clamps negative values to 0.
        m_SproingFactor = -0.1f;
    }

    /// <summary>
    /// Turns m_Season into two season indices and a blend value for shaders. Adding 0.75 makes
    /// index 0 spring, 1 summer, 2 fall and 3 winter. The remainder is sharpened by a factor of 50
    /// around 0.5, so the blend only moves between remainders 0.49 and 0.51. For example, season
    /// 0.3 gives index 0 with blend 0, and season 0.375 sits exactly mid-transition to summer with
    /// blend 0.5.
    /// </summary>
    public void UpdateSeasonShaders() {
        float blend_factor = (m_Season + 0.75f) % 1f;
        float blend_value = blend_factor * 4f;
        int season_1 = Mathf.FloorToInt(blend_value);
        float remainder = blend_value - season_1;
        remainder = Mathf.Clamp01((remainder - 0.5f) * 50f + 0.5f);
        int season_2 = (season_1 + 1) % 4;
        // A separate unscaled clock that wraps within 0 to 1, so shader animation keeps running
        // while the game is paused.
        m_ShaderTime += Time.unscaledDeltaTime;
        if (m_ShaderTime > 1f) {
            m_ShaderTime -= 1f;
        }

        Shader.SetGlobalFloat("_Season1", season_1);
        Shader.SetGlobalFloat("_Season2", season_2);
        Shader.SetGlobalFloat("_SeasonLerp", remainder);
        Shader.SetGlobalFloat("_SeasonRaw", m_Season);
        Shader.SetGlobalFloat("_RealTime", m_ShaderTime);
    }

    /// <summary>
    /// Resets the shader state to "before intro". A clamp of 2 disables the radius clamp, and
    /// material fade and shadows are set from the current factor. Ambient occlusion is zeroed until
    /// the intro brings it back.
    /// </summary>
    public void InitSproing() {
        TweakGroup tg = Tweak.GetGroup("Planet Effects");
        Shader.SetGlobalFloat("_PlanetSproingClamp", 2f);   // 2 = disabled until it's changed.
        Shader.SetGlobalFloat("_PlanetSproingAdd", 0f);
        SetMaterialFade(
          m_SproingFactor,
          (float)tg["Param Material Start"],
          (float)tg["Param Material End"]);
        SetShadows(
          m_SproingFactor,
          (float)tg["Param Shadows Start"],
          (float)tg["Param Shadows End"]);
        if (m_AOFx) {
            m_AOFx.m_OcclusionIntensity = 0f;
        }
    }

    /// <summary>
    /// Advances the factor by Intro Speed per scaled second, up to 1. Each effect maps the shared
    /// factor into its own 0 to 1 range through tweak start and end values, which staggers planet
    /// shape, material, objects, shadows and AO. Once the factor has sat at 1 for a frame, the
    /// early return skips all work, so clouds and fish resume only on the frame the intro finishes.
    /// </summary>
    public void UpdateSproingIntro() {
        if (!m_ActivePlanet) {
            return;
        }
        TweakGroup tg = Tweak.GetGroup("Planet Effects");

        float previous = m_SproingFactor;
        m_SproingFactor = Mathf.Min(1f, m_SproingFactor + Time.deltaTime * (float)tg["Intro Speed"]);
        if (previous == m_SproingFactor && previous >= 1f) {
            return;
        }

        float sproing = Mathf.Max(0f, m_SproingFactor);
        SetPlanetSproing(
          sproing,
          (float)tg["Param Sproing Start"],
          (float)tg["Param Sproing End"]);
        SetMaterialFade(
          sproing,
          (float)tg["Param Material Start"],
          (float)tg["Param Material End"]);
        SetObjectPop(
          sproing,
          (float)tg["Param Object Pop Start"],
          (float)tg["Param Object Pop End"]);
        SetShadows(
          sproing,
          (float)tg["Param Shadows Start"],
          (float)tg["Param Shadows End"]);
        if (m_AOFx) {
            // For example, with AO start 0.6 and end 0.9, a factor of 0.75 gives half of the
            // tweak's occlusion intensity.
            float occlusion = Mathf.Clamp01(Mathf.InverseLerp(
              (float)tg["Param AO Start"],
              (float)tg["Param AO End"],
              sproing));
            m_AOFx.m_OcclusionIntensity = (float)tg["Occlusion Intensity"] * occlusion;
        }
        if (m_SproingFactor >= 1f) {
            CloudController.Resume();
            FishController.Resume();
        }
    }

    /// <summary>
    /// Jumps straight to the final state. Passing 1 against a 0 to 0.5 range makes every effect
    /// evaluate as complete, and AO gets its full intensity; it does nothing if the intro is
    /// already over.
    /// </summary>
    public void EndSproingIntro() {
        if (m_SproingFactor >= 1f) {
            return;
        }
        TweakGroup tg = Tweak.GetGroup("Planet Effects");

        m_SproingFactor = 1f;
        SetPlanetSproing(
          1f,
          0f,
          0.5f);
        SetMaterialFade(
          1f,
          0f,
          0.5f);
        SetObjectPop(
          1f,
          0f,
          0.5f);
        SetShadows(
          1f,
          0f,
          0.5f);
        if (m_AOFx) {
            m_AOFx.m_OcclusionIntensity = (float)tg["Occlusion Intensity"];
        }
    }

    /// <summary>
    /// Scales the normalised parameter by the step count and splits it into an index and a
    /// fraction. With five steps, 0.5 gives index 2 and fraction 0.5, so the clamp is halfway
    /// between steps 2 and 3. The add term peaks at a quarter of the tweak magnitude at that
    /// midpoint. From 0.8 upward the index reaches 4 and the clamp is disabled. The list's Count is
    /// read even then, so LocalSetupIntroForPlanet must have built it first.
    /// </summary>
    void SetPlanetSproing(float inParam, float start, float end) {
        // Planet sproing models.
        // Hacky scrunch to one side and then next.
        TweakGroup tg = Tweak.GetGroup("Planet Effects");
        float sproing = Mathf.Clamp01(Mathf.InverseLerp(start, end, inParam));
        sproing *= m_SproingSteps.Count;                         // Multipler.
        int sprong = Mathf.FloorToInt(sproing);                  // Size index.
        sproing -= sprong;                        // Lerp between sizes.
        if (sprong >= m_SproingSteps.Count - 1) {               // End of an upper bound.
            Shader.SetGlobalFloat("_PlanetSproingClamp", 2f);    // Disable.
            Shader.SetGlobalFloat("_PlanetSproingAdd", 0f);
        } else {
            float sprung = m_SproingSteps[sprong];               // Get steps.
            float sprang = m_SproingSteps[sprong + 1];
            float spring = Mathf.Lerp(sprung, sprang, sproing);
            float springadd = (float)tg["Sproing Add Magnitude"] * sproing * (1f - sproing);
            Shader.SetGlobalFloat("_PlanetSproingClamp", spring);
            Shader.SetGlobalFloat("_PlanetSproingAdd", springadd);
        }
    }

    /// <summary>
    /// Coverage eases between the two tweak values. Once the fade is complete, a large negative
    /// value is written so the coverage test no longer limits anything. The direction sent is the
    /// main camera's down vector, so Camera.main must exist.
    /// </summary>
    void SetMaterialFade(float inParam, float start, float end) {
        TweakGroup tg = Tweak.GetGroup("Planet Effects");

        float fade = Mathf.Clamp01(Mathf.InverseLerp(start, end, inParam));

        float fine = Mathf.Lerp((float)tg["Material Fade Start"], (float)tg["Material Fade End"], fade);
        if (fade >= 1f) {
            fine = -999999.9f;
        }
        Shader.SetGlobalFloat("_MaterialCoverage", fine);
        Shader.SetGlobalVector("_MaterialCoverageVector", -Camera.main.transform.up);
    }

    /// <summary>
    /// Shadow strength rises from 0 to the tweak strength across this effect's range; without a
    /// main light there is nothing to set.
    /// </summary>
    void SetShadows(float inParam, float start, float end) {
        if (!m_MainLight) {
            return;
        }
        TweakGroup tg = Tweak.GetGroup("Planet Effects");
        float shadows = Mathf.Clamp01(Mathf.InverseLerp(start, end, inParam));
        m_MainLight.shadowStrength = (float)tg["Shadow Strength"] * shadows;
    }

    /// <summary>
    /// Staggers objects across the effect: object i starts at overlap*i/count and takes
    /// length_factor of the range to finish. For example, with length factor 0.5 and 4 objects,
    /// object 3 starts at 0.375, so at pop 0.625 it reaches 0.5. Mathf.InverseLerp clamps each
    /// result to 0 to 1.
    /// </summary>
    void SetObjectPop(float inParam, float start, float end) {
        TweakGroup tg = Tweak.GetGroup("Planet Effects");
        float pop = Mathf.Clamp01(Mathf.InverseLerp(start, end, inParam));

        List<WorldObject> objects = m_ActivePlanet.GetWorldObjects();
        float length_factor = (float)tg["Object Sproing Length Factor"];
        float overshoot = (float)tg["Object Sproing Overshoot"];
        float stiffness = (float)tg["Object Sproing Stiffness"];
        float overlap = 1f - length_factor;
        for (int i = 0; i < objects.Count; ++i) {
            WorldObject wo = objects[i];
            float offset_pop = pop - overlap * i / objects.Count;
            float local_pop = Mathf.InverseLerp(0f, length_factor, offset_pop);
            wo.SetSproingFactor(local_pop, overshoot, stiffness);
        }
    }

    /// <summary>
    /// Setting 0.999 rather than 1 lets the next UpdateSproingIntro step reach 1 through its normal
    /// path, applying final values and resuming clouds and fish. A value of exactly 1 would hit its
    /// early return.
    /// </summary>
    public static void SkipIntro() {
        s_Shared.m_SproingFactor = 0.999f;
    }

    /// <summary>
    /// A zero scale pauses but keeps the previous desired speed, so unpausing restores it. Because
    /// UpdateTimeScaling rebuilds Time.timeScale from these fields every active frame, both choices
    /// persist.
    /// </summary>
    public static void SetTimeScale(float scale) {
        if (scale == 0) {
            Time.timeScale = 0f;
            s_Shared.m_Paused = true;
        } else {
            Time.timeScale = scale;
            s_Shared.m_DesiredTimeScale = scale;
            s_Shared.m_Paused = false;
        }
    }

    /// <summary>
    /// Speed keys choose 1x, 2x or 5x and clear the pause; the stop key toggles it. The pause menu
    /// forces 0 without touching m_Paused, so closing the menu returns to the previous state.
    /// </summary>
    public void UpdateTimeScaling() {
        InputController ic = InputController.Shared();
        if (ic.IsJustOn(InputController.c_ActionTimeScale1)) {
            m_DesiredTimeScale = 1;
            m_Paused = false;
        } else if (ic.IsJustOn(InputController.c_ActionTimeScale2)) {
            m_DesiredTimeScale = 2;
            m_Paused = false;
        } else if (ic.IsJustOn(InputController.c_ActionTimeScale3)) {
            m_DesiredTimeScale = 5;
            m_Paused = false;
        } else if (ic.IsJustOn(InputController.c_ActionStopTime)) {
            m_Paused = !m_Paused;
        }
        Time.timeScale = m_Paused ? 0f : m_DesiredTimeScale;
        if (Panel_MenuPause.IsPaused()) {
            Time.timeScale = 0f;
        }
    }

    /// <summary>
    /// Treats m_PlanetSpawners as a queue: a completed head is destroyed and removed, and the new
    /// head is flagged to build. Spawners therefore run one at a time, in list order.
    /// </summary>
    public void UpdatePlanetSpawning() {
        if (m_PlanetSpawners == null || m_PlanetSpawners.Count <= 0) {
            return;
        }
        if (m_PlanetSpawners[0].IsComplete()) {
            Destroy(m_PlanetSpawners[0].gameObject);
            m_PlanetSpawners.RemoveAt(0);
        }
        if (m_PlanetSpawners.Count > 0) {
            m_PlanetSpawners[0].m_Recreate = true;
        }
    }

    /// <summary>
    /// The only outline method that checks s_Shared, so it is usable before the controller exists.
    /// </summary>
    public static bool OutlineRenderingRequired() {
        if (!s_Shared) {
            return false;
        }
        return s_Shared.m_OutlinedObjects.Count > 0;
    }

    /// <summary>
    /// Stores each object's current layer and then moves its hierarchy to the "Outline" layer.
    /// Entries for destroyed objects are skipped. FinalizeOutlineRendering must follow to put the
    /// layers back.
    /// </summary>
    public static void PrepareOutlineRendering() {
        int outline_layer = LayerMask.NameToLayer("Outline");
        for (int i = 0; i < s_Shared.m_OutlinedObjects.Count; ++i) {
            if (!s_Shared.m_OutlinedObjects[i]) {
                continue;
            }
            s_Shared.m_OutlinedObjectLayers[i] = s_Shared.m_OutlinedObjects[i].layer;
            Utils.SetLayerRecursively(s_Shared.m_OutlinedObjects[i].transform, outline_layer, 15);
        }
    }

    /// <summary>
    /// Restores the layers saved by PrepareOutlineRendering, index for index.
    /// </summary>
    public static void FinalizeOutlineRendering() {
        for (int i = 0; i < s_Shared.m_OutlinedObjects.Count; ++i) {
            if (!s_Shared.m_OutlinedObjects[i]) {
                continue;
            }
            Utils.SetLayerRecursively(s_Shared.m_OutlinedObjects[i].transform, s_Shared.m_OutlinedObjectLayers[i], 15);
        }
    }

    /// <summary>
    /// Adds a placeholder layer of 0 so the two lists keep the same length until
    /// PrepareOutlineRendering records the real layer. An object already present is not added
    /// twice.
    /// </summary>
    public static void HighlightObject(GameObject go) {
        if (!s_Shared.m_OutlinedObjects.Contains(go)) {
            s_Shared.m_OutlinedObjects.Add(go);
            s_Shared.m_OutlinedObjectLayers.Add(0);
        }
    }
    public static void UnHighlightObject(GameObject go) {
        if (s_Shared.m_OutlinedObjects.Contains(go)) {
            s_Shared.m_OutlinedObjects.Remove(go);
            s_Shared.m_OutlinedObjectLayers.RemoveAt(0);
        }
    }
    public static void ClearHighlights() {
        s_Shared.m_OutlinedObjects.Clear();
        s_Shared.m_OutlinedObjectLayers.Clear();
    }
    /// <summary>
    /// Adds every object without a duplicate check, with one placeholder layer per object.
    /// </summary>
    public static void HilightObjects(List<GameObject> gos) {
        s_Shared.m_OutlinedObjects.AddRange(gos);
        for (int i = 0; i < gos.Count; ++i) {
            s_Shared.m_OutlinedObjectLayers.Add(0);
        }
    }

    /// <summary>
    /// Unknown values fall through to spring along with SPRING itself.
    /// </summary>
    public static void SetSeason(Season s) {
        switch (s) {
            case Season.SPRING:
            default:
                s_Shared.m_Season = 0.25f;
                break;
            case Season.SUMMER:
                s_Shared.m_Season = 0.5f;
                break;
            case Season.FALL:
                s_Shared.m_Season = 0.75f;
                break;
            case Season.WINTER:
                s_Shared.m_Season = 0f;
                break;
        }
    }

    /// <summary>
    /// Inclusive bands of a quarter year around each season's centre; winter's band crosses the
    /// wrap at 0 and 1, so it uses OR. Neighbouring bands share boundary values such as 0.625 and
    /// 0.875.
    /// </summary>
    public static bool IsSeason(Season s) {
        switch (s) {
            case Season.SPRING:
                return (s_Shared.m_Season >= 0.125f && s_Shared.m_Season <= 0.375f);
            case Season.SUMMER:
                return (s_Shared.m_Season > 0.375f && s_Shared.m_Season <= 0.625f);
            case Season.FALL:
                return (s_Shared.m_Season >= 0.625f && s_Shared.m_Season <= 0.875f);
            case Season.WINTER:
                return (s_Shared.m_Season >= 0.875f || s_Shared.m_Season <= 0.125f); // Poor man's modulo.
        }
        return false;
    }

    /// <summary>
    /// The first matching band wins. With these bounds, 0.625 reads as summer and exactly 0.875 as
    /// winter.
    /// </summary>
    public static Season GetCurrentSeason() {
        float season = s_Shared.m_Season;
        if (season >= 0.125f && season <= 0.375f) {
            return Season.SPRING;
        } else if (season > 0.375f && season <= 0.625f) {
            return Season.SUMMER;
        } else if (season > 0.625f && season < 0.875f) {
            return Season.FALL;
        }
        return Season.WINTER;
    }

    /// <summary>
    /// Applies the same bands as GetCurrentSeason to any value and returns an English name.
    /// </summary>
    public static string GetSeasonName(float v) {
        if (v >= 0.125f && v <= 0.375f) {
            return "Spring";
        } else if (v > 0.375f && v <= 0.625f) {
            return "Summer";
        } else if (v > 0.625f && v < 0.875f) {
            return "Fall";
        }
        return "Winter";
    }

    public static float GetSeasonValue() {
        return s_Shared.m_Season;
    }

    /// <summary>
    /// Returns 1 when the shifted season is within 0.12 of the season's centre, 0 beyond 0.13, and
    /// a linear ramp between. For example, spring at season 0.2 is 0.05 away and gives 1, while
    /// 0.125 away gives 0.5. The distance is taken around the year, so winter at 0.95 counts as
    /// 0.05 away, and adding 1 before the modulo keeps offsets down to -1 from going negative.
    /// </summary>
    public static float GetSeasonBlend(Season s, float offset) {
        // Offset = how long the weather takes to lerp (+/-) around the season, radius as normalized season length.
        float season = (s_Shared.m_Season + offset + 1f) % 1f;
        float ideal = 0f;
        switch (s) {
            case Season.SPRING:
            default:
                ideal = 0.25f;
                break;
            case Season.SUMMER:
                ideal = 0.5f;
                break;
            case Season.FALL:
                ideal = 0.75f;
                break;
            case Season.WINTER:
                ideal = 0f;
                break;
        }

        float season_diff = Mathf.Abs(ideal - season);
        season_diff = Mathf.Min(season_diff, 1f - season_diff);
        const float threshold = 0.12f;
        const float safety_diff = 0.01f;
        float factor = Mathf.InverseLerp(threshold + safety_diff, threshold, season_diff);
        factor = Mathf.Clamp01(factor);
        return factor;
    }

    /// <summary>
    /// A negative centre means never. The window wraps around the year: centre 0.05 with width 0.1
    /// gives lower 0.95 and upper 0.15, so the OR test matches 0.95 to 1 and 0 to 0.15.
    /// </summary>
    public static bool CheckSeason(float center, float width) {
        if (center < 0f) {
            return false;
        }
        float season = s_Shared.m_Season;
        float lower = (center - width + 1f) % 1f;
        float upper = (center + width + 1f) % 1f;
        if (lower < upper) {
            return (season >= lower && season <= upper);
        }
        return (season <= upper || season >= lower);
    }

    public static int GetYear() {
        return s_Shared.m_Years;
    }

    public static ResearchData GetCurrentResearch() {
        return s_Shared.m_CurrentResearch;
    }

    /// <summary>
    /// Picks the first incomplete research of the given type, in data order; if every entry of that
    /// type is complete, the current research stays null.
    /// </summary>
    public static void SetCurrentResearch(ResearchData.Type type) {
        s_Shared.m_CurrentResearch = null;
        List<ResearchData> rds = Data.GetResearch();
        for (int j = 0; j < rds.Count; ++j) {
            var research_data = rds[j];
            if (research_data.m_Type != type) {
                continue;
            }
            if (IsResearchComplete(research_data)) {
                continue;
            }
            s_Shared.m_CurrentResearch = research_data;
            return;
        }
    }

    /// <summary>
    /// Counts completed entries of the type in data order and stops at the first incomplete one.
    /// For example, complete, complete, incomplete gives 2. When none remain incomplete, or none
    /// exist, it returns -1.
    /// </summary>
    public static int GetNextResearchLevelForType(ResearchData.Type type) {
        List<ResearchData> rds = Data.GetResearch();
        int level = 0;
        for (int j = 0; j < rds.Count; ++j) {
            var research_data = rds[j];
            if (research_data.m_Type != type) {
                continue;
            }
            if (IsResearchComplete(research_data)) {
                ++level;
            } else {
                return level;
            }
        }
        return -1;
    }

    /// <summary>
    /// A name with no research data counts as not complete.
    /// </summary>
    public static bool IsResearchComplete(string name) {
        ResearchData rd = Data.GetResearch(name);
        if (rd == null) {
            return false;
        }
        return IsResearchComplete(rd);
    }

    /// <summary>
    /// Matches progress entries by name and uses only the first match; no entry means not complete.
    /// </summary>
    public static bool IsResearchComplete(ResearchData rd) {
        for (int i = 0; i < s_Shared.m_Research.Count; ++i) {
            ResearchProgress progress = s_Shared.m_Research[i];
            if (progress.m_ID != rd.m_Name) {
                continue;
            }
            return (progress.m_Progress >= 1.0f);
        }
        return false;
    }

    /// <summary>
    /// Clamped, so overshoot past 1 still reports 1.
    /// </summary>
    public static float GetResearchProgress(ResearchData rd) {
        for (int i = 0; i < s_Shared.m_Research.Count; ++i) {
            ResearchProgress progress = s_Shared.m_Research[i];
            if (progress.m_ID != rd.m_Name) {
                continue;
            }
            return Mathf.Clamp01(progress.m_Progress);
        }
        return 0f;
    }

    /// <summary>
    /// Progress is added as a fraction of the required points. For example, 30 points toward a
    /// research needing 120 adds 0.25. The float cast keeps this from becoming integer division.
    /// </summary>
    public static void MakeProgressOnResearch(int science_points) {
        if (s_Shared.m_CurrentResearch == null) {
            return;
        }
        for (int i = 0; i < s_Shared.m_Research.Count; ++i) {
            ResearchProgress research = s_Shared.m_Research[i];
            if (research.m_ID != s_Shared.m_CurrentResearch.m_Name) {
                continue;
            }
            research.m_Progress += (float)science_points / s_Shared.m_CurrentResearch.m_ResearchRequired;
            // Completion re-derives all building recipes from research, clears the current
            // research so the player must pick again, and posts a localized notification.
            if (research.m_Progress >= 1.0f) {
                s_Shared.ApplyResearchToGameData();
                s_Shared.m_CurrentResearch = null;
                ResearchData data = Data.GetResearch(research.m_ID);
                if (data != null) {
                    UINotificationItem.Create(AtlasCommonNames.School, Localize.Text("Research Completed"), Localize.Text("Research Completed") + " - " + Localize.Text(data.m_Name + "_Title"));
                }
            }
            return;
        }

        // There's no current progress on this.
        ResearchProgress new_research = new ResearchProgress();
        new_research.m_ID = s_Shared.m_CurrentResearch.m_Name;
        new_research.m_Progress = (float)science_points / s_Shared.m_CurrentResearch.m_ResearchRequired;
        s_Shared.m_Research.Add(new_research);
    }

    public static List<Ship> GetShips() {
        return s_Shared.m_Ships;
    }

    /// <summary>
    /// Matches a route in either direction, so a ship from b to a is found for a to b.
    /// </summary>
    public static Ship FindShipRoute(PlanetManager a, PlanetManager b, Ship.Type type) {
        for (int i = 0; i < s_Shared.m_Ships.Count; ++i) {
            Ship ship = s_Shared.m_Ships[i];
            if (ship.m_Type != type) {
                continue;
            }
            if ((ship.m_HomePlanet == a && ship.m_TargetPlanet == b) ||
                (ship.m_HomePlanet == b && ship.m_TargetPlanet == a)) {
                return ship;
            }
        }
        return null;
    }

    /// <summary>
    /// Registers the new ship, so callers must not register it again.
    /// </summary>
    public static Ship SpawnShipOnRoute(PlanetManager a, PlanetManager b, Ship.Type type) {
        Ship new_freighter = Ship.Spawn();
        new_freighter.m_HomePlanet = a;
        new_freighter.m_TargetPlanet = b;
        new_freighter.m_Type = type;
        s_Shared.m_Ships.Add(new_freighter);
        return new_freighter;
    }

    public static void RegisterShip(Ship ship) {
        s_Shared.m_Ships.Add(ship);
    }

    public static void UnregisterShip(Ship ship) {
        s_Shared.m_Ships.Remove(ship);
    }

    /// <summary>
    /// True only while an invasion ship lists this planet as its target.
    /// </summary>
    public static bool IsPlanetBeingInvaded(PlanetManager pm) {
        if (pm == null) {
            return false;
        }
        for (int i = 0; i < s_Shared.m_Ships.Count; ++i) {
            Ship ship = s_Shared.m_Ships[i];
            if (ship.m_Type != Ship.Type.INVASION) {
                continue;
            }
            if (ship.m_TargetPlanet == pm) {
                return true;
            }
        }
        return false;
    }

    public static List<PlanetManager> GetPlanets() {
        return s_Shared.m_Planets;
    }

    /// <summary>
    /// Registration order fixes the save index returned by GetSaveIndex, and the first planet
    /// registered is the home world.
    /// </summary>
    public static void RegisterPlanet(PlanetManager planet) {
        if (!planet) {
            Debug.LogError("Tried to register a non-existent planet. Why is that?");
            return;
        }
        s_Shared.m_Planets.Add(planet);
    }

    /// <summary>
    /// Only the active planet's GameObject stays enabled; the previous one is disabled, which moves
    /// it onto Update's OfflineUpdate loop.
    /// </summary>
    public static void SetActivePlanet(PlanetManager planet) {
        if (planet == s_Shared.m_ActivePlanet) {
            return;
        }
        if (s_Shared.m_ActivePlanet) {
            s_Shared.m_ActivePlanet.gameObject.SetActive(false);
        }
        s_Shared.m_ActivePlanet = planet;
        if (s_Shared.m_ActivePlanet) {
            s_Shared.m_ActivePlanet.gameObject.SetActive(true);
        }
    }

    public static PlanetManager GetActivePlanet() {
        return s_Shared.m_ActivePlanet;
    }

    public static bool IsActivePlanet(PlanetManager planet) {
        return (planet == s_Shared.m_ActivePlanet);
    }

    public static int GetUniversalPopulation() {
        int total = 0;
        for (int i = 0; i < s_Shared.m_Planets.Count; ++i) {
            PlanetManager planet = s_Shared.m_Planets[i];
            if (planet != null) {
                total += planet.GetPeabs().Count;
            }
        }
        return total;
    }

    public static int GetNumColonizedWorlds() {
        int total = 0;
        for (int i = 0; i < s_Shared.m_Planets.Count; ++i) {
            PlanetManager planet = s_Shared.m_Planets[i];
            if (planet == null) {
                continue;
            }
            if (planet.GetPeabs().Count > 0) {
                ++total;
            }
        }
        return total;
    }

    /// <summary>
    /// Counts ships reporting OnTradeMission, skipping destroyed entries.
    /// </summary>
    public static int GetNumTradeRoutes() {
        int total = 0;
        for (int i = 0; i < s_Shared.m_Ships.Count; ++i) {
            Ship ship = s_Shared.m_Ships[i];
            if (ship == null) {
                continue;
            }
            if (ship.OnTradeMission()) {
                ++total;
            }
        }
        return total;
    }

    /// <summary>
    /// Turning on shows the marker with the demolish icon. Turning off hides it only if the mode
    /// was on, so repeated off calls leave the marker alone.
    /// </summary>
    public static void SetDemolitionMode(bool on) {
        PropertyMarker pm = MenuController.GetPropertyMarker();
        if (on) {
            pm.gameObject.SetActive(true);
            pm.SetIcon(AtlasCommonNames.Demolish);
        } else if (s_Shared.m_DemolitionMode) {
            pm.gameObject.SetActive(false);
        }
        s_Shared.m_DemolitionMode = on;
    }

    public static bool IsInDemolitionMode() {
        return s_Shared.m_DemolitionMode;
    }

    /// <summary>
    /// Expects the front-end world to exist already: m_Ships[0] is the starting ship, m_Planets[0]
    /// the home world, and m_PlanetSpawners the other planets. Settings scale the ship's cargo,
    /// crew, universe size and troll count before the intro camera and world view start.
    /// </summary>
    public static void StartGame(
      string first_world_name, int supply_level, int peab_level, int hostility_level,
      int universe_size, float difficulty) {
        TweakGroup tg = Tweak.GetGroup("Planet Manager");

        SetTimeScale(1f);                                                            // Ensure this is happening at regular speed.

        // Trimmed first, so a name of only spaces counts as empty and gets a generated name.
        first_world_name = first_world_name.Trim();
        DifficultyScale = difficulty;
        s_Shared.m_Years = 1;
        s_Shared.m_OriginalGameVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        s_Shared.m_AutoSaveTimer = s_Shared.m_AutoSaveTime;
        if (string.IsNullOrEmpty(first_world_name)) {
            first_world_name = NameGen.GetPlanetName();
        }
        SetHomeWorldName(first_world_name);
        NotificationController.Reset();
        MissionController.Reset();

        // Starting Ship: dependent upon settings.
        Ship ship = s_Shared.m_Ships[0];
        // Supply level scales the cargo: level 2 gives 600 food and 300 energy.
        ship.m_Inventory.Add(UnityEngine.Resource.FOOD, 300 + 150 * supply_level);
        ship.m_Inventory.Add(UnityEngine.Resource.ENERGY, 100 + 100 * supply_level);
        float ship_first_boarding_age = 38f;

        // Strawn in shippies onto ship.
        CreatureData peab_data = Data.GetCreature("Peab");
        // Peab level 2 gives 10 crew. Ages step down from 38, so with 7 crew the first is 38 and
        // the last about 5.4. Only those that are adults get tools. Each spawns within 0.1 of the
        // ship before embarking.
        int initialPeabCount = (4 + peab_level * 3);

        for (int i = 0; i < initialPeabCount; ++i) {
            Peab peab = Creature.SpawnFromDataType(peab_data, null, Rando.Rng.OnUnitSphere() * 0.1f + ship.transform.localPosition) as Peab;
            if (peab == null) {
                continue;
            }
            peab.m_Age = ship_first_boarding_age * (1f - (float)i / initialPeabCount);
            if (peab.IsAdult()) {
                peab.m_Toolness = 1;
            }
            peab.Embark(ship);
        }

        // Universe options.
        int maximum_worlds;
        // Caps the number of non-home spawners; any value outside 0 to 2 gives 50.
        switch (universe_size) {
            case 0: maximum_worlds = 8; break;
            case 1: maximum_worlds = 12; break;
            case 2: maximum_worlds = 25; break;
            case 3:
            default:
                maximum_worlds = 50;
                break;
        }

        // Destroy over-maximum number of planet spawners.
        for (int i = maximum_worlds; i < s_Shared.m_PlanetSpawners.Count; ++i) {
            // DestroyImmediate is used because Destroy is deferred. The RemoveAll below tests
            // Unity's null, which turns true for these spawners only once they are actually
            // destroyed.
            DestroyImmediate(s_Shared.m_PlanetSpawners[i].gameObject);
        }
        s_Shared.m_PlanetSpawners.RemoveAll(x => {
            // Run the lambda over all spawners. If any are null, remove them.
            // A cast from MonoBehavior to bool will return true if it exists,
            // or false if it's null.
            return !x || !x.gameObject;
        });

        // HOSTILITY NOW CONTROLS NUMBER OF TROLLS.
        float troll_percent;
        switch (hostility_level) {
            case 0: troll_percent = 0.0f; break;
            case 1: troll_percent = 0.1f; break;
            case 2: troll_percent = 0.2f; break;
            case 3:
            default:
                troll_percent = 0.333f;
                break;
        }

        // Pick a bunch of planets and add trolls to them.
        int troll_planets = (int)(s_Shared.m_PlanetSpawners.Count * troll_percent);
        int skip = 0;
        for (int i = 0; i < troll_planets; ++i) {
            // Walk ahead a random amount of planets and skip ones already infested.
            for (int j = UnityEngine.Random.Range(1, s_Shared.m_PlanetSpawners.Count); j > 0; --j) {
                skip = (skip + 1) % s_Shared.m_PlanetSpawners.Count;
                if (s_Shared.m_PlanetSpawners[skip].m_NumTrolls > 0) {
                    j += 1; // Don't count already-trolled planets against us.
                }
            }
            s_Shared.m_PlanetSpawners[skip].m_NumTrolls = 10;
        }

        // Prepare and start ship intro sequence.
        PlanetManager first_world = s_Shared.m_Planets[0];
        Vector3 intro = ship.m_LandingPos;
        Vector3 intro_vec = (Vector3)(tg["Ship Intro Vec"]);
        intro_vec.Normalize();
        ship.transform.localRotation *= Quaternion.AngleAxis(150f, Vector3.up);
        Quaternion rot = Quaternion.FromToRotation(intro, intro_vec);
        Quaternion start_rot = rot * first_world.transform.localRotation;
        // The planet's start rotation looks along the negative landing position with the crash
        // direction as up, then adds the tweak roll and pitch before LerpToRotation eases into it.
        start_rot = Quaternion.LookRotation(-ship.m_LandingPos.normalized, ship.m_CrashDir.normalized);
        start_rot *= Quaternion.AngleAxis((float)tg["Ship Intro Roll"], Science.UnitZ);
        start_rot *= Quaternion.AngleAxis((float)tg["Ship Intro Pitch"], Science.UnitX);
        first_world.LerpToRotation(start_rot, Vector3.zero, 0.2f, 0f);

        // Runs after planets and trolls are set; the UI is relocalized before the world view is
        // shown.
        Panel_Space.Shared().CreateAll();

        MenuController.Relocalize();
        MenuController.Show(MenuController.View.WORLD);
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame. Replacing the lists at once drops every stale
    /// reference, so nothing below sees objects waiting to be destroyed. The home-world spawner is
    /// not touched here.
    /// </summary>
    public void DestroyEverything() {
        CloudController.Reset();
        FishController.Reset();
        if (m_Planets != null) {
            for (int i = 0; i < m_Planets.Count; ++i) {
                Destroy(m_Planets[i].gameObject);
            }
        }
        if (m_PlanetSpawners != null) {
            for (int i = 0; i < m_PlanetSpawners.Count; ++i) {
                if (m_PlanetSpawners[i] && m_PlanetSpawners[i].gameObject) {
                    Destroy(m_PlanetSpawners[i].gameObject);
                }
            }
        }
        if (m_Ships != null) {
            for (int i = 0; i < m_Ships.Count; ++i) {
                if (m_Ships[i] && m_Ships[i].gameObject) {
                    Destroy(m_Ships[i].gameObject);
                }
            }
        }
        m_PlanetSpawners = new List<PlanetSpawner>();
        m_Planets = new List<PlanetManager>();
        m_Ships = new List<Ship>();
    }

    /// <summary>
    /// Moves list references aside without copying or destroying anything, so the old objects stay
    /// in the scene. UncacheEverything or DestroyCache must follow; a second call before either
    /// would replace the cached lists.
    /// </summary>
    public void CacheEverything() {
        m_CachedPlanets = m_Planets;
        m_CachedSpawners = m_PlanetSpawners;
        m_CachedShips = m_Ships;
        m_PlanetSpawners = new List<PlanetSpawner>();
        m_Planets = new List<PlanetManager>();
        m_Ships = new List<Ship>();
    }

    /// <summary>
    /// Puts the cached lists back and clears the cache fields; any lists filled since
    /// CacheEverything are replaced.
    /// </summary>
    public void UncacheEverything() {
        m_Planets = m_CachedPlanets;
        m_PlanetSpawners = m_CachedSpawners;
        m_Ships = m_CachedShips;
        m_CachedPlanets = null;
        m_CachedSpawners = null;
        m_CachedShips = null;
    }

    /// <summary>
    /// Destroys the previous game's objects once a load has succeeded.
    /// </summary>
    public void DestroyCache() {
        if (m_CachedPlanets != null) {
            for (int i = 0; i < m_CachedPlanets.Count; ++i) {
                if (m_CachedPlanets[i] && m_CachedPlanets[i].gameObject) {
                    Destroy(m_CachedPlanets[i].gameObject);
                }
            }
        }
        if (m_CachedSpawners != null) {
            for (int i = 0; i < m_CachedSpawners.Count; ++i) {
                if (m_CachedSpawners[i] && m_CachedSpawners[i].gameObject) {
                    Destroy(m_CachedSpawners[i].gameObject);
                }
            }
        }
        if (m_CachedShips != null) {
            for (int i = 0; i < m_CachedShips.Count; ++i) {
                if (m_CachedShips[i] && m_CachedShips[i].gameObject) {
                    Destroy(m_CachedShips[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Seeds Unity's generator from the seed string's hash, so positions, card draws and map seeds
    /// follow from the seed and the data. Only the sign of m_NumPlanetsToSpawnOnStart matters here:
    /// zero or less leaves no spawners at all, while any positive value lays out 50 positions.
    /// </summary>
    public void GenerateWorlds() {
        m_PlanetSpawners = new List<PlanetSpawner>();

        if (m_NumPlanetsToSpawnOnStart <= 0) {
            return;
        }

        UnityEngine.Random.InitState(GetRandomSeedAsInt());

        // Really simple patterned distribution.
        List<Vector3> starts = GenerateSpawnPositions(50);

        // Create a deck of planets off the card counts.
        List<PlanetData> all_planets = Data.GetPlanets();
        // Each planet type appears m_SpawnCardCount times. For example, types A with 3 cards and B
        // with 1 give a deck of A, A, A, B.
        List<PlanetData> planet_deck = new List<PlanetData>();
        for (int i = 0; i < all_planets.Count; ++i) {
            PlanetData planet = all_planets[i];
            for (int j = 0; j < planet.m_SpawnCardCount; ++j) {
                planet_deck.Add(planet);
            }
        }

        // Draw a card from the deck to spawn a planet type.
        List<PlanetData> planet_hand = new List<PlanetData>();
        for (int i = 0; i < starts.Count; ++i) {
            bool is_first_world = i == 0;

            PlanetData specific_planet_data;
            if (is_first_world) {
                specific_planet_data = Data.GetPlanet(m_HomeworldStyle);
            } else {
                // Draws without replacement until the hand is empty, then refills it with the
                // whole deck, so every type appears in proportion to its cards within each pass.
                if (planet_hand.Count <= 0) {
                    planet_hand.AddRange(planet_deck);
                }
                // Draw a random card from the deck.
                int drawnCard = UnityEngine.Random.Range(0, planet_hand.Count);
                specific_planet_data = planet_hand[drawnCard];
                // Pull the card off, so that another planet of this type is less likely to be drawn.
                planet_hand.RemoveAt(drawnCard);
            }

            // Spawn the planet.
            uint map_seed = (uint)(UnityEngine.Random.Range(0, 99999999));
            PlanetSpawner planet_spawner = PlanetSpawner.SpawnWithStyle(
              specific_planet_data, starts[i], map_seed, is_first_world);
            planet_spawner.m_PlanetName = NameGen.GetPlanetName();
            planet_spawner.m_RunThreaded = Application.isEditor ? m_RunSpawnersOnThread : true;
            planet_spawner.m_CreateOnStart = false;
            // The home-world spawner builds at once but stays disabled, and Update reveals it
            // through the intro. The others wait in the queue for UpdatePlanetSpawning.
            if (is_first_world) {
                m_HomeWorldSpawner = planet_spawner;
                planet_spawner.m_CreateOnStart = true;
                planet_spawner.m_SpawnDisabled = true;
            } else {
                m_PlanetSpawners.Add(planet_spawner);
            }
        }

        // Only the first queued NewEngland planet gets a moon and only the first Desert planet
        // gets rings; the home world is not in this list, so it never gets either here.
        var newEngland = Data.GetPlanet("NewEngland");
        if (newEngland != null) {
            for (int i = 0; i < m_PlanetSpawners.Count; ++i) {
                if (m_PlanetSpawners[i].m_PlanetData == newEngland) {
                    m_PlanetSpawners[i].m_HasMoon = true;
                    break;
                }
            }
        }

        var desert = Data.GetPlanet("Desert");
        if (desert != null) {
            for (int i = 0; i < m_PlanetSpawners.Count; ++i) {
                if (m_PlanetSpawners[i].m_PlanetData == desert) {
                    m_PlanetSpawners[i].m_HasRings = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// For 50 points, width is 7*2 = 14, giving 196 jittered grid points centred near the origin
    /// plus the origin itself. Pairs closer than 0.25 are pushed to 0.275 apart, for up to 100
    /// passes or until a pass moves nothing. Points are sorted by m_Score, the first count are
    /// kept, and they are scaled by 35.
    /// </summary>
    public List<Vector3> GenerateSpawnPositions(int count) {
        // Town spawn system:
        // Make a square-ish block of spawn points one larger than we need in all directions.
        // Jitter them.
        // Nudge after them if they're too close.
        // Re-sort to acheive our count.
        var arr = new List<RankedPosition>();
        int width = (int)(Mathf.Sqrt(count)) * 2;
        arr.Add(new RankedPosition(Vector3.zero));
        for (int i = 0; i < width * width; ++i) {
            float x = (i % width) - (width / 2);
            float y = (i / width) - (width / 2);
            float xj = x + UnityEngine.Random.Range(-0.5f, 0.5f);
            float yj = y + UnityEngine.Random.Range(-0.5f, 0.5f);
            arr.Add(new RankedPosition(new Vector3(xj, yj, 0)));
        }
        bool unstable = true;
        const float minDistSquared = 0.25f * 0.25f;
        for (int iter = 0; iter < 100 && unstable; ++iter) {
            unstable = false;
            for (int i = 0; i < arr.Count; ++i) {
                for (int u = i + 1; u < arr.Count; ++u) {
                    Vector3 diff = arr[i].m_Pos - arr[u].m_Pos;
                    float sqrMag = diff.sqrMagnitude;
                    if (sqrMag >= minDistSquared) {
                        continue;
                    }
                    // Coincident points would normalise to zero, so they are pushed apart along
                    // the x axis instead.
                    if (sqrMag < 0.000001f) {
                        diff = Vector3.right;
                    }
                    diff = diff.normalized * (Mathf.Sqrt(minDistSquared) * 0.55f);
                    var avg = (arr[i].m_Pos + arr[u].m_Pos) * 0.5f;
                    // The origin point never moves; only its partner is pushed, to twice the
                    // offset from the pair's midpoint.
                    if (i == 0) {
                        arr[u].m_Pos = avg - diff * 2.0f;
                        arr[u].m_Score = (arr[u].m_Pos).magnitude;
                    } else {
                        arr[i].m_Pos = avg + diff;
                        arr[i].m_Score = (arr[i].m_Pos).magnitude;
                        arr[u].m_Pos = avg - diff;
                        arr[u].m_Score = (arr[u].m_Pos).magnitude;
                    }
                }
            }
        }

        // Sort:
        arr.Sort((x,y) => { return x.m_Score.CompareTo(y.m_Score); } );

        var ret = new List<Vector3>();
        const float universe_size = 35f;
        for (int i = 0; i < count; ++i) {
            ret.Add(arr[i].m_Pos * universe_size);
        }
        return ret;
    }

    /// <summary>
    /// Rebuilds every building's working recipes from copies of its core recipes, then applies each
    /// completed research to its related building in m_Research order. Starting from core each time
    /// keeps repeated calls from stacking modifications. Two completed researches for one building
    /// both apply, the second on top of the first.
    /// </summary>
    public void ApplyResearchToGameData() {
        // First reset all buildings to ground state.
        List<BuildingData> buildings = Data.GetBuildings();
        for (int i = 0; i < buildings.Count; ++i) {
            BuildingData bd = buildings[i];
            bd.m_WorkingRecipes = new List<RecipeData>();
            for (int j = 0; j < bd.m_CoreRecipes.Count; ++j) {
                bd.m_WorkingRecipes.Add(new RecipeData(bd.m_CoreRecipes[j]));
            }
        }

        for (int i = 0; i < m_Research.Count; ++i) {
            if (m_Research[i].m_Progress < 1.0f) {
                continue;
            }
            ResearchData data = Data.GetResearch(m_Research[i].m_ID);
            if (data == null) {
                continue;
            }
            BuildingData building = Data.GetBuilding(data.m_RelatedBuilding);
            if (building == null) {
                continue;
            }
            List<RecipeData> old_recipes = building.m_WorkingRecipes;
            building.m_WorkingRecipes = new List<RecipeData>();
            for (int j = 0; j < old_recipes.Count; ++j) {
                RecipeData rd = new RecipeData(old_recipes[j]);
                data.ModifyRecipe(rd);
                building.m_WorkingRecipes.Add(rd);
            }
        }
    }

    /// <summary>
    /// A game counts as active whenever the menu is not in front-end view.
    /// </summary>
    public static bool GameIsActive() {
        return !MenuController.InViewMode(MenuController.View.FRONT_END);
    }

    public static bool IntroIsComplete() {
        return s_Shared.m_SproingFactor >= 1f;
    }

    /// <summary>
    /// The homeworld style is reset on every call. If the seed text contains a planet's name, that
    /// style is used, and the last match in data order wins. An empty seed gets a fixed fallback
    /// string and keeps the reset style.
    /// </summary>
    public static void SetRandomSeed(string v) {
        // Start new game based on specified random seed.
        s_Shared.m_HomeworldStyle = "HomeWorld"; // Spin the wheel.
        if (string.IsNullOrEmpty(v)) {
            s_Shared.m_UserRandomSeed = "9001";
            return;
        }
        List<PlanetData> planets = Data.GetPlanets();
        for (int i = 0; i < planets.Count; ++i) {
            if (v.Contains(planets[i].m_Name)) {
                // The user is embedded a homeworld style!
                s_Shared.m_HomeworldStyle = planets[i].m_Name;
            }
        }
        s_Shared.m_UserRandomSeed = v;
    }

    public static string GetRandomSeed() {
        return s_Shared.m_UserRandomSeed;
    }

    /// <summary>
    /// GenerateWorlds feeds this hash to Random.InitState.
    /// </summary>
    public static int GetRandomSeedAsInt() {
        return s_Shared.m_UserRandomSeed.GetHashCode();
    }

    /// <summary>
    /// Shows the planet core again, then rebuilds everything from the new seed; the home-world
    /// spawner is destroyed separately because DestroyEverything does not include it.
    /// </summary>
    public static void ResetWithNewSeed(string v) {
        s_Shared.m_PlanetCore.SetActive(true);
        SetRandomSeed(v);

        //  Nuke all visible planets and respawn with new seed.
        s_Shared.DestroyEverything();
        if (s_Shared.m_HomeWorldSpawner != null) {
            Destroy(s_Shared.m_HomeWorldSpawner.gameObject);
        }
        s_Shared.GenerateWorlds();
    }

    /// <summary>
    /// With debug keys on, pressing right arrow resets effects and replays the intro on the active
    /// planet. Holding it keeps the factor at -0.1, which holds the intro at its start until
    /// release.
    /// </summary>
    void UpdateDebugOptions() {
        if (DebugController.EnableDebugKeys) {
            if (Input.GetKeyDown(KeyCode.RightArrow)) {
                // Immediately replay the intro.
                CloudController.Reset();
                FishController.Reset();
                m_SproingFactor = -0.1f; // Trigger re-sproing.
                InitSproing();
                m_ActivePlanet.ReplayIntro();
            } else if (Input.GetKey(KeyCode.RightArrow)) {
                // Continually hold the sproing until you let go.
                m_SproingFactor = -0.1f; // Trigger re-sproing.
            }
        }
    }

    /// <summary>
    /// The index in m_Planets. LoadLocal adds planets in saved order, so an index saved here finds
    /// the same planet after loading.
    /// </summary>
    public static int GetSaveIndex(PlanetManager pm) {
        if (pm == null) {
            return -1;
        }
        return s_Shared.m_Planets.IndexOf(pm);
    }

    /// <summary>
    /// Logs an error outside the post-load window but still answers, returning null for
    /// out-of-range indices.
    /// </summary>
    public static PlanetManager GetPlanetFromSaveIndex(int index) {
        if (!s_Shared.m_DebugPostLoadInit) {
            Debug.LogError("Calling GetPlanetFromSaveIndex when we're not in PostLoadInit. This data might not be correct yet!");
        }
        if (index < 0 || index >= s_Shared.m_Planets.Count) {
            return null;
        }
        return s_Shared.m_Planets[index];
    }

    /// <summary>
    /// Any exception from Save is caught. The user gets a localized apology with the log path, and
    /// error.log in the save directory receives the time, file name, message and trace; a failure
    /// to write that log is only logged. Returns false on failure.
    /// </summary>
    public static bool TrySave(string file_name, out string error_message) {
        bool success = true;
        error_message = null;
        try {
            s_Shared.Save(file_name);
        } catch (System.Exception e) { 
            // Something bad happened, write error log!
            try {
                string error_log_path = System.IO.Path.Combine(SaveFile.SaveFileDirectory(), "error.log");
                error_message = Localize.Text("Error Apology") + "\n" + error_log_path;
                string error_log_data = "Error while saving.\n";
                error_log_data += DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + "\n";
                error_log_data += "File: " + file_name + "\n";
                error_log_data += "Error message: " + e.Message + "\n";
                error_log_data += "Trace: " + e.StackTrace;
                System.IO.File.WriteAllText(error_log_path, error_log_data);
            } catch(System.Exception write_exception) {
                Debug.Log(write_exception.Message);
            }
            success = false;
            Debug.Log(e);
        }
        return success;
    }

    /// <summary>
    /// The layout must match LoadLocal. General values come first, then the other controllers, then
    /// tagged Research, Planets, Ships and PlanetSpawners sections. The file is written to
    /// &lt;file_name&gt;.sav in the save directory.
    /// </summary>
    public void Save(string file_name) {
        SaveFile save_file = new SaveFile();
        SavePropertyBlock game_block = save_file.StartPropertyBlock("GameCon");

        // Collect stats.
        int total_pop = 0; // Bit uglier than placement below because of GetPeabs function.
        for (int i = 0; i < m_Planets.Count; ++i) {
            if (!m_Planets[i]) {
                continue;
            }
            total_pop += m_Planets[i].GetPeabs().Count;
        }

        // GameController general info.
        game_block.SaveInt("SaveVersion", 2); // VERSION 2: Research, StarSystems.
        game_block.SaveString("OriginalGameVersion", m_OriginalGameVersion); // For checking save version. (NON-SAVE)
        game_block.SaveString("CurrentGameVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        game_block.SaveString("RandSeed", m_UserRandomSeed);                // Generate Map.
        game_block.SaveFloat("Season", m_Season);
        game_block.SaveFloat("DifficultyScale", m_DifficultyScale);
        game_block.SaveInt("Years", m_Years);
        game_block.SaveInt("Population", total_pop);                        // For load menu. (NON-SAVE)
        game_block.SaveString("Home World", m_Planets[0].m_PlanetName);  // For load menu. (NON-SAVE)

        // Other controllers.
        DebugController.Save(save_file, game_block);
        MissionController.Save(save_file, game_block);
        NotificationController.Save(save_file, game_block);

        // Research data.
        game_block.StartTag("Research");
        // Research is stored as a count followed by the hash of each name and its progress.
        // LoadLocal maps each hash back through Data.GetResearch and drops entries it cannot find.
        save_file.m_Writer.Write(m_Research.Count);
        for (int i = 0; i < m_Research.Count; ++i) {
            save_file.m_Writer.Write(m_Research[i].m_ID.GetHashCode());
            save_file.m_Writer.Write(m_Research[i].m_Progress);
        }
        game_block.EndTag();

        // Planets.
        game_block.StartTag("Planets");
        for (int i = 0; i < m_Planets.Count; ++i) {
            m_Planets[i].Save(save_file);
        }
        game_block.EndTag();

        // Ships.
        game_block.StartTag("Ships");
        for (int i = 0; i < m_Ships.Count; ++i) {
            // Each ship gets its own property block, which LoadLocal reads back as a list and
            // hands to Building.Load.
            SavePropertyBlock block = save_file.StartPropertyBlock("Ship");
            m_Ships[i].Save(block);
            save_file.FinishPropertyBlock(block);
        }
        game_block.EndTag();

        // Planet Spawns.
        game_block.StartTag("PlanetSpawners");
        // Spawners for destroyed objects are skipped, so a loaded game has only the live ones.
        for (int i = 0; i < m_PlanetSpawners.Count; ++i) {
            if (!m_PlanetSpawners[i]) {
                continue;
            }
            m_PlanetSpawners[i].Save(save_file);
        }
        game_block.EndTag();

        save_file.FinishPropertyBlock(game_block);
        string save_path = System.IO.Path.Combine(SaveFile.SaveFileDirectory(), file_name + ".sav");
        save_file.WriteToFile(save_path);
    }

    /// <summary>
    /// On any exception the cached previous game is restored before the error log is written, and
    /// the call returns false.
    /// </summary>
    public static bool Load(string file_path, out string error_message) {
        error_message = null;
        bool success = true;
        try {
            s_Shared.LoadLocal(file_path);
        } catch (System.Exception e) {
            success = false;
            s_Shared.UncacheEverything();
            // Something bad happened, write error log!
            try {
                string error_log_path = System.IO.Path.Combine(SaveFile.SaveFileDirectory(), "error.log");
                error_message = Localize.Text("Error Apology") + "\n" + error_log_path;
                string error_log_data = "Error while saving.\n";
                error_log_data += DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + "\n";
                error_log_data += "File: " + file_path + "\n";
                error_log_data += "Error message: " + e.Message + "\n";
                error_log_data += "Trace: " + e.StackTrace;
                System.IO.File.WriteAllText(error_log_path, error_log_data);
            } catch (System.Exception write_exception) {
                Debug.Log(write_exception.Message);
            }
        }
        return success;
    }

    /// <summary>
    /// The live lists are cached first, so an exception anywhere below lets Load restore them. The
    /// pending home-world spawner is destroyed and the intro forced to its end. Data is then read
    /// in the order Save wrote it, and the old objects are destroyed only as the last step.
    /// </summary>
    public void LoadLocal(string file_path) {
        CacheEverything();
        if (m_HomeWorldSpawner != null) {
            Destroy(m_HomeWorldSpawner.gameObject);
            m_HomeWorldSpawner = null;
        }
        EndSproingIntro();
        SaveFile save_file = new SaveFile(file_path);

        // Read all the game save data.
        SavePropertyBlock game_block = save_file.ReadPropertyBlock(0);
        m_Season = game_block.LoadFloat("Season");
        m_Years = game_block.LoadInt("Years");
        m_UserRandomSeed = game_block.LoadString("RandSeed");
        m_DifficultyScale = game_block.LoadFloat("DifficultyScale");
        m_OriginalGameVersion = game_block.LoadString("OriginalGameVersion", "Paleolithic"); // 'Paleolithic' is Version '0'. These old saves are weird.
        Debug.Log("Loading: Original game version - " + m_OriginalGameVersion);
        Debug.Log("Loading: Current game version  - " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

        // Other controllers.
        NotificationController.Load(save_file, game_block);
        DebugController.Load(save_file, game_block);
        MissionController.Load(save_file, game_block);

        // Research data.
        if (game_block.GoToHashedPosition("Research") >= 0) {
            m_Research.Clear();
            int count = save_file.m_Reader.ReadInt32();
            for (int i = 0; i < count; ++i) {
                ResearchProgress progress = new ResearchProgress();
                int hash = save_file.m_Reader.ReadInt32();
                float progress_pct = save_file.m_Reader.ReadSingle();
                ResearchData rd = Data.GetResearch(hash);
                if (rd != null) {
                    // Attach to data if nonnull.
                    progress.m_ID = rd.m_Name;
                    progress.m_Progress = progress_pct;
                    m_Research.Add(progress);
                }
            }
        }
        // Runs before planets load, so building recipes already reflect the loaded research.
        ApplyResearchToGameData();

        // Planets.
        List<SavePropertyBlock> planet_blocks = game_block.LoadPropertyBlockList("Planets");
        for (int i = 0; i < planet_blocks.Count; ++i) {
            PlanetManager pm = PlanetManager.Load(planet_blocks[i]);
            // Loaded planets start inactive; SetActivePlanet below enables only the home world.
            pm.gameObject.SetActive(false);
            m_Planets.Add(pm);
        }

        // Ships.
        List<SavePropertyBlock> ship_blocks = game_block.LoadPropertyBlockList("Ships");
        for (int i = 0; i < ship_blocks.Count; ++i) {
            Ship ship = Building.Load(null, ship_blocks[i]) as Ship;
            if (ship) {
                m_Ships.Add(ship);
            } else {
                // Ship blocks whose ship failed to load are removed, with i stepped back, so
                // ship_blocks stays index-aligned with m_Ships for PostLoadInit below.
                ship_blocks.RemoveAt(i--);
            }
        }

        // Planet Spawns.
        List<SavePropertyBlock> spawn_blocks = game_block.LoadPropertyBlockList("PlanetSpawners");
        for (int i = 0; i < spawn_blocks.Count; ++i) {
            PlanetSpawner sp = PlanetSpawner.Load(spawn_blocks[i]);
            sp.m_RunThreaded = m_RunSpawnersOnThread;
            m_PlanetSpawners.Add(sp);
        }

        // Postload procedures.
        m_DebugPostLoadInit = true;
        for (int i = 0; i < m_Planets.Count; ++i) {
            m_Planets[i].PostLoadInit();
        }
        for (int i = 0; i < ship_blocks.Count; ++i) {
            m_Ships[i].PostLoadInit(ship_blocks[i]);
        }
        m_DebugPostLoadInit = false;

        CameraController.SnapToWorldView();
        // Clearing the field keeps SetActivePlanet from returning early and from disabling a
        // cached planet that DestroyCache will remove.
        m_ActivePlanet = null; // Force updating.
        SetActivePlanet(m_Planets[0]);
        Panel_Space.s_Shared.CreateAll();
        s_Shared.m_AutoSaveTimer = s_Shared.m_AutoSaveTime;

        DestroyCache();
    }

}
