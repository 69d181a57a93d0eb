/*
 * Tracks the player's progress through a fixed, ordered list of missions, each made of objectives
 * whose m_Progress reaches 1 when met. Start has BuildMissionTable fill the list and ResetProgress
 * zero it, then publishes the instance through s_Shared for the static accessors. Each Update
 * polls game state for the objective types it can measure. Camera objectives are fed from outside
 * through the LogCamera* methods into AddProgressToObjectiveType. When missions finish, the active
 * index moves past them, and the finished mission's completion note may be requested from
 * NotificationController. Save and Load persist only the active index and that mission's objective
 * progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionController: MonoBehaviour
{
    /// <summary>
    /// One goal inside a mission. m_Progress is a ratio where 1 or more means met, and which of the
    /// data fields matter depends on m_ObjectiveType.
    /// </summary>
    public class ObjectiveDesc
    {
        public string              m_DescriptionLocTag;
        public List<string>        m_HilightButtons;
        public string              m_TooltipLocTag;
        public ObjectiveType       m_ObjectiveType;
        /// <summary>
        /// Building name passed to PlanetManager.CountBuildings for CONSTRUCT_BUILDING objectives;
        /// it must match the name that method counts by.
        /// </summary>
        public string              m_ObjectiveData;
        /// <summary>
        /// Resource counted from the active planet's total inventory for HARVEST_RESOURCE and
        /// STORE_RESOURCE objectives.
        /// </summary>
        public Resource            m_ObjectiveResource;
        /// <summary>
        /// Target that measured counts are divided by. Camera, RALLY_PEABS, COLONIZE and TRADE
        /// objectives leave it at 0 and are never divided by it.
        /// </summary>
        public float               m_ObjectiveSize;
        /// <summary>
        /// Can pass 1: AddProgressToObjectiveType keeps adding, and a ratio such as 30 of 25 wood
        /// gives 1.2, so readers compare with &gt;= 1 or clamp.
        /// </summary>
        public float               m_Progress;
        public ObjectiveDesc(string loc_tag, ObjectiveType type)
        {
            m_DescriptionLocTag = loc_tag;
            m_ObjectiveType = type;
            m_HilightButtons = new List<string>();
            m_Progress = 0.0f;
        }
    }
    /// <summary>
    /// A titled group of objectives; the mission counts as complete only when every objective
    /// reaches 1. m_CompletionNote is a notification id handed to NotificationController.Request.
    /// </summary>
    public class MissionDesc
    {
        public string                m_IconName;
        public string                m_DescriptionLocTag;
        public string                m_CompletionNote;
        public List<ObjectiveDesc>   m_Objectives;
        public MissionDesc(string icon_name, string desc_tag)
        {
            m_IconName = icon_name;
            m_DescriptionLocTag = desc_tag;
            m_Objectives = new List<ObjectiveDesc>();
        }
    }

    /// <summary>
    /// Camera types have no case in Update, so their progress comes only from the LogCamera* calls;
    /// the other types are polled from game state each frame.
    /// </summary>
    public enum ObjectiveType
    {
        RALLY_PEABS,        // Has a rally point been assigned on the current planet
        CAMERA_ROTATE,      // Has the camera been rotated
        CAMERA_ZOOM,        // Has the camera been zoomed
        CAMERA_SHIFT,       // Has the camera been shifted
        CAMERA_RECENTER,    // Has the camera of the current planet been centered
        HARVEST_RESOURCE,   // Has at least X Y been gathered
        CONSTRUCT_BUILDING, // Is there a minimum of type Z building on the current planet
        STORE_RESOURCE,     // Does the current planet have a minimum of X Y on hand
        POPULATION,         // Does the player have X Peabs
        COLONIZE,           // Has the player begun colonizing another world
        TRADE,              // Has the player begun a trade route with another planet
        WORLDS              // Does the player control X Planets
    }

    /// <summary>
    /// Inspector toggle: the first mission evaluated in the next Update, which is the active one,
    /// counts as complete and the flag is cleared. It stays set while every mission is already
    /// finished, because then no mission is evaluated.
    /// </summary>
    public bool                 m_DebugCompleteMission;
    /// <summary>
    /// Assigned in Start, so every static member dereferences it and throws if called before this
    /// component's Start has run.
    /// </summary>
    private static MissionController s_Shared;
    private List<MissionDesc>   m_Missions;
    /// <summary>
    /// Index of the mission being played. It reaches m_Missions.Count once the last mission
    /// finishes, which is why GetCurrentMission clamps it.
    /// </summary>
    private int                 m_ActiveMissionIdx;

    void Start()
    {
        // The table must exist before ResetProgress walks it.
        BuildMissionTable();
        ResetProgress();

        s_Shared = this;
    }

    /// <summary>
    /// Evaluates every mission from the active one onward, not just the active one. max ends as the
    /// highest completed index, whether or not the missions before it are done. For example, with
    /// the active index at 2, if mission 3 is done but 2 and 4 are not, max is 3 and the active
    /// index jumps to 4.
    /// </summary>
    void Update()
    {
        int max = -1;
        for (int i = m_ActiveMissionIdx; i < m_Missions.Count; ++i)
        {
            MissionDesc mission = m_Missions[i];
            for (int i_obj = 0; i_obj < mission.m_Objectives.Count; ++i_obj)
            {
                ObjectiveDesc objective = mission.m_Objectives[i_obj];
                // Met objectives are skipped, so a state-based ratio that once reached 1 stays
                // there even if the measured count later drops.
                if (objective.m_Progress >= 1.0f)
                    continue;

                switch (objective.m_ObjectiveType)
                {
                    case ObjectiveType.RALLY_PEABS:
                        {
                            // Needs an active planet; with none, the objective is left unchanged
                            // this frame.
                            PlanetManager planet = GameController.GetActivePlanet();
                            if (planet == null)
                                break;
                            if (planet.HasBuilding(typeof(CommandRally)))
                                objective.m_Progress = 1f;
                            break;
                        }
                    case ObjectiveType.HARVEST_RESOURCE:
                    case ObjectiveType.STORE_RESOURCE:
                        {
                            PlanetManager planet = GameController.GetActivePlanet();
                            if (planet == null)
                                break;

                            // The ratio is recomputed from the current total inventory rather than
                            // accumulated, so HARVEST_RESOURCE and STORE_RESOURCE measure the same
                            // thing. For example, 10 wood against a size of 25 gives 0.4, and
                            // spending wood lowers it again until it reaches 1.
                            if (objective.m_Progress < 1.0f)
                                objective.m_Progress = planet.GetTotalInventory().GetCountForType(objective.m_ObjectiveResource) / objective.m_ObjectiveSize;
                            break;
                        }
                    case ObjectiveType.CONSTRUCT_BUILDING:
                        {
                            PlanetManager planet = GameController.GetActivePlanet();
                            if (planet == null)
                                break;

                            // An int count divided by a float size is float division: one House
                            // against a size of 2 gives 0.5.
                            int building_count = planet.CountBuildings(objective.m_ObjectiveData, false);
                            objective.m_Progress = building_count / objective.m_ObjectiveSize;
                            break;
                        }
                    case ObjectiveType.POPULATION:
                        int pop = GameController.GetUniversalPopulation();
                        // For example, 15 Peabs against a size of 30 gives 0.5.
                        objective.m_Progress = pop / objective.m_ObjectiveSize;
                        break;
                    case ObjectiveType.WORLDS:
                        int worlds = GameController.GetNumColonizedWorlds();
                        objective.m_Progress = worlds / objective.m_ObjectiveSize;
                        break;
                    case ObjectiveType.COLONIZE:
                        int colonized_worlds = GameController.GetNumColonizedWorlds();
                        // Needs more than one colonized world, that is, at least two.
                        objective.m_Progress = colonized_worlds > 1 ? 1.0f : 0.0f;
                        break;
                    case ObjectiveType.TRADE:
                        int trade_routes = GameController.GetNumTradeRoutes();
                        objective.m_Progress = trade_routes > 0 ? 1.0f : 0.0f;
                        break;
                }
            }

            // A mission with no objectives would count as done immediately.
            bool done = true;
            for (int i_obj = 0; i_obj < mission.m_Objectives.Count; ++i_obj)
            {
                if (mission.m_Objectives[i_obj].m_Progress < 1.0f)
                {
                    done = false;
                    break;
                }
            }

            if (m_DebugCompleteMission)
            {
                done = true;
                m_DebugCompleteMission = false;
            }

            if (done)
                max = i;
        }

        // The completion note is requested only when the highest completed mission is the active
        // one. When the index jumps ahead (max above the active index), no note is requested.
        // GetCurrentMission is read before the index moves, so the note belongs to the mission
        // just finished.
        if (max >= m_ActiveMissionIdx)
        {
            MissionDesc mission = GetCurrentMission();
            if (mission.m_CompletionNote != null && max == m_ActiveMissionIdx)
                NotificationController.Request(mission.m_CompletionNote, false);

            m_ActiveMissionIdx = max + 1;
        }
    }

    /// <summary>
    /// Adds to every objective of the given type in the current mission only. Objectives of that
    /// type in later missions get nothing, and once all missions are finished the clamped index
    /// makes the last mission receive it. Progress is not capped here.
    /// </summary>
    public void AddProgressToObjectiveType(ObjectiveType ot, float progress)
    {
        MissionDesc mission = GetCurrentMission();
        for (int i_obj = 0; i_obj < mission.m_Objectives.Count; ++i_obj)
        {
            ObjectiveDesc objective = mission.m_Objectives[i_obj];
            if (objective.m_ObjectiveType == ot)
                objective.m_Progress += progress;
        }
    }

    public static MissionDesc GetCurrentMission()
    {
        // Clamps so the last mission is returned after all are finished, instead of indexing past
        // the end.
        return s_Shared.m_Missions[Mathf.Min(s_Shared.m_ActiveMissionIdx, s_Shared.m_Missions.Count - 1)];
    }

    public static int GetCurrentMissionIndex()
    {
        return s_Shared.m_ActiveMissionIdx;
    }

    /// <summary>
    /// Average of the objectives' progress, each clamped to 0..1 so that an overshoot cannot hide
    /// an unfinished objective: progress 1.5 and 0.2 give (1 + 0.2) / 2 = 0.6.
    /// </summary>
    public static float GetTotalMissionProgress()
    {
        MissionDesc mission = GetCurrentMission();
        if (mission == null)
            return 0f;

        float progress = 0f;
        for (int i = 0; i < mission.m_Objectives.Count; ++i)
            progress += Mathf.Clamp(mission.m_Objectives[i].m_Progress, 0f, 1f);
        return progress / mission.m_Objectives.Count;
    }

    public static bool IsObjectiveComplete(int i)
    {
        MissionDesc mission = GetCurrentMission();
        // Out-of-range indices report incomplete rather than throwing.
        if (i < 0 || i >= mission.m_Objectives.Count)
            return false;
        return mission.m_Objectives[i].m_Progress >= 1f;
    }

    /// <summary>
    /// List order is the mission order. Save and Load identify the active mission by index and its
    /// objectives by position, so reordering missions or objectives changes what existing saves map
    /// to.
    /// </summary>
    public void BuildMissionTable()
    {
        m_Missions = new List<MissionDesc>();

        ////////////////////////////
        MissionDesc mission = new MissionDesc(AtlasCommonNames.Survey, "Mission 2 Title - Survey Planet");
        mission.m_CompletionNote = "Mission2-Complete";

        ObjectiveDesc o_rotate = new ObjectiveDesc("Mission 2 Objective - Rotate", ObjectiveType.CAMERA_ROTATE);
        ObjectiveDesc o_zoom = new ObjectiveDesc("Mission 2 Objective - Zoom", ObjectiveType.CAMERA_ZOOM);
        ObjectiveDesc o_shift = new ObjectiveDesc("Mission 2 Objective - Shift", ObjectiveType.CAMERA_SHIFT);

        ObjectiveDesc o_recenter = new ObjectiveDesc("Mission 2 Objective - Recenter", ObjectiveType.CAMERA_RECENTER);
        o_recenter.m_HilightButtons.Add("Center Camera");
        o_recenter.m_HilightButtons.Add("Menus");

        mission.m_Objectives.Add(o_rotate);
        mission.m_Objectives.Add(o_zoom);
        mission.m_Objectives.Add(o_shift);
        mission.m_Objectives.Add(o_recenter);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.Forest, "Mission 3 Title - Collect Resources");
        mission.m_CompletionNote = "Mission3-Complete";

        ObjectiveDesc o_wood = new ObjectiveDesc("Mission 3 Objective - Wood", ObjectiveType.HARVEST_RESOURCE);
        ObjectiveDesc o_stone = new ObjectiveDesc("Mission 3 Objective - Stone", ObjectiveType.HARVEST_RESOURCE);
        o_wood.m_HilightButtons.Add("Wood");
        o_wood.m_HilightButtons.Add("Commands");
        o_wood.m_ObjectiveResource = Resource.WOOD;
        o_stone.m_ObjectiveResource = Resource.STONE;
        // Each objective latches at 1 on its own, so 25 wood and 25 stone need not be held at the
        // same moment.
        o_wood.m_ObjectiveSize = 25f;
        o_stone.m_ObjectiveSize = 25f;

        mission.m_Objectives.Add(o_wood);
        mission.m_Objectives.Add(o_stone);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.House, "Mission 4 Title - Build Housing");
        mission.m_CompletionNote = "Mission4-Complete";

        ObjectiveDesc o_housing = new ObjectiveDesc("Mission 4 Objective - Housing", ObjectiveType.CONSTRUCT_BUILDING);
        o_housing.m_HilightButtons.Add("House");
        o_housing.m_HilightButtons.Add("Residential Buildings");
        o_housing.m_ObjectiveData = "House";
        o_housing.m_ObjectiveSize = 2f;

        mission.m_Objectives.Add(o_housing);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.Office, "Mission 5 Title - Establish Colony");
        mission.m_CompletionNote = "Mission5-Complete";

        ObjectiveDesc o_food = new ObjectiveDesc("Mission 5 Objective - Food", ObjectiveType.STORE_RESOURCE);
        ObjectiveDesc o_pop = new ObjectiveDesc("Mission 5 Objective - Population", ObjectiveType.POPULATION);
        ObjectiveDesc o_def = new ObjectiveDesc("Mission 5 Objective - Defense", ObjectiveType.CONSTRUCT_BUILDING);
        o_food.m_ObjectiveResource = Resource.FOOD;
        // Reached once 1000 food are on hand at once; 500 reads as 0.5.
        o_food.m_ObjectiveSize = 1000f;
        o_pop.m_ObjectiveSize = 30f;
        o_def.m_ObjectiveData = "Fort";
        o_def.m_ObjectiveSize = 1f;

        mission.m_Objectives.Add(o_food);
        mission.m_Objectives.Add(o_pop);
        mission.m_Objectives.Add(o_def);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.Ship, "Mission 6 Title - Explore Other Worlds");
        mission.m_CompletionNote = "Mission6-Complete";

        ObjectiveDesc o_launch = new ObjectiveDesc("Mission 6 Objective - Launch Pad", ObjectiveType.CONSTRUCT_BUILDING);
        ObjectiveDesc o_colonize = new ObjectiveDesc("Mission 6 Objective - Colonize", ObjectiveType.COLONIZE);
        o_launch.m_ObjectiveData = "Launchpad";
        o_launch.m_ObjectiveSize = 1f;

        mission.m_Objectives.Add(o_launch);
        mission.m_Objectives.Add(o_colonize);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.Population, "Mission 7 Title - Grow Civilization");
        mission.m_CompletionNote = "Mission7-Complete";

        ObjectiveDesc o_p_worlds = new ObjectiveDesc("Mission 7 Objective - X Worlds", ObjectiveType.WORLDS);
        ObjectiveDesc o_p_pop = new ObjectiveDesc("Mission 7 Objective - X Population", ObjectiveType.POPULATION);
        ObjectiveDesc o_p_trade = new ObjectiveDesc("Mission 7 Objective - Trade", ObjectiveType.TRADE);
        // These are ratios against the current world count: 2 worlds against 3 read as about 0.67.
        o_p_worlds.m_ObjectiveSize = 3f;
        o_p_pop.m_ObjectiveSize = 75f;

        mission.m_Objectives.Add(o_p_worlds);
        mission.m_Objectives.Add(o_p_pop);
        mission.m_Objectives.Add(o_p_trade);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.Population, "Mission 8 Title - Grow Civilization");
        mission.m_CompletionNote = "Mission8-Complete";

        ObjectiveDesc o_q_worlds = new ObjectiveDesc("Mission 8 Objective - X Worlds", ObjectiveType.WORLDS);
        ObjectiveDesc o_q_pop = new ObjectiveDesc("Mission 8 Objective - X Population", ObjectiveType.POPULATION);
        o_q_worlds.m_ObjectiveSize = 5f;
        o_q_pop.m_ObjectiveSize = 150f;

        mission.m_Objectives.Add(o_q_worlds);
        mission.m_Objectives.Add(o_q_pop);
        m_Missions.Add(mission);

        ////////////////////////////
        mission = new MissionDesc(AtlasCommonNames.Population, "Mission 9 Title - Grow Civilization");
        mission.m_CompletionNote = "Mission9-Complete";

        ObjectiveDesc o_f_worlds = new ObjectiveDesc("Mission 9 Objective - X Worlds", ObjectiveType.WORLDS);
        ObjectiveDesc o_f_pop = new ObjectiveDesc("Mission 9 Objective - X Population", ObjectiveType.POPULATION);
        o_f_worlds.m_ObjectiveSize = 8f;
        o_f_pop.m_ObjectiveSize = 250f;

        mission.m_Objectives.Add(o_f_worlds);
        mission.m_Objectives.Add(o_f_pop);
        m_Missions.Add(mission);
    }

    /// <summary>
    /// Static entry point for restarting progress; Load calls it before reading.
    /// </summary>
    public static void Reset()
    {
        s_Shared.ResetProgress();
    }

    /// <summary>
    /// Zeroes every objective, including ones that Update recomputes from game state on its next
    /// pass, and returns to the first mission.
    /// </summary>
    public void ResetProgress()
    {
        for (int i_mission = m_Missions.Count - 1; i_mission >= 0; --i_mission)
        {
            MissionDesc mission = m_Missions[i_mission];
            for (int i_obj = 0; i_obj < mission.m_Objectives.Count; ++i_obj)
            {
                mission.m_Objectives[i_obj].m_Progress = 0f;
            }
        }

        m_ActiveMissionIdx = 0;
    }

    public static void LogCameraRotation()
    {
        // Each call adds the unscaled frame time times 5, so about 0.2 seconds' worth of frame
        // time fills the objective. Unscaled time keeps this working while the game is paused or
        // sped up.
        s_Shared.AddProgressToObjectiveType(ObjectiveType.CAMERA_ROTATE, Time.unscaledDeltaTime * 5f);
    }

    public static void LogCameraZoom()
    {
        // Times 10, so about 0.1 seconds' worth of frame time fills it.
        s_Shared.AddProgressToObjectiveType(ObjectiveType.CAMERA_ZOOM, Time.unscaledDeltaTime * 10f);
    }

    public static void LogCameraShift()
    {
        s_Shared.AddProgressToObjectiveType(ObjectiveType.CAMERA_SHIFT, Time.unscaledDeltaTime * 5f);
    }

    public static void LogCameraRecenter()
    {
        // A single recenter completes the objective at once.
        s_Shared.AddProgressToObjectiveType(ObjectiveType.CAMERA_RECENTER, 1f);
    }

    /// <summary>
    /// Layout inside the Missions tag: the active index as an int, the objective count as an int,
    /// then one float per objective. When all missions are finished, the count is written as 0 and
    /// no floats follow.
    /// </summary>
    public static void Save(SaveFile sf, SavePropertyBlock pb)
    {
        pb.StartTag("Missions");
        sf.m_Writer.Write(s_Shared.m_ActiveMissionIdx);
        if (s_Shared.m_Missions.Count <= s_Shared.m_ActiveMissionIdx)
        {
            sf.m_Writer.Write(0);
        }
        else
        {
            MissionDesc mission = s_Shared.m_Missions[s_Shared.m_ActiveMissionIdx];
            sf.m_Writer.Write(mission.m_Objectives.Count);
            for (int i_obj = 0; i_obj < mission.m_Objectives.Count; ++i_obj)
            {
                sf.m_Writer.Write(mission.m_Objectives[i_obj].m_Progress);
            }
        }
        pb.EndTag();
    }

    public static void Load(SaveFile sf, SavePropertyBlock pb)
    {
        Reset(); // Start fresh

        int loc = pb.GoToHashedPosition("Missions"); // go to the object block
        if (loc < 0) // if we didn't find it, quit.
            return;

        // Only the active mission's progress is restored. Later missions start from zero, and
        // their state-based objectives are refilled by Update.
        s_Shared.m_ActiveMissionIdx = sf.m_Reader.ReadInt32(); // mission idx
        int count = sf.m_Reader.ReadInt32(); // object count

        MissionDesc mission = s_Shared.m_ActiveMissionIdx < s_Shared.m_Missions.Count ? s_Shared.m_Missions[s_Shared.m_ActiveMissionIdx] : null;
        // Every stored float is read even when the mission now has fewer objectives or the index
        // is past the end, keeping the reader positioned correctly; extra values are dropped.
        for (int i_obj = 0; i_obj < count; ++i_obj)
        {
            float progress = sf.m_Reader.ReadSingle();
            if (mission != null && mission.m_Objectives.Count > i_obj)
                mission.m_Objectives[i_obj].m_Progress = progress;
        }
    }
}
