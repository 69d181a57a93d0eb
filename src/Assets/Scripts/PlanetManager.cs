/*
 * Holds one planet's state and runs its simulation and view. Buildings, creatures, Peabs, world
 * objects, resource cubes and jobs register here and are pruned of destroyed objects whenever they
 * are read. Each frame Update runs Simulate, which staffs buildings, hands out jobs, houses Peabs,
 * grows the population, launches invasions and picks combat targets, and then UpdateView turns the
 * planet under a fixed camera. While another planet is shown, OfflineUpdate runs the same
 * simulation and ticks this planet's objects. Save writes one property block; Load rebuilds the
 * planet from it but defers each object's post-load step until PostLoadInit is called.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The hub of a planet: registry of everything on it, work, housing, growth, stocks, invasions, view and save.
public class PlanetManager : MonoBehaviour
{
    /// <summary>
    /// Upper bound on a building's desired worker count, used by AdjustWorkers and reported as the
    /// per-building maximum by GetGlobalWorkAssignments.
    /// </summary>
    private const int c_MaxWorkers = 3;                 // per building, as UIWorkerBar
    /// <summary>
    /// Stock level at which a recipe stops when no limit has been set for its output.
    /// </summary>
    private const int c_DefaultProductionLimit = 999;
    /// <summary>
    /// Growth per free home: with 3 free homes, m_GrowthProgress rises by 3 a game year, so a child
    /// arrives every third of a year.
    /// </summary>
    private const float c_BirthsPerFreeHome = 1.0f;     // per game year
    /// <summary>
    /// The invasion countdown is reset to this after each invasion, so invasions come one game year
    /// apart.
    /// </summary>
    private const float c_InvasionInterval = 1.0f;      // game years, as InfoObservatory
    /// <summary>
    /// Multiplied by GameController.DifficultyScale and rounded up to get the number of trolls in
    /// an invasion.
    /// </summary>
    private const int c_MaxInvaders = 5;                // a ship carries five (Ship.PostLoadInit)
    /// <summary>
    /// Distance from the planet's centre, in a random direction, at which an invasion ship appears.
    /// </summary>
    private const float c_InvasionDistance = 10.0f;
    /// <summary>
    /// Half the range of GetTemperature, which therefore runs from -0.5 to +0.5.
    /// </summary>
    private const float c_TemperatureSwing = 0.5f;
    private const float c_RotateSpeed = 90.0f;          // degrees per second
    /// <summary>
    /// Dragging the mouse 100 pixels moves the camera offset by 0.5 units.
    /// </summary>
    private const float c_DragSpeed = 0.005f;           // camera offset per pixel
    /// <summary>
    /// Rate at which Recenter's lerp parameter advances per second: 2 finishes in half a second.
    /// </summary>
    private const float c_RecenterSpeed = 2.0f;
    /// <summary>
    /// Rate for ReplayIntro: 0.2 per second makes the intro turn last five seconds.
    /// </summary>
    private const float c_IntroSpeed = 0.2f;
    /// <summary>
    /// Inset passed to the grid and border mesh generators.
    /// </summary>
    private const float c_BorderInset = 0.01f;

    public Surface m_SurfaceGround;
    public Surface m_SurfaceOcean;
    public Renderer m_OceanRenderer;
    public GameObject m_GridSurface;
    public GameObject m_GridOcean;
    /// <summary>
    /// Ocean radius. FindLandingSpot falls back to it and GenerateBorder uses it as the minimum
    /// projection height; Save and Load keep it.
    /// </summary>
    public float m_OceanHeight;
    public Ecology m_Ecology;
    public PlanetData m_PlanetData;
    public string m_PlanetName;
    /// <summary>
    /// Set in Awake to a value from 1 to 3 and restored by Load; GetRecipeTimeAdjustment divides
    /// iron recipe time by it.
    /// </summary>
    public int m_ResourceQualityIron;
    public int m_ResourceQualityCoal;

    /// <summary>
    /// Registries. Reads go through Live, which removes destroyed entries in place.
    /// </summary>
    private List<Building> m_Buildings;
    private List<Creature> m_Creatures;
    private List<Peab> m_Peabs;
    private List<WorldObject> m_WorldObjects;
    private List<ResourceCube> m_ResourceCubes;
    private List<Job> m_Jobs;
    /// <summary>
    /// Per-resource limits set by SetProductionLimitFor. A resource with no entry uses
    /// c_DefaultProductionLimit.
    /// </summary>
    private Dictionary<Resource, int> m_ProductionLimits;
    /// <summary>
    /// One tally per Resource value below COUNT, indexed by (int)resource, which LogYield,
    /// DescribeGlobalYield, Save and Load depend on.
    /// </summary>
    private GlobalYieldTally[] m_Yields;
    /// <summary>
    /// Post-load steps queued by LoadBlocks, run and cleared by PostLoadInit.
    /// </summary>
    private List<System.Action> m_PostLoad;

    private bool m_RallyActive;
    private Vector3 m_RallyPoint;
    /// <summary>
    /// Fills toward 1 in UpdateGrowth; a birth resets it to 0.
    /// </summary>
    private float m_GrowthProgress;
    /// <summary>
    /// Counts down in game years while the planet is colonized. Because it starts full, the first
    /// invasion comes a game year after colonization at the earliest.
    /// </summary>
    private float m_InvasionTimer = c_InvasionInterval;
    /// <summary>
    /// Luxury items consumed since the last HandleNewYear, which resets it. GetHappinessTrend reads
    /// it.
    /// </summary>
    private float m_Luxuries;

    /// <summary>
    /// The rotation the planet is turning toward. The view keys and lerps change this field, and
    /// the transform follows it in UpdateView.
    /// </summary>
    private Quaternion m_IdealRotation = Quaternion.identity;
    private Quaternion m_LerpFromRotation;
    private Vector3 m_CameraOffset;
    private Vector3 m_LerpFromOffset;
    private Vector3 m_LerpToOffset;
    private float m_LerpSpeed;
    /// <summary>
    /// Progress of the current rotation and offset lerp. At 1 no lerp is running and the transform
    /// snaps to m_IdealRotation.
    /// </summary>
    private float m_LerpParam = 1.0f;

    public PlanetManager()
    {
        // The collections are built in the constructor, so registration and GetBuildings work even
        // before Awake runs, for example during Load.
        m_Buildings = new List<Building>();
        m_Creatures = new List<Creature>();
        m_Peabs = new List<Peab>();
        m_WorldObjects = new List<WorldObject>();
        m_ResourceCubes = new List<ResourceCube>();
        m_Jobs = new List<Job>();
        m_ProductionLimits = new Dictionary<Resource, int>();
        m_PostLoad = new List<System.Action>();

        // Creates one tally per resource so that m_Yields[(int)r] always exists for LogYield.
        m_Yields = new GlobalYieldTally[(int)Resource.COUNT];
        for (int i = 0; i < m_Yields.Length; ++i)
        {
            m_Yields[i] = new GlobalYieldTally((Resource)i);
        }
    }

    //-----------------------------------------------------
    void Awake()
    {
        // Unity's integer Random.Range excludes its upper bound, so each quality is 1, 2 or 3.
        // Load overwrites both values with the saved ones.
        m_ResourceQualityIron = Random.Range(1, 4);
        m_ResourceQualityCoal = Random.Range(1, 4);
    }

    void Update()
    {
        // Simulation runs on scaled Time.deltaTime. The view uses unscaled time, so it still
        // responds while the game is paused.
        Simulate(Time.deltaTime);
        UpdateView();
    }

    // The planet lives on while another one is shown.
    public void OfflineUpdate(float dt)
    {
        // The same simulation step as Update, without UpdateView, because the planet is not on
        // screen.
        Simulate(dt);

        // Each list is copied to an array first, so an update that registers or destroys objects
        // does not disturb the loop.
        Building[] buildings = GetBuildings().ToArray();
        for (int i = 0; i < buildings.Length; ++i)
        {
            buildings[i].OfflineUpdate();
        }

        // ships being built, landing or trading here
        Ship[] ships = GameController.GetShips().ToArray();
        for (int i = 0; i < ships.Length; ++i)
        {
            // A ship is ticked here only while it is parented to this planet's transform.
            if (ships[i].transform.parent == transform)
            {
                ships[i].OfflineUpdate();
            }
        }

        Creature[] creatures = GetAllCreatures().ToArray();
        for (int i = 0; i < creatures.Length; ++i)
        {
            creatures[i].OfflineUpdate();
        }

        WorldObject[] world_objects = GetWorldObjects().ToArray();
        for (int i = 0; i < world_objects.Length; ++i)
        {
            world_objects[i].OfflineUpdate();
        }
    }

    private void Simulate(float dt)
    {
        // The order matters. UpdateWorkers returns the employed set that AssignJobs uses to keep
        // building jobs for staff and other jobs for free Peabs. UpdateHousing recounts occupancy
        // before UpdateGrowth picks a home for a newborn.
        AssignJobs(UpdateWorkers());
        UpdateHousing();
        UpdateGrowth(dt);
        UpdateInvasion(dt);
        UpdateTargets();
    }

    //-----------------------------------------------------
    // Registry
    private static List<T> Live<T>(List<T> list) where T : UnityEngine.Object
    {
        // Destroyed Unity objects compare false. The list itself is pruned and returned, so
        // callers work on the live registry and must not modify it casually.
        list.RemoveAll(x => !x);
        return list;
    }

    private static void AddOnce<T>(List<T> list, T item)
    {
        // Keeps a registration that is repeated from creating a duplicate entry.
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    public void RegisterBuilding(Building b)
    {
        // Sets the back-reference before registering, so a building registered with a second
        // planet points at that one.
        b.m_Planet = this;
        AddOnce(m_Buildings, b);
    }

    public void UnregisterBuilding(Building b)
    {
        m_Buildings.Remove(b);
    }

    public void RegisterCreature(Creature c)
    {
        c.m_Planet = this;
        AddOnce(m_Creatures, c);
        // A Peab goes into both m_Creatures and m_Peabs, so creature-wide queries such as
        // UpdateTargets see it too.
        if (c is Peab)
        {
            AddOnce(m_Peabs, (Peab)c);
        }
    }

    public void UnregisterCreature(Creature c)
    {
        m_Creatures.Remove(c);
        Peab p = c as Peab;
        // Job and house are cleared only if the Peab was actually registered here, so leaving a
        // planet does not leave stale links.
        if (p && m_Peabs.Remove(p))
        {
            p.m_Job = null;
            p.m_House = null;
        }
    }

    public void RegisterPeab(Peab p)
    {
        RegisterCreature(p);
    }

    public void UnregisterPeab(Peab p)
    {
        UnregisterCreature(p);
    }

    public void RegisterWorldObject(WorldObject w)
    {
        // Unlike buildings and creatures, world objects and resource cubes are appended without a
        // duplicate check.
        w.SetPlanet(this);
        m_WorldObjects.Add(w);
    }

    public void RegisterResourceCube(ResourceCube rc)
    {
        rc.m_Planet = this;
        m_ResourceCubes.Add(rc);
    }

    public void AddLoosePart(Rigidbody part)
    {
        // A loose part joins the planet only by parenting, so it turns with the planet. It is not
        // added to any registry.
        part.transform.parent = transform;
    }

    public List<Building> GetBuildings()
    {
        return Live(m_Buildings);
    }

    public List<Creature> GetAllCreatures()
    {
        return Live(m_Creatures);
    }

    public List<Peab> GetPeabs()
    {
        return Live(m_Peabs);
    }

    public List<WorldObject> GetWorldObjects()
    {
        return Live(m_WorldObjects);
    }

    /// <summary>
    /// Jobs whose target GameObject has been destroyed are first marked inactive, so whoever holds
    /// them sees the job end. Then every job that tests false is removed.
    /// </summary>
    public List<Job> GetJobs()
    {
        // a job whose target is gone ends
        for (int i = 0; i < m_Jobs.Count; ++i)
        {
            if (!m_Jobs[i].m_Target)
            {
                m_Jobs[i].m_Active = false;
            }
        }
        m_Jobs.RemoveAll(x => !x);
        return m_Jobs;
    }

    public bool HasBuilding(System.Type t)
    {
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            if (t.IsInstanceOfType(buildings[i]))
            {
                return true;
            }
        }
        return false;
    }

    public int CountBuildings(string name, bool includeUnfinished)
    {
        int count = 0;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            // Matches by the data's name, so every building made from the same BuildingData
            // counts. Unfinished ones count only when includeUnfinished is set.
            if (buildings[i].m_Data.m_Name == name && (includeUnfinished || buildings[i].IsErect()))
            {
                ++count;
            }
        }
        return count;
    }

    public T GetNearestBuildingOfType<T>(Vector3 pos) where T : Building
    {
        T nearest = null;
        float nearest_dist = 0.0f;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            T b = buildings[i] as T;
            if (!b)
            {
                continue;
            }
            // Compares against local positions, so pos must be in planet space. Among equal
            // distances the first in the registry wins.
            float dist = Vector3.Distance(pos, b.transform.localPosition);
            if (!nearest || dist < nearest_dist)
            {
                nearest = b;
                nearest_dist = dist;
            }
        }
        return nearest;
    }

    public Launchpad GetOpenLaunchpad()
    {
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Launchpad l = buildings[i] as Launchpad;
            // A launchpad is open when it is erect and has no ship, or its ship is on another
            // planet or is assigned to a different pad.
            if (l && l.IsErect() && (!l.m_ActiveShip || l.m_ActiveShip.m_Planet != this || l.m_ActiveShip.m_Launchpad != l))
            {
                return l;
            }
        }
        return null;
    }

    public int GetIndexOfBuilding(Building b)
    {
        return GetBuildings().IndexOf(b);
    }

    public int GetSaveIndex(Building b)
    {
        return GetIndexOfBuilding(b);
    }

    public Building GetBuildingByIndex(int i)
    {
        // GetBuildings prunes m_Buildings in place, so the index refers to the same live list that
        // m_Buildings now holds. Out-of-range indices give null.
        return i >= 0 && i < GetBuildings().Count ? m_Buildings[i] : null;
    }

    public Building GetBuildingBySaveIndex(int i)
    {
        return GetBuildingByIndex(i);
    }

    // A click on the ground, unless it places a building, goes to the nearest building whose click radius holds it (commands have no mesh).
    void OnClick()
    {
        // The hit point is converted to planet space because building positions are local and the
        // planet rotates.
        Vector3 p = transform.InverseTransformPoint(UICamera.lastHit.point);
        Building nearest = null;
        float nearest_dist = 0.0f;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            float dist = Vector3.Distance(buildings[i].transform.localPosition, p);
            // Only buildings whose click radius contains the point are candidates; the nearest of
            // them wins.
            if (dist < buildings[i].GetClickRadius() && (!nearest || dist < nearest_dist))
            {
                nearest = buildings[i];
                nearest_dist = dist;
            }
        }
        // Clicks are ignored while a building is being placed, so the click that places it does
        // not also select the building under it.
        if (nearest && !Building.GetPlacementBuilding())
        {
            nearest.OnClick();
        }
    }

    public bool IsColonized()
    {
        return GetPeabs().Count > 0;
    }

    public bool CanLaunchShips()
    {
        // Uses the implicit conversion of a Unity object to bool: true when an open launchpad
        // exists.
        return GetOpenLaunchpad();
    }

    //-----------------------------------------------------
    // Work
    public Job CreateJob(GameObject owner, Job.Type type, float amount)
    {
        // The job is only queued here; AssignJobs gives it to a Peab on a later Simulate.
        Job job = new Job();
        job.m_Type = type;
        job.m_Target = owner;
        job.m_Time = amount;
        m_Jobs.Add(job);
        return job;
    }

    private int WorkersWanted(Building b)
    {
        // Unfinished or inactive buildings want no workers, so UpdateWorkers strips their staff.
        return b.IsErect() && b.m_Active ? b.m_DesiredWorkerCnt : 0;
    }

    // Fills the buildings' worker lists with free adults, returns every employed Peab.
    private HashSet<Peab> UpdateWorkers()
    {
        // The first pass over buildings trims staff, and the second fills vacancies from Peabs in
        // registry order. The employed set ensures a Peab works for at most one building: the
        // earliest building in the list keeps it.
        HashSet<Peab> employed = new HashSet<Peab>();
        List<Peab> peabs = GetPeabs();
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            // drop the workers that left the planet or already work elsewhere
            for (int j = b.m_Workers.Count - 1; j >= 0; --j)
            {
                // Walks backwards so RemoveAt does not skip entries. A worker already counted for
                // an earlier building is dropped here.
                if (!peabs.Contains(b.m_Workers[j]) || employed.Contains(b.m_Workers[j]))
                {
                    b.m_Workers.RemoveAt(j);
                }
            }
            // Excess workers are removed from the end of the list. A removed worker's job is
            // cleared only if that job belongs to this building.
            while (b.m_Workers.Count > WorkersWanted(b))
            {
                Peab p = b.m_Workers[b.m_Workers.Count - 1];
                b.m_Workers.Remove(p);
                if (p.m_Job != null && p.m_Job.m_Building == b)
                {
                    p.m_Job = null;
                }
            }
            employed.UnionWith(b.m_Workers);
        }
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            for (int j = 0; j < peabs.Count; ++j)
            {
                Peab p = peabs[j];
                // Only adults who are not boarding a ship are hired. employed.Add returns false
                // for a Peab already working elsewhere, so it is skipped.
                if (b.m_Workers.Count < WorkersWanted(b) && p.IsAdult() && !p.BoardingShip() && employed.Add(p))
                {
                    b.m_Workers.Add(p);
                }
            }
            for (int j = 0; j < b.m_Workers.Count; ++j)
            {
                // Profession follows the workplace. Every Peab left outside the employed set is
                // reset to NONE below.
                b.m_Workers[j].m_Profession = b.m_Data.m_Profession;
            }
        }
        for (int i = 0; i < peabs.Count; ++i)
        {
            if (!employed.Contains(peabs[i]))
            {
                peabs[i].m_Profession = Profession.NONE;
            }
        }
        return employed;
    }

    // Open jobs go to idle Peabs, prioritized first: a building's jobs to its workers, the others to free Peabs.
    private void AssignJobs(HashSet<Peab> employed)
    {
        // Prioritized jobs go first and both groups keep their registry order, so among equals the
        // older job gets the nearest Peab.
        List<Job> all_jobs = GetJobs();
        List<Job> jobs = new List<Job>();
        for (int i = 0; i < all_jobs.Count; ++i)
        {
            if (all_jobs[i].m_Prioritized)
            {
                jobs.Add(all_jobs[i]);
            }
        }
        for (int i = 0; i < all_jobs.Count; ++i)
        {
            if (!all_jobs[i].m_Prioritized)
            {
                jobs.Add(all_jobs[i]);
            }
        }

        for (int i = 0; i < jobs.Count; ++i)
        {
            Job j = jobs[i];
            // A job whose worker still points back at it is already being done. A job that
            // Job.IsPossible rejects waits for a later Simulate.
            if ((j.m_Worker && j.m_Worker.m_Job == j) || !Job.IsPossible(this, j))
            {
                continue;
            }
            Peab best = null;
            float best_dist = float.MaxValue;
            // Reads m_Peabs directly. GetPeabs has already pruned it earlier in the same Simulate,
            // inside UpdateWorkers.
            for (int k = 0; k < m_Peabs.Count; ++k)
            {
                Peab p = m_Peabs[k];
                float dist = Vector3.Distance(p.transform.position, j.m_Target.transform.position);
                // The nearest Peab that is free, not carrying a cube, not boarding a ship, not
                // fighting, and an adult unless child labour is allowed. A building's job may go
                // only to that building's workers; any other job goes only to unemployed Peabs.
                if (dist < best_dist && !p.m_Job && !p.IsHoldingCube() && !p.BoardingShip() && !p.InCombat() && (p.IsAdult() || j.m_AllowChildLabor)
                    && (j.m_Building ? j.m_Building.m_Workers.Contains(p) : !employed.Contains(p)))
                {
                    best = p;
                    best_dist = dist;
                }
            }
            // When no Peab qualifies the job stays open and is tried again on the next Simulate.
            if (best)
            {
                j.m_Worker = best;
                best.m_Job = j;
            }
        }
    }

    public bool WorkersNeeded()
    {
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            if (buildings[i].m_Workers.Count < WorkersWanted(buildings[i]))
            {
                return true;
            }
        }
        return false;
    }

    public void GetGlobalWorkAssignments(BuildingData data, out int free, out int held, out int max)
    {
        // Counts over erect buildings of this data. For two mines with 1 and 2 workers wanting 2
        // and 3, it gives free 3, held 5, max 6.
        free = 0;
        held = 0;
        max = 0;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            if (b.m_Data != data || !b.IsErect())
            {
                continue;
            }
            free += b.m_Workers.Count;
            held += b.m_DesiredWorkerCnt;
            max += c_MaxWorkers;
        }
    }

    // Adds a worker to the least staffed matching building, or takes one from the most staffed.
    private void AdjustWorkers(System.Predicate<Building> match, int increment)
    {
        Building pick = null;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            int n = b.m_DesiredWorkerCnt;
            // For a positive increment, a building replaces the pick only if it wants strictly
            // fewer workers, so the first of the least staffed wins. Otherwise it replaces the
            // pick when it wants at least as many, so the last of the most staffed wins. With
            // desired counts 1, 0, 2, adding raises the second to 1 and removing lowers the third
            // to 1.
            if (match(b) && b.IsErect() && (increment > 0 ? n < c_MaxWorkers : n > 0) && (!pick || (increment > 0) == (n < pick.m_DesiredWorkerCnt)))
            {
                pick = b;
            }
        }
        if (pick)
        {
            // Only the sign of increment is used: one worker is added or removed per call, and
            // zero counts as a removal.
            pick.m_DesiredWorkerCnt += increment > 0 ? 1 : -1;
        }
    }

    public void AdjustWorkersGlobally(BuildingData data, int increment)
    {
        AdjustWorkers(b => b.m_Data == data, increment);
    }

    public void AdjustProfession(Profession p, int increment)
    {
        AdjustWorkers(b => b.m_Data.m_Profession == p, increment);
    }

    public int GetNumAssignedToProfession(Profession p)
    {
        int count = 0;
        List<Peab> peabs = GetPeabs();
        for (int i = 0; i < peabs.Count; ++i)
        {
            // Counts adults by their current profession, which UpdateWorkers sets from their
            // workplace.
            if (peabs[i].IsAdult() && peabs[i].m_Profession == p)
            {
                ++count;
            }
        }
        return count;
    }

    public int GetWorkingPopulation()
    {
        int count = 0;
        List<Peab> peabs = GetPeabs();
        for (int i = 0; i < peabs.Count; ++i)
        {
            if (peabs[i].IsAdult())
            {
                ++count;
            }
        }
        return count;
    }

    //-----------------------------------------------------
    // Housing and growth
    private List<House> GetHouses()
    {
        List<House> houses = new List<House>();
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            House h = buildings[i] as House;
            // Unfinished houses hold nobody.
            if (h && h.IsErect())
            {
                houses.Add(h);
            }
        }
        return houses;
    }

    private void UpdateHousing()
    {
        List<House> houses = GetHouses();
        for (int i = 0; i < houses.Count; ++i)
        {
            // Occupancy is recounted from zero every Simulate, from the Peabs' m_House links.
            houses[i].m_Occupancy = 0;
        }
        List<Peab> peabs = GetPeabs();
        for (int i = 0; i < peabs.Count; ++i)
        {
            Peab p = peabs[i];
            // A Peab moves if its house is gone or unfinished, or if earlier Peabs in the list
            // have already filled it. With capacity 5, the sixth Peab linked to one house is moved
            // to the first house with room.
            if (!houses.Contains(p.m_House) || p.m_House.m_Occupancy >= HabitationManager.c_OccupancyCapacity)
            {
                // move into the first house with room, if any
                p.m_House = null;
                for (int j = 0; j < houses.Count; ++j)
                {
                    if (houses[j].m_Occupancy < HabitationManager.c_OccupancyCapacity)
                    {
                        p.m_House = houses[j];
                        break;
                    }
                }
            }
            // With no room anywhere the Peab stays homeless with m_House null until space appears.
            if (p.m_House)
            {
                p.m_House.m_Occupancy++;
            }
        }
    }

    public int GetTotalHousing()
    {
        // Five places per erect house, whether occupied or not.
        return GetHouses().Count * HabitationManager.c_OccupancyCapacity;
    }

    // A child is born when the progress is full; free homes speed it up, it waits while there is no food.
    private void UpdateGrowth(float dt)
    {
        int pop = GetPeabs().Count;
        int housing = GetTotalHousing();
        // No growth on an empty planet, when every home is taken, or while the stores hold no
        // food.
        if (pop <= 0 || pop >= housing || GetTotalInventory().GetCountForType(Resource.FOOD) <= 0)
        {
            return;
        }
        // Progress per real second is free homes divided by RealSecondsPerGameYear. With 10 places
        // and 7 Peabs, 3 free homes give one birth every third of a game year.
        m_GrowthProgress += dt * (housing - pop) * c_BirthsPerFreeHome / GameController.RealSecondsPerGameYear;
        if (m_GrowthProgress >= 1.0f)
        {
            m_GrowthProgress = 0.0f;
            List<House> houses = GetHouses();
            House home = null;
            // Since pop is below housing and UpdateHousing has just counted occupancy, the newborn
            // goes to the first house with room.
            for (int i = 0; i < houses.Count; ++i)
            {
                if (houses[i].m_Occupancy < HabitationManager.c_OccupancyCapacity)
                {
                    home = houses[i];
                    break;
                }
            }
            Creature.SpawnFromDataType(Data.GetCreature("Peab"), this, home.transform.localPosition);
        }
    }

    public float GetGrowthProgress()
    {
        return m_GrowthProgress;
    }

    public void GetPopulationByAge(out int adults, out int children)
    {
        adults = GetWorkingPopulation();
        // Everyone who is not an adult counts as a child.
        children = GetPeabs().Count - adults;
    }

    // Children learn while teachers work.
    public float GetEducationRate(float education, float age)
    {
        // Under age 16 a child gains education at the number of teachers times the education still
        // missing, per game year. With 2 teachers and education 0.25 that is 1.5 per year, which
        // shrinks as education grows. From 16 on it is 0.
        return age < 16.0f ? GetNumAssignedToProfession(Profession.SCHOOL) * (1.0f - education) / GameController.RealSecondsPerGameYear : 0.0f;
    }

    // Homes and the luxuries consumed this year keep Peabs happy.
    public float GetHappinessTrend()
    {
        // Population is floored at 1 so an empty planet does not divide by zero.
        float pop = Mathf.Max(1, GetPeabs().Count);
        // Housing gives up to 0.75 and luxuries per head up to 0.25. With 10 places, 5 Peabs and 2
        // luxuries: 0.75 + 0.4 × 0.25 = 0.85.
        return Mathf.Min(1.0f, GetTotalHousing() / pop) * 0.75f + Mathf.Min(1.0f, m_Luxuries / pop) * 0.25f;
    }

    public void RegisterPlanetaryRecipeEffects(List<ResourceCount> consumed)
    {
        for (int i = 0; i < consumed.Count; ++i)
        {
            Resource r = consumed[i].m_Resource;
            // Only these four resources count as luxuries toward happiness.
            if (r == Resource.JEWELRY || r == Resource.CLOTHES || r == Resource.BOOZE || r == Resource.ELECTRONICS)
            {
                m_Luxuries += consumed[i].m_Count;
            }
        }
    }

    // -1 freezing in midwinter, +1 sweltering in midsummer.
    public float GetTemperature()
    {
        // Season value 0 gives -0.5, 0.25 gives 0 and 0.5 gives +0.5, following the cosine over
        // the year.
        return -Mathf.Cos(GameController.GetSeasonValue() * 2.0f * Mathf.PI) * c_TemperatureSwing;
    }

    public bool IsIntemperateSeason()
    {
        // True when the temperature is beyond ±0.333, a band around midwinter and midsummer. A
        // season value of 0.25 gives 0 and is temperate.
        return Mathf.Abs(GetTemperature()) > 0.333f;
    }

    public void HandleNewYear()
    {
        for (int i = 0; i < m_Yields.Length; ++i)
        {
            m_Yields[i].NewYear();
        }
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            // Yields roll over before the buildings' own year handling, and the luxury count
            // restarts for the new year.
            buildings[i].HandleNewYear();
        }
        m_Luxuries = 0.0f;
    }

    //-----------------------------------------------------
    // Storage and production
    public Building GetBestStorage(Vector3 pos, ResourceCount rc)
    {
        // This overload only checks that the storage holds some of the resource; rc.m_Count is not
        // used.
        return GetBestStorage(pos, inv => inv.GetCountForType(rc.m_Resource) > 0);
    }

    // The nearest storage with room for that many.
    public Building GetBestStorage(Vector3 pos, int space)
    {
        return GetBestStorage(pos, inv => inv.HasRoomFor(space));
    }

    private Building GetBestStorage(Vector3 pos, System.Predicate<Inventory> fits)
    {
        Building best = null;
        float best_dist = 0.0f;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            // Only buildings flagged as storage are considered. Among those that fit, the nearest
            // in planet space wins.
            if (!b.m_TreatAsStorage || !fits(b.m_Inventory))
            {
                continue;
            }
            float dist = Vector3.Distance(pos, b.transform.localPosition);
            if (!best || dist < best_dist)
            {
                best = b;
                best_dist = dist;
            }
        }
        return best;
    }

    public bool AnyStorageAvailable(ResourceCount rc)
    {
        // Only checks that some storage has room for the count. The origin position only affects
        // which storage is picked, not the result.
        return GetBestStorage(Vector3.zero, rc.m_Count);
    }

    public Inventory GetTotalInventory()
    {
        Inventory total = new Inventory();
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            if (!b.m_TreatAsStorage)
            {
                continue;
            }
            // Sums resources, used space and capacity over storage buildings only; stock inside
            // other buildings is left out.
            total.Add(b.m_Inventory.m_Resources);
            total.m_CurSize += b.m_Inventory.m_CurSize;
            total.m_MaxSize += b.m_Inventory.m_MaxSize;
        }
        return total;
    }

    public ResourceCube FindFreeResourceCubeNearby(Vector3 pos, float radius, Resource r, int maxCount)
    {
        List<ResourceCube> cubes = Live(m_ResourceCubes);
        for (int i = 0; i < cubes.Count; ++i)
        {
            ResourceCube c = cubes[i];
            // Returns the first match in registry order, not the nearest. A cube already held, or
            // with maxCount or more, is skipped.
            if (!c.m_Held && c.m_ResourceCount.m_Resource == r && c.m_ResourceCount.m_Count < maxCount
                && Vector3.Distance(c.transform.localPosition, pos) < radius)
            {
                return c;
            }
        }
        return null;
    }

    public int GetProductionLimitFor(Resource r)
    {
        int limit;
        if (m_ProductionLimits.TryGetValue(r, out limit))
        {
            return limit;
        }
        return c_DefaultProductionLimit;
    }

    public void SetProductionLimitFor(Resource r, int limit)
    {
        m_ProductionLimits[r] = limit;
    }

    // A recipe stops once the planet stocks its limit of the recipe's output.
    public bool ProductionLimitsAllow(RecipeData recipe)
    {
        Resource r = recipe.GetPrimaryOutput();
        // A recipe without a primary output is never limited. With a limit of 20 and 20 stocked,
        // the recipe stops until the stock drops.
        return r == Resource.NONE || GetTotalInventory().GetCountForType(r) < GetProductionLimitFor(r);
    }

    // Richer iron and coal deposits are mined faster.
    public float GetRecipeTimeAdjustment(RecipeData recipe)
    {
        switch (recipe.GetPrimaryOutput())
        {
            case Resource.IRON:
                // The recipe time is divided by the deposit quality: quality 3 takes a third of
                // the normal time.
                return 1.0f / m_ResourceQualityIron;
            case Resource.COAL:
                return 1.0f / m_ResourceQualityCoal;
        }
        return 1.0f;
    }

    public bool HasBuildingProducing(Resource r)
    {
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            if (buildings[i].IsErect() && buildings[i].GetPrimaryOutput() == r)
            {
                return true;
            }
        }
        return false;
    }

    public void LogYield(Resource r, int count, GlobalYieldTally.Source src, int nameHash = 0)
    {
        // NONE and zero amounts are ignored, so consumption of nothing leaves no entry in the
        // tally.
        if (r != Resource.NONE && count != 0)
        {
            m_Yields[(int)r].Contribute(count, src, nameHash);
        }
    }

    public void LogYield(List<ResourceCount> list, GlobalYieldTally.Source src, int nameHash)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            LogYield(list[i].m_Resource, list[i].m_Count, src, nameHash);
        }
    }

    public void LogConsumption(Resource r, int count, GlobalYieldTally.Source src, int nameHash)
    {
        // Consumption is logged as a negative yield in the same tally.
        LogYield(r, -count, src, nameHash);
    }

    public void LogConsumption(ResourceCount rc, GlobalYieldTally.Source src, int nameHash)
    {
        LogYield(rc.m_Resource, -rc.m_Count, src, nameHash);
    }

    public void LogConsumption(List<ResourceCount> list, GlobalYieldTally.Source src, int nameHash)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            LogYield(list[i].m_Resource, -list[i].m_Count, src, nameHash);
        }
    }

    public string DescribeGlobalYield(Resource r)
    {
        return m_Yields[(int)r].Describe();
    }

    //-----------------------------------------------------
    // Rally, combat and invasions
    public void SetRallyPoint(Vector3 p)
    {
        m_RallyPoint = p;
        m_RallyActive = true;
    }

    public void ClearRallyPoint()
    {
        m_RallyActive = false;
    }

    public bool IsRallyPointActive()
    {
        return m_RallyActive;
    }

    public Vector3 GetRallyPoint()
    {
        return m_RallyPoint;
    }

    public float GetInvasionTimer()
    {
        return m_InvasionTimer;
    }

    // Every creature targets the best foe among the creatures, buildings and ships here.
    private void UpdateTargets()
    {
        List<TargetMatrix> matrix = new List<TargetMatrix>();
        List<Creature> creatures = GetAllCreatures();
        for (int i = 0; i < creatures.Count; ++i)
        {
            TargetMatrix t = new TargetMatrix();
            t.SetForCreature(creatures[i]);
            matrix.Add(t);
        }
        // Creatures fill the first creature_count slots of the matrix; buildings and ships follow
        // as targets only.
        int creature_count = matrix.Count;

        // The registry is copied so that adding ships does not put them into m_Buildings. A ship
        // can be added to this list because Ship derives from Building.
        List<Building> buildings = new List<Building>(GetBuildings());
        List<Ship> ships = GameController.GetShips();
        for (int i = 0; i < ships.Count; ++i)
        {
            if (ships[i] && ships[i].m_Planet == this)
            {
                buildings.Add(ships[i]);
            }
        }
        for (int i = 0; i < buildings.Count; ++i)
        {
            TargetMatrix t = new TargetMatrix();
            t.SetForBuilding(buildings[i]);
            matrix.Add(t);
        }

        // Only the creature entries get a target written back; m_Owner of those slots is always a
        // Creature.
        TargetMatrix.SortTargets(matrix, creature_count);
        for (int i = 0; i < creature_count; ++i)
        {
            ((Creature)matrix[i].m_Owner).m_Target = matrix[i].m_NewTarget != null ? matrix[i].m_NewTarget.m_Owner : null;
        }
    }

    // A colonized planet is invaded by trolls every so often, more of them the harder the game.
    private void UpdateInvasion(float dt)
    {
        // No invasion clock runs while the planet is empty, when difficulty is zero or less, or
        // while an invasion is already under way here.
        if (!IsColonized() || GameController.DifficultyScale <= 0.0f || GameController.IsPlanetBeingInvaded(this))
        {
            return;
        }
        // The timer counts in game years, so an interval of 1 means one game year of real time.
        m_InvasionTimer -= dt / GameController.RealSecondsPerGameYear;
        if (m_InvasionTimer > 0.0f)
        {
            return;
        }
        m_InvasionTimer = c_InvasionInterval;

        CreatureData troll = Data.GetCreature("Troll");
        Ship ship = Ship.Spawn(1);
        ship.m_Type = Ship.Type.INVASION;
        ship.m_TargetPlanet = this;
        ship.m_NextPlanet = this;
        // The ship starts 10 units from the planet centre in a random direction and is set to
        // travel to this planet.
        ship.transform.position = transform.position + Random.onUnitSphere * c_InvasionDistance;
        ship.m_State.Index = (int)Ship.ShipState.TRAVELING;
        // Ceiling of 5 × difficulty: a scale of 0.5 gives 3 trolls, a scale of 1 gives 5.
        for (int i = Mathf.CeilToInt(c_MaxInvaders * GameController.DifficultyScale); i > 0; --i)
        {
            // Trolls are spawned with no planet and go straight into the ship.
            Creature.SpawnFromDataType(troll, null, Vector3.zero).Embark(ship);
        }
        GameController.RegisterShip(ship);
    }

    //-----------------------------------------------------
    // The surface
    public int GetFaceIndexOnSurface(Vector3 pos, out Vector3 loc)
    {
        return m_SurfaceGround.FindFaceIndexOnSurface(pos, out loc);
    }

    public void GetPointOnSurface(Vector3 pos, out Vector3 result)
    {
        m_SurfaceGround.FindPointOnSurface(pos, out result);
    }

    public int GetElevationOfPoint(Vector3 pos)
    {
        Vector3 loc;
        int i = GetFaceIndexOnSurface(pos, out loc);
        // A point not over any face counts as elevation 0.
        if (i < 0)
        {
            return 0;
        }
        return (int)m_SurfaceGround.m_Faces[i].m_ElevationTier;
    }

    public Vector3 FindLandingSpot()
    {
        FaceSet land = m_SurfaceGround.GetFaces(Surface.c_GetFacesForLandBuilding);
        if (land.Count > 0)
        {
            return land[Random.Range(0, land.Count)].m_Centroid;
        }
        // With no land face left, the spot is random on the ocean sphere.
        return Random.onUnitSphere * m_OceanHeight;
    }

    // The faces a building of that size covers around the anchor face, and their center.
    private static FaceSet BuildingShape(Surface s, int anchor, Vector3 hitPoint, int triangleSize, out Vector3 pos)
    {
        int level = s.GetSubdivisionLevel();
        Face face = s.m_Faces[anchor];
        FaceSet set = new FaceSet();
        // Buildings of size 5 or more take every face around the original vertex nearest the hit
        // point. A negative neighbour index marks a missing face.
        if (triangleSize >= 5)
        {
            short[] neighbors = Surface.GetOriginalVertexNeighbors(level, face.GetOriginalVertexIndexClosestTo(hitPoint));
            for (int i = 0; i < neighbors.Length; ++i)
            {
                if (neighbors[i] >= 0)
                {
                    set.Add(s.m_Faces[neighbors[i]]);
                }
            }
        }
        else
        {
            set.Add(face);
            // the neighbours nearest the hit point, nearest first
            List<int> neighbor_indices = Surface.GetOriginalFace(level, anchor).m_Neighbors;
            List<Face> neighbors = new List<Face>();
            for (int i = 0; i < neighbor_indices.Count; ++i)
            {
                Face f = s.m_Faces[neighbor_indices[i]];
                float dist = Vector3.Distance(f.m_Centroid, hitPoint);
                int at = neighbors.Count;
                // Insertion sort by centroid distance to the hit point. A neighbour that is as
                // close as one already in the list goes after it.
                while (at > 0 && Vector3.Distance(neighbors[at - 1].m_Centroid, hitPoint) > dist)
                {
                    --at;
                }
                neighbors.Insert(at, f);
            }
            // The anchor plus the triangleSize - 1 nearest neighbours, limited by how many
            // neighbours exist. Size 3 gives the anchor and its two nearest.
            for (int i = 0; i < neighbors.Count && i < triangleSize - 1; ++i)
            {
                set.Add(neighbors[i]);
            }
        }
        pos = Vector3.zero;
        for (int i = 0; i < set.Count; ++i)
        {
            // The building's position is the mean of the covered face centroids.
            pos += set[i].m_Centroid / set.Count;
        }
        return set;
    }

    // The buildable spot nearest the hit point among the faces around the center face; else the spot at the center.
    public bool CollectBuildableFaces(Face centerFace, Vector3 hitPoint, int triangleSize, ref FaceSet occupiedFaces, ref Vector3 pos, Surface.GetFaceRequestParams rp)
    {
        Surface s = centerFace.m_Surface;
        int level = s.GetSubdivisionLevel();
        // Candidates are the centre face plus every face that touches one of its original
        // vertices, without duplicates. Each candidate is tried as the anchor of a shape.
        int center = s.m_Faces.IndexOf(centerFace);
        List<int> anchors = new List<int>();
        anchors.Add(center);
        List<int> vertices = Surface.GetOriginalFace(level, center).m_Vertices;
        for (int i = 0; i < vertices.Count; ++i)
        {
            short[] neighbors = Surface.GetOriginalVertexNeighbors(level, vertices[i]);
            for (int j = 0; j < neighbors.Length; ++j)
            {
                if (neighbors[j] >= 0)
                {
                    AddOnce(anchors, neighbors[j]);
                }
            }
        }

        occupiedFaces = null;
        bool found = false;
        float best_dist = 0.0f;
        for (int i = 0; i < anchors.Count; ++i)
        {
            Vector3 p;
            FaceSet set = BuildingShape(s, anchors[i], hitPoint, triangleSize, out p);
            bool ok = true;
            for (int j = 0; j < set.Count; ++j)
            {
                // A shape is buildable only if every face it covers matches the request
                // parameters.
                if (!set[j].MatchesParams(rp))
                {
                    ok = false;
                    break;
                }
            }
            float dist = Vector3.Distance(p, hitPoint);
            // The centre shape is always recorded first, so occupiedFaces and pos are set even
            // when nothing fits. After that a buildable shape replaces a shape that does not fit,
            // or a buildable one farther from the hit point.
            if (occupiedFaces == null || (ok && (!found || dist < best_dist)))
            {
                occupiedFaces = set;
                pos = p;
                best_dist = dist;
                found = ok;
            }
        }
        // True only if some shape fits entirely. Otherwise occupiedFaces holds the centre shape
        // for display.
        return found;
    }

    public bool PositionRespectsBoundaries(Building b, Vector3 pos, List<Vector3> errorPositions, ref string error)
    {
        bool ok = true;
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building other = buildings[i];
            // Every conflicting building is reported rather than stopping at the first, so each
            // one can be marked. The error text is the same for all of them.
            if (other != b && Vector3.Distance(pos, other.transform.localPosition) < b.GetBoundaryRadiusTo(other))
            {
                errorPositions.Add(other.transform.position);
                error = "Another building is working this area";
                ok = false;
            }
        }
        return ok;
    }

    public void RecalculateWorkedAreas()
    {
        for (int i = 0; i < m_SurfaceGround.m_Faces.Count; ++i)
        {
            // Flags on both surfaces are cleared and then rebuilt from every building, so a
            // removed building's marks disappear.
            m_SurfaceGround.m_Faces[i].m_WorkedFlags = 0;
        }
        for (int i = 0; i < m_SurfaceOcean.m_Faces.Count; ++i)
        {
            m_SurfaceOcean.m_Faces[i].m_WorkedFlags = 0;
        }
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            Building b = buildings[i];
            // Buildings that can be built on water mark ocean faces, all others mark ground faces.
            Surface s = b.m_Data.m_CanBuildOnWater ? m_SurfaceOcean : m_SurfaceGround;
            for (int j = 0; j < b.m_WorkedFaceIndices.Length; ++j)
            {
                int face = b.m_WorkedFaceIndices[j];
                if (face >= 0)
                {
                    // One bit per collision layer: layer 2 sets bit value 4. Negative indices are
                    // empty slots.
                    s.m_Faces[face].m_WorkedFlags |= 1 << (int)b.m_Data.m_CollLayer;
                }
            }
        }
    }

    //-----------------------------------------------------
    // Meshes made from faces, children of the planet
    private GameObject Attach(GameObject go)
    {
        // Reset to identity relative to the planet, so the mesh's planet-space vertices line up
        // and the mesh turns with the planet.
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Science.OneVec;
        return go;
    }

    private GameObject CreateMeshObject(string name, Material m, Mesh mesh)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshRenderer>().material = m;
        go.AddComponent<MeshFilter>().mesh = mesh;
        return Attach(go);
    }

    private GameObject CreateMeshObject(string name, Material m, List<Vector3> vertices, List<int> triangles)
    {
        Vector3[] normals = new Vector3[vertices.Count];
        for (int i = 0; i < vertices.Count; ++i)
        {
            // Normals point away from the planet centre, so lighting matches a sphere around the
            // local origin.
            normals[i] = vertices[i].normalized;
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.normals = normals;
        mesh.SetTriangles(triangles.ToArray(), 0);
        return CreateMeshObject(name, m, mesh);
    }

    public void GenerateWaves(Material m, List<Vector3> vertices, List<int> triangles)
    {
        CreateMeshObject("Waves", m, vertices, triangles);
    }

    public GameObject GenerateFaceGrid(Material m, FaceSet faces)
    {
        List<Vector3> vertices = null;
        List<int> triangles = null;
        faces.GenerateGridVertices(c_BorderInset, ref vertices, ref triangles);
        // No vertices means nothing to draw, and the caller receives null.
        if (vertices == null)
        {
            return null;
        }
        return CreateMeshObject("Grid", m, vertices, triangles);
    }

    public GameObject GenerateFaceBorder(Material m, FaceSet faces)
    {
        // A null or edgeless face set gives no border object.
        EdgeSet edges = faces != null ? faces.CreateEdgeSet() : null;
        if (edges == null || edges.Count == 0)
        {
            return null;
        }
        List<Vector3> vertices = null;
        List<int> triangles = null;
        edges.GenerateBorderVertices(c_BorderInset, ref vertices, ref triangles);
        return CreateMeshObject("Border", m, vertices, triangles);
    }

    public GameObject GenerateFarmCover(Material m, int[] faceIndices)
    {
        List<Face> faces = new List<Face>();
        for (int i = 0; i < faceIndices.Length; ++i)
        {
            // Negative indices are empty slots and are skipped.
            if (faceIndices[i] >= 0)
            {
                faces.Add(m_SurfaceGround.m_Faces[faceIndices[i]]);
            }
        }
        return CreateMeshObject("Farm Cover", m, m_SurfaceGround.GenerateMeshForFaces(faces));
    }

    private GameObject Project(Material m, Vector3 pos, Vector3 forward, float radius, Surface.GetFaceRequestParams rp, float minHeight)
    {
        FaceSet faces = m_SurfaceGround.GetFacesInSphere(pos, radius, rp);
        return Attach(m_SurfaceGround.GenerateProjection(faces, m, pos, forward, radius, minHeight));
    }

    // Also shown over the sea.
    public GameObject GenerateBorder(Material m, Vector3 pos, Vector3 forward, float radius)
    {
        // With the ocean height as the minimum height, the projection also lies on the water
        // surface, while GenerateGroundCover uses zero.
        return Project(m, pos, forward, radius, Surface.c_GetFacesForAnywhereDecal, m_OceanHeight);
    }

    public GameObject GenerateGroundCover(Material m, Vector3 pos, Vector3 forward, float radius)
    {
        return Project(m, pos, forward, radius, Surface.c_GetFacesForSurfaceDecal, 0.0f);
    }

    //-----------------------------------------------------
    // The view: the camera stays, the planet turns
    private void UpdateView()
    {
        InputController ic = InputController.Shared();
        if (MenuController.InViewMode(MenuController.View.WORLD))
        {
            Transform cam = CameraController.GetCameraTransform();
            Vector3 axis = Vector3.zero;
            // Opposite keys cancel. Axes are taken from the camera, so the planet turns in the
            // direction on screen that the key names.
            if (ic.IsOn(InputController.c_ActionRotateLeft))
            {
                axis += cam.up;
            }
            if (ic.IsOn(InputController.c_ActionRotateRight))
            {
                axis -= cam.up;
            }
            if (ic.IsOn(InputController.c_ActionRotateUp))
            {
                axis += cam.right;
            }
            if (ic.IsOn(InputController.c_ActionRotateDown))
            {
                axis -= cam.right;
            }
            if (axis != Vector3.zero)
            {
                // 90 degrees per second of unscaled time. The step is applied in world space
                // before the existing rotation, so turning also works while the game is paused.
                m_IdealRotation = Quaternion.AngleAxis(c_RotateSpeed * Time.unscaledDeltaTime, axis) * m_IdealRotation;
                MissionController.LogCameraRotation();
            }
            if (ic.IsOn(InputController.c_ActionDragCameraCenter) && ic.GetMouseDelta() != Vector3.zero)
            {
                // The drag moves the offset against the mouse delta, and SetCameraOffset also
                // moves the lerp target.
                SetCameraOffset(m_CameraOffset - ic.GetMouseDelta() * c_DragSpeed);
                MissionController.LogCameraShift();
            }
            if (ic.IsJustOn(InputController.c_ActionCenterCamera))
            {
                MissionController.LogCameraRecenter();
                Recenter();
            }
        }

        if (m_LerpParam < 1.0f)
        {
            // The parameter advances by speed per second, so a lerp lasts 1/speed seconds: half a
            // second for Recenter and five for the intro.
            m_LerpParam = Mathf.Min(1.0f, m_LerpParam + m_LerpSpeed * Time.unscaledDeltaTime);
            float t = Ease.InOutSine(m_LerpParam, 0.0f, 1.0f);
            // Offset and rotation share the same sine-eased parameter, so both start and finish
            // together.
            m_CameraOffset = Vector3.Lerp(m_LerpFromOffset, m_LerpToOffset, t);
            transform.localRotation = Quaternion.Slerp(m_LerpFromRotation, m_IdealRotation, t);
        }
        else
        {
            // Outside a lerp the transform follows the ideal rotation directly, so key rotation
            // takes effect the same frame.
            transform.localRotation = m_IdealRotation;
        }
        CameraController.SetOffset(m_CameraOffset);

        // the grid shows where the building being placed can go
        Building placing = Building.GetPlacementBuilding();
        if (m_GridSurface)
        {
            // The grids are shown only while a building is being placed, each for the surface that
            // building can use.
            m_GridSurface.SetActive(placing && placing.m_Data.m_CanBuildOnLand);
        }
        if (m_GridOcean)
        {
            m_GridOcean.SetActive(placing && placing.m_Data.m_CanBuildOnWater);
        }
    }

    public Quaternion GetIdealRotation()
    {
        return m_IdealRotation;
    }

    public void SnapToRotation(Quaternion q)
    {
        // Setting the parameter to 1 ends any running lerp, so the transform stays at q.
        m_IdealRotation = q;
        transform.localRotation = q;
        m_LerpParam = 1.0f;
    }

    // Turns to q and moves the camera offset over 1/speed seconds, starting at the given progress.
    public void LerpToRotation(Quaternion q, Vector3 offset, float speed, float progress)
    {
        // The lerp starts from the current transform rotation and offset, so a new lerp that
        // interrupts another continues smoothly.
        m_LerpFromRotation = transform.localRotation;
        m_LerpFromOffset = m_CameraOffset;
        m_IdealRotation = q;
        m_LerpToOffset = offset;
        m_LerpSpeed = speed;
        // A progress above 0 skips the start of the lerp; Recenter and ReplayIntro start from 0.
        m_LerpParam = progress;
    }

    public void SetCameraOffset(Vector3 offset)
    {
        m_CameraOffset = offset;
        // Also moves the lerp target, so a lerp already running ends at this offset instead of its
        // old one.
        m_LerpToOffset = offset;
    }

    public void Recenter()
    {
        // Keeps the rotation and brings the offset back to zero over half a second.
        LerpToRotation(m_IdealRotation, Vector3.zero, c_RecenterSpeed, 0.0f);
    }

    public void ReplayIntro()
    {
        Quaternion q = m_IdealRotation;
        // The planet jumps half a turn about world up, then turns back to its former rotation over
        // five seconds.
        transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up) * q;
        LerpToRotation(q, m_CameraOffset, c_IntroSpeed, 0.0f);
    }

    public void Shake()
    {
        List<WorldObject> world_objects = GetWorldObjects();
        for (int i = 0; i < world_objects.Count; ++i)
        {
            world_objects[i].TriggerWobble();
        }
        List<Building> buildings = GetBuildings();
        for (int i = 0; i < buildings.Count; ++i)
        {
            // Every building is asked to wiggle with argument 0, alongside the wobble of the world
            // objects.
            buildings[i].RequestWiggle(0.0f);
        }
    }

    //-----------------------------------------------------
    // Save and load: one block per planet, its buildings, creatures and world objects nested in it
    private static void SaveBlocks<T>(SavePropertyBlock pb, string tag, List<T> list, System.Action<T, SavePropertyBlock> save)
    {
        pb.StartTag(tag);
        // Copied so that saving cannot change the list while it is iterated. Each item gets its
        // own property block nested under the tag.
        T[] items = list.ToArray();
        for (int i = 0; i < items.Length; ++i)
        {
            SavePropertyBlock block = pb.m_SaveFile.StartPropertyBlock(tag);
            save(items[i], block);
            pb.m_SaveFile.FinishPropertyBlock(block);
        }
        pb.EndTag();
    }

    // Loads each block now; its post-load runs in PostLoadInit.
    private void LoadBlocks<T>(SavePropertyBlock pb, string tag, System.Func<SavePropertyBlock, T> load, System.Action<T, SavePropertyBlock> postLoad)
    {
        List<SavePropertyBlock> blocks = pb.LoadPropertyBlockList(tag);
        for (int i = 0; i < blocks.Count; ++i)
        {
            SavePropertyBlock block = blocks[i];
            T item = load(block);
            // item and block are declared inside the loop, so each queued closure keeps its own
            // pair.
            m_PostLoad.Add(() => postLoad(item, block));
        }
    }

    public void Save(SaveFile sf)
    {
        BinaryWriter writer = sf.m_Writer;
        SavePropertyBlock pb = sf.StartPropertyBlock("PlanetManager");
        // Planet data is stored as the hash of its name; Load resolves it with Data.GetPlanet.
        pb.SaveInt("DataHash", m_PlanetData.m_Name.GetHashCode());
        pb.SaveString("PlanetName", m_PlanetName);
        pb.SaveVector("Position", transform.position);
        pb.SaveQuaternion("Rotation", m_IdealRotation);
        pb.SaveVector("CameraOffset", m_CameraOffset);
        pb.SaveFloat("OceanHeight", m_OceanHeight);
        pb.SaveInt("Ecology", (int)m_Ecology);
        pb.SaveInt("QualityIron", m_ResourceQualityIron);
        pb.SaveInt("QualityCoal", m_ResourceQualityCoal);
        pb.SaveBool("RallyActive", m_RallyActive);
        pb.SaveVector("RallyPoint", m_RallyPoint);
        pb.SaveFloat("Growth", m_GrowthProgress);
        pb.SaveFloat("Invasion", m_InvasionTimer);
        pb.SaveFloat("Luxuries", m_Luxuries);

        List<ResourceCount> limits = new List<ResourceCount>();
        foreach (KeyValuePair<Resource, int> limit in m_ProductionLimits)
        {
            limits.Add(new ResourceCount(limit.Key, limit.Value));
        }
        pb.SaveResourceList("Limits", limits);

        // the cubes lying about, not those on their way into a building
        List<ResourceCount> cubes = new List<ResourceCount>();
        List<Vector3> cube_positions = new List<Vector3>();
        List<ResourceCube> all_cubes = Live(m_ResourceCubes);
        for (int i = 0; i < all_cubes.Count; ++i)
        {
            // Cubes that will be deleted when their lerp ends are not saved.
            if (!all_cubes[i].m_DeleteOnLerpComplete)
            {
                cubes.Add(all_cubes[i].m_ResourceCount);
                // Positions are stored in planet space, so cubes come back in the same place on
                // the surface wherever the planet is.
                cube_positions.Add(transform.worldToLocalMatrix.MultiplyPoint(all_cubes[i].transform.position));
            }
        }
        pb.SaveResourceList("Cubes", cubes);
        pb.SaveVectorArray("CubePositions", cube_positions.ToArray());

        // Raw integers written straight to the stream inside the tag: for each resource, this year
        // then last year, a count followed by source, amount and hash for each entry. Load reads
        // in the same order.
        pb.StartTag("Yields");
        for (int i = 0; i < m_Yields.Length; ++i)
        {
            List<GlobalYieldTally.Contributor>[] years = { m_Yields[i].m_ContributorsThisYear, m_Yields[i].m_ContributorsLastYear };
            for (int j = 0; j < years.Length; ++j)
            {
                writer.Write(years[j].Count);
                for (int k = 0; k < years[j].Count; ++k)
                {
                    GlobalYieldTally.Contributor c = years[j][k];
                    writer.Write((int)c.m_Source);
                    writer.Write(c.m_Amount);
                    writer.Write(c.m_SourceHash);
                }
            }
        }
        pb.EndTag();
        pb.StartTag("Ground");
        m_SurfaceGround.WriteToStreamBasic(writer);
        pb.EndTag();
        pb.StartTag("Ocean");
        m_SurfaceOcean.WriteToStreamBasic(writer);
        pb.EndTag();

        // Buildings, creatures and world objects are written in registry order, each into its own
        // block.
        SaveBlocks(pb, "Buildings", GetBuildings(), (b, block) => b.Save(block));
        SaveBlocks(pb, "Creatures", GetAllCreatures(), (c, block) => c.Save(block));
        SaveBlocks(pb, "WorldObjects", GetWorldObjects(), (o, block) => o.Save(block));
        sf.FinishPropertyBlock(pb);
    }

    // The terrain comes back from the saved surfaces through the spawner's own mesh generation.
    public static PlanetManager Load(SavePropertyBlock pb)
    {
        BinaryReader reader = pb.m_SaveFile.m_Reader;
        // Both surfaces are read first, because GeneratePlanet builds the planet object and its
        // meshes from them.
        pb.GoToHashedPosition("Ground");
        Surface ground = Surface.ReadFromStreamBasic(reader);
        pb.GoToHashedPosition("Ocean");
        Surface ocean = Surface.ReadFromStreamBasic(reader);
        Ecology ecology = (Ecology)pb.LoadInt("Ecology");
        PlanetManager pm = PlanetSpawner.GeneratePlanet(ground, ocean, ecology);
        pm.m_Ecology = ecology;
        pm.m_PlanetData = Data.GetPlanet(pb.LoadInt("DataHash"));
        pm.m_PlanetName = pb.LoadString("PlanetName");
        pm.m_OceanHeight = pb.LoadFloat("OceanHeight");
        pm.m_ResourceQualityIron = pb.LoadInt("QualityIron");
        pm.m_ResourceQualityCoal = pb.LoadInt("QualityCoal");
        pm.m_RallyActive = pb.LoadBool("RallyActive");
        pm.m_RallyPoint = pb.LoadVector("RallyPoint");
        pm.m_GrowthProgress = pb.LoadFloat("Growth");
        pm.m_InvasionTimer = pb.LoadFloat("Invasion");
        pm.m_Luxuries = pb.LoadFloat("Luxuries");
        pm.transform.position = pb.LoadVector("Position");
        // SnapToRotation ends any lerp, and SetCameraOffset also sets the lerp target, so the view
        // starts at rest.
        pm.SnapToRotation(pb.LoadQuat("Rotation"));
        pm.SetCameraOffset(pb.LoadVector("CameraOffset"));

        List<ResourceCount> limits = pb.LoadResourceList("Limits");
        for (int i = 0; i < limits.Count; ++i)
        {
            pm.m_ProductionLimits[limits[i].m_Resource] = limits[i].m_Count;
        }

        pb.GoToHashedPosition("Yields");
        for (int i = 0; i < pm.m_Yields.Length; ++i)
        {
            List<GlobalYieldTally.Contributor>[] years = { pm.m_Yields[i].m_ContributorsThisYear, pm.m_Yields[i].m_ContributorsLastYear };
            for (int j = 0; j < years.Length; ++j)
            {
                // Mirrors the layout in Save; a different count or order would shift every value
                // that follows.
                int count = reader.ReadInt32();
                for (int k = 0; k < count; ++k)
                {
                    GlobalYieldTally.Source source = (GlobalYieldTally.Source)reader.ReadInt32();
                    int amount = reader.ReadInt32();
                    int hash = reader.ReadInt32();
                    years[j].Add(new GlobalYieldTally.Contributor(source, amount, hash));
                }
            }
        }

        // Objects are created now, and their post-load steps wait in m_PostLoad until
        // PostLoadInit, when every planet and ship exists.
        pm.LoadBlocks(pb, "Buildings", block => Building.Load(pm, block), (b, block) => b.PostLoadInit(block));
        pm.LoadBlocks(pb, "Creatures", block => Creature.Load(pm, block), (c, block) => c.PostLoadInit(block));
        pm.LoadBlocks(pb, "WorldObjects", block => WorldObject.Load(pm, block), (o, block) => o.PostLoadInit(block));

        List<ResourceCount> cubes = pb.LoadResourceList("Cubes");
        Vector3[] cube_positions = pb.LoadVectorArray("CubePositions");
        // Each cube uses the position at the same index, so both saved lists must be the same
        // length.
        for (int i = 0; i < cubes.Count; ++i)
        {
            ResourceCube.Create(pm, cube_positions[i], Quaternion.identity, cubes[i]);
        }
        return pm;
    }

    // Runs once every planet and ship exists.
    public void PostLoadInit()
    {
        for (int i = 0; i < m_PostLoad.Count; ++i)
        {
            // Runs the steps in load order: buildings, then creatures, then world objects.
            m_PostLoad[i]();
        }
        // Cleared so that a second call does not repeat the steps.
        m_PostLoad.Clear();
        // Worked flags are rebuilt only after the buildings' post-load steps have run.
        RecalculateWorkedAreas();
    }
}
