/*
 * Runs one ship through a frame-by-frame state machine. The current ShipState is stored in
 * m_State.Index. Update switches on that state, and the states lead from construction (gathering,
 * then building) to packing colonists, launching, flying in world space, approaching and landing
 * on m_NextPlanet, and then becoming storage, settling a trade or finishing an invasion. A
 * separate intro path drops an already-built ship onto its planet as a crash landing that ends in
 * storage. The movement helpers share m_Velocity, whose frame switches between planet-local and
 * world space whenever SetCoordSystem reparents the ship. A load calls LoadInternal first, which
 * creates the boarders, and then PostLoadInit, which resolves planet links and finishes setting up
 * each boarder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds on the inherited m_State, m_Planet, m_Inventory, m_Jobs, m_Art, m_Data, m_Health and
/// m_Faction, which every state below reads or writes.
/// </summary>
public class Ship : Building
{
    /// <summary>
    /// Latches so that the reentry and crash sounds start only once during the intro descent;
    /// nothing in this class clears them again.
    /// </summary>
    public bool m_CrashAudioTriggered;
    public bool m_ReentryAudioTriggered;

    /// <summary>
    /// m_TargetPlanet is the mission destination and m_HomePlanet is where the ship is built; for
    /// trade, m_NextPlanet swaps between these two after each settlement.
    /// </summary>
    public PlanetManager m_TargetPlanet;
    public PlanetManager m_NextPlanet;   // the planet where we think we're going next
    public PlanetManager m_HomePlanet;
    public Launchpad m_Launchpad;
    /// <summary>
    /// CallForPeabs works toward exactly this many creatures on board, and ReadyToLaunch needs an
    /// exact match and a value above zero.
    /// </summary>
    public int m_DesiredColonistCount = 5;
    /// <summary>
    /// m_ReentryTimer delays the intro fall, and m_EntryNoteTimer delays the intro note once the
    /// ship has become storage.
    /// </summary>
    public float m_ReentryTimer;
    public float m_EntryNoteTimer;

    /// <summary>
    /// Chooses the branch taken on arrival and on landing; SetAsStorage overwrites it with
    /// COLONIZATION.
    /// </summary>
    public Type m_Type;
    public List<ResourceCount> m_MissionRequirements;
    /// <summary>
    /// TRADE_SETTLE_ACCOUNTS stocks one of these two lists depending on which planet the ship is
    /// at.
    /// </summary>
    public List<ResourceCount> m_ShipmentToHomePlanet;
    public List<ResourceCount> m_ShipmentToRemotePlanet;

    /// <summary>
    /// Entries can be destroyed objects, so the loops test each entry before using it.
    /// </summary>
    public List<Creature> m_CreaturesOnBoard;
    public ParticleSystem m_FxFireOnPlanet;
    public ParticleSystem m_FxFireInSpace;
    public ParticleSystem m_FxImpact;

    /// <summary>
    /// m_LandingPos is in the local space of the planet being landed on, and m_CrashDir is the unit
    /// direction of the intro approach in that same space.
    /// </summary>
    public Vector3 m_LandingPos;
    public Vector3 m_CrashDir;

    private Vector3 m_CrashPos;
    /// <summary>
    /// Planet-local during launch, approach and landing, and world space while TRAVELING; each
    /// state change converts it with the matching parent matrix.
    /// </summary>
    private Vector3 m_Velocity;
    private float m_ConstructionProgress;
    private float m_FxImpactTimer;
    /// <summary>
    /// Rises from 0 to 1 while a defeated invasion ship tips over.
    /// </summary>
    private float m_FallParameter;

    /// <summary>
    /// Kept from LoadInternal until PostLoadInit, indexed the same way as m_CreaturesOnBoard.
    /// </summary>
    private List<SavePropertyBlock> m_BoarderPropertyBlocks;

    /// <summary>
    /// The order of these values matters: LoadInternal hides the art for every value up to
    /// CONSTRUCTION_BUILD, and that range also includes INTRO.
    /// </summary>
    public enum ShipState
    {
        INITIALIZING = 0,
        INTRO,
        CONSTRUCTION_GATHER,
        CONSTRUCTION_BUILD,
        PACKING_FOR_COLONIZATION,
        LANDING,
        STORAGE,
        DISMANTLE,          // ready to be removed from the game
        TRADE_SETTLE_ACCOUNTS,
        LAUNCHING,
        TRAVELING,
        LANDING_APPROACH,
        FINISHING_INVASION
    }

    public enum Type
    {
        COLONIZATION,
        TRADE,
        INVASION
    }


    public Ship()
    {
        // A new ship starts in INITIALIZING with empty cargo and boarder lists and belongs to the
        // PEAB faction.
        m_State.Index = (int)ShipState.INITIALIZING;
        m_MissionRequirements = new List<ResourceCount>();
        m_ShipmentToHomePlanet = new List<ResourceCount>();
        m_ShipmentToRemotePlanet = new List<ResourceCount>();
        m_CreaturesOnBoard = new List<Creature>();
        m_Faction = Creature.Faction.PEAB;
    }


    public void Awake()
    {
        // Looks up the same "Ship" building data that Spawn uses, so a ship placed by any route
        // gets m_Data.
        m_Data = Data.GetBuilding("Ship");
    }


    public static Ship Spawn(int variant = 0)
    {
        BuildingData data = Data.GetBuilding("Ship");
        // The result is null if the spawned object is not a Ship, because the cast uses as.
        return SpawnFromDataType(data, variant) as Ship;
    }


    public override void Update()
    {
        ShipState state = (ShipState)m_State.Index;

        switch (state)
        {
            case ShipState.INITIALIZING:
            {
                // m_HomePlanet must already be assigned. When no launchpad is open, the state
                // stays INITIALIZING and the check runs again next frame.
                Launchpad launchpad = m_HomePlanet.GetOpenLaunchpad();
                if (launchpad != null)
                {
                    m_Planet = m_HomePlanet;
                    m_Launchpad = launchpad;
                    // The art stays hidden until CONSTRUCTION_BUILD finishes and turns it back on.
                    m_Art.SetActive(false);
    
                    // put the ship on the planet for now
                    launchpad.m_ActiveShip = this;
                    this.transform.parent = m_HomePlanet.gameObject.transform;
                    transform.localPosition = m_Launchpad.transform.localPosition;
                    transform.localRotation = m_Launchpad.transform.localRotation;
                    m_State.Index = (int)ShipState.CONSTRUCTION_GATHER;
                }
            }
            break;

            case ShipState.INTRO:
            {
                // wait for the GameSetup to start this
                TweakGroup tweaks = Tweak.GetGroup("Ship");
                // Setup for the crash path, run when CheckTrigger reports true. It relies on
                // transform.parent and m_Planet, which SetupForIntro's caller must have set.
                if (m_State.CheckTrigger())
                {
                    SetCoordSystem(transform.parent);
                    // m_LandingPos becomes the surface point under the ship's current local
                    // position.
                    m_Planet.GetPointOnSurface(transform.localPosition, out m_LandingPos);
                    m_FxImpact.transform.parent = m_Planet.transform;
                    m_FxImpact.transform.localPosition = m_LandingPos;
                    m_FxImpact.transform.localScale = Science.OneVec;

                    // calculate the falling-in angles etc
                    Vector3 up = m_LandingPos.normalized;
                    // Builds a sideways direction from the camera and crosses it with the surface
                    // normal so the result is tangent to the surface. If the two are nearly
                    // parallel (length under 0.1), random vectors are tried until one gives a
                    // usable cross product.
                    Vector3 cam_tangent = (Camera.main.transform.up*-0.2f) + Camera.main.transform.right;
                    cam_tangent = Vector3.Cross(cam_tangent, up);
                    while (cam_tangent.sqrMagnitude < 0.01f)
                    {
                        Vector3 a = UnityEngine.Random.onUnitSphere;
                        cam_tangent = Vector3.Cross(a, up);
                    }
                    cam_tangent.Normalize();
                    // Cross(cam_tangent, up) is a unit vector along the surface. Adding up times
                    // "Crash Entry Angle" tilts it upward, so a value of 1 gives a 45 degree
                    // approach after the vector is normalized.
                    m_CrashDir = Vector3.Cross(cam_tangent, up) + up * (float)tweaks["Crash Entry Angle"];
                    m_CrashDir.Normalize();
                    // The crash point sits above the landing spot and is pushed out along
                    // m_CrashDir. The ship starts "Crash Initial Distance" farther out along the
                    // same line, so it travels straight back down that line.
                    m_CrashPos = m_LandingPos + up * (float)tweaks["Crash Site Height"];
                    m_CrashPos += m_CrashDir * (float)tweaks["Crash Site Offset"];
                    transform.localPosition = m_CrashPos + m_CrashDir * (float)tweaks["Crash Initial Distance"];
                    m_ReentryTimer = (float)tweaks["Crash Delay Time"];
                }

                // The fall only begins after the game is active and the intro is complete; until
                // then the ship waits at its start point.
                if (GameController.GameIsActive() && GameController.IntroIsComplete())
                {
                    // build up into our crash landing
                    if (m_ReentryTimer>0f)
                    {
                        m_ReentryTimer -= Time.deltaTime;
                    }
                    else
                    {
                        if (!m_ReentryAudioTriggered)
                        {
                            AudioController.PlayAudio(AudioController.e_ShipReentry);
                            m_ReentryAudioTriggered = true;
                        }
                        transform.localScale = Science.OneVec;
                        // t is the remaining distance to m_CrashPos. Science.Delt gets 0 as its
                        // target and speed * deltaTime as its step. The position is rebuilt along
                        // m_CrashDir from the new t, and this is skipped when deltaTime is 0, such
                        // as when paused.
                        float t = Vector3.Distance(m_CrashPos, transform.localPosition);
                        float speed = (float)tweaks["Crash Speed"];
                        t = Science.Delt(t, 0f, Time.deltaTime * speed);
                        if (Time.deltaTime > 0f)
                        {
                            transform.localPosition = m_CrashPos + m_CrashDir * t;
                        }

                        // tip over onto the rear if we're close
                        if (t > 0.5f)
                        {
                            RotateToFaceDirection(-m_CrashDir);
                        }

                        // keep the firing jets on
                        m_FxFireOnPlanet.gameObject.SetActive(true);
                        if (!m_FxFireOnPlanet.isPlaying)
                        {
                            m_FxFireOnPlanet.Play();
                        }

                        // On arrival SetAsStorage switches the state to STORAGE, so this block
                        // runs for a single frame.
                        if (t <= 0f)
                        {
                            // make a big smash once
                            if (!m_CrashAudioTriggered)
                            {
                                AudioController.PlayAudio(AudioController.e_ShipCrash);
                                m_CrashAudioTriggered = true;
                                // settle it down as part of the planet
                                if (m_Art)
                                {
                                    // The art is detached while the root is moved to the landing
                                    // spot and turned upright, so the art keeps its world pose,
                                    // and is then reattached.
                                    m_Art.transform.parent = null;
                                    Vector3 up = m_LandingPos.normalized;
                                    // The crash direction with its radial part removed gives a
                                    // heading along the surface, so the ship stands on the surface
                                    // normal while facing along its approach.
                                    Vector3 look = Science.RemoveComponentOnAxis(m_CrashDir, up).normalized;
                                    transform.localRotation = Quaternion.LookRotation(look, up);
                                    transform.localPosition = m_LandingPos;
                                    m_Art.transform.parent = this.transform;
                                }
                            }

                            // fxs
                            m_FxImpactTimer = (float)tweaks["Crash Fx Time"];
                            CameraController.StartShake();
                            m_FxImpact.gameObject.SetActive(true);
                            if (!m_FxImpact.isPlaying)
                            {
                                m_FxImpact.Play();
                            }

                            // send out any occupants
                            for (int i = 0; i < m_CreaturesOnBoard.Count; i++)
                            {
                                if (m_CreaturesOnBoard[i])
                                {
                                    // Creatures leave in a staggered order. For example, with a
                                    // base of 1 and an add of 0.5, the third creature (i = 2) gets
                                    // 2.0.
                                    m_CreaturesOnBoard[i].Disembark(this, (float)tweaks["Disembark Time Base"] + ((float)i) * (float)tweaks["Disembark Time Add"]);
                                }
                            }
                            // Clearing the list keeps the disembarked creatures from being saved
                            // or counted as boarders afterwards.
                            m_CreaturesOnBoard.Clear();

                            SetAsStorage(m_Planet);

                            // STORAGE counts this down and then requests the intro note.
                            m_EntryNoteTimer = (float)tweaks["Entry Note Delay"];
                            m_FxFireOnPlanet.Stop();
                        }
                    }
                }
            }
            break;

            case ShipState.CONSTRUCTION_GATHER:
            {
                // Moves on to building once ManageStockingInventory returns true for the
                // building's own requirements.
                if (ManageStockingInventory(m_Data.m_Requirements, 3, 3, 5))
                {
                    m_State.Index = (int)ShipState.CONSTRUCTION_BUILD;
                }
            }
            break;

            case ShipState.CONSTRUCTION_BUILD:
            {
                // build until we've finished
                if (m_State.CheckTrigger())
                {
                    // Progress starts again from zero on entry, so build jobs add only onto this
                    // state's total.
                    m_ConstructionProgress = 0f;
                }

                if (m_ConstructionProgress >= 1f)
                {
                    // The gathered materials are used up. A trade ship first settles at home
                    // (m_NextPlanet = home), while other ship types go on to pack colonists for
                    // the target planet.
                    m_Inventory.Clear();
                    m_NextPlanet = (m_Type == Type.TRADE) ? m_HomePlanet : m_TargetPlanet;
                    m_State.Index = (int)((m_Type == Type.TRADE) ? ShipState.TRADE_SETTLE_ACCOUNTS : ShipState.PACKING_FOR_COLONIZATION);
                    m_Art.SetActive(true);
                }
                else if (!Job.ListContainsJobType(m_Jobs, Job.Type.BUILD))
                {
                    // Only one BUILD job exists at a time. Its progress callback adds to
                    // m_ConstructionProgress, and a job that has been destroyed is pruned at the
                    // end of Update and created again here.
                    Job buildJob = m_Planet.CreateJob(gameObject, Job.Type.BUILD, m_Data.m_BuildTime);
                    m_Jobs.Add(buildJob);
                    buildJob.m_OnProgress = delegate (float p)
                    {
                        m_ConstructionProgress += p;
                    };
                }
            }
            break;

            case ShipState.PACKING_FOR_COLONIZATION:
            {
                // After the mission cargo is stocked, crew recruiting runs every frame. Launching
                // waits for an outside call to LaunchMission.
                if (ManageStockingInventory(m_MissionRequirements, 3, 3, 50))
                {
                    CallForPeabs();
                }
            }
            break;

            case ShipState.LAUNCHING:
            {
                TweakGroup tweaks = Tweak.GetGroup("Ship");
                Vector3 startPos = Vector3.up;   // we'll use this to move off the planet
                // startPos is the surface point below the ship, used both to place the lift-off
                // effect and to measure the climb.
                m_Planet.GetPointOnSurface(transform.localPosition, out startPos);
                if (m_State.CheckTrigger())
                {
                    SetCoordSystem(transform.parent);
                    m_Velocity = Vector3.zero;
                    m_FxFireOnPlanet.gameObject.SetActive(true);
                    m_FxImpact.gameObject.SetActive(true);
                    m_FxImpact.transform.parent = m_Planet.transform;
                    m_FxImpact.transform.localPosition = startPos;
                    m_FxFireOnPlanet.Play();
                    m_FxImpact.Play();
                }

                // quadratic acceleration off the planet
                Vector3 dir = transform.localPosition.normalized;
                m_Velocity += dir * ((float)tweaks["Take Off Accel"] * Time.deltaTime);
                transform.localPosition += m_Velocity * Time.deltaTime;

                float dist = Vector3.Distance(startPos, transform.localPosition);
                // The ground effect stops after 0.2 units of climb. After 0.75 units the velocity
                // is converted to world space before TRAVELING detaches the ship.
                if (dist > 0.2f)
                {
                    m_FxImpact.Stop();
                }
                if (dist > (0.5f + 0.25f))      // jump to delinked
                {
                    m_Velocity = transform.parent.localToWorldMatrix.MultiplyVector(m_Velocity);
                    m_State.Index = (int)ShipState.TRAVELING;
                }
            }
            break;

            case ShipState.TRAVELING:
            {
                // enter flight mode
                if (m_State.CheckTrigger())
                {
                    {
                        // Once detached, the ship has no current planet, and this branch works in
                        // world coordinates.
                        SetCoordSystem(null);       // ships use world space when in the void
                    }
                    m_Planet = null;
                    m_FxFireOnPlanet.Stop();
                    m_FxFireInSpace.gameObject.SetActive(true);
                    m_FxFireInSpace.Play();
                }

                // The aim point is the next planet's center, nudged by 0.01 along the ship's own
                // right and up axes.
                Vector3 destination = m_NextPlanet.transform.position + (transform.right + transform.up) * 0.01f;

                TweakGroup tweaks = Tweak.GetGroup("Ship");
                // The velocity is steered toward full "Max Speed" at "In Air Accel", and then bent
                // away from any nearby planet with an ideal height of 2.
                Vector3 vel = (destination - transform.position).normalized * (float)tweaks["Max Speed"];
                m_Velocity = Science.Delt(m_Velocity, vel, (float)tweaks["In Air Accel"] * Time.deltaTime);
                m_Velocity = PushVelocityOutOfPlanets(m_Velocity, 2f, (float)tweaks["In Air Accel"]);
                RotateToFaceDirection(m_Velocity);
                transform.position += m_Velocity * Time.deltaTime;

                // check for out planet proximity
                if (Vector3.Distance(destination, transform.position) < 2.7f)
                {
                    m_Planet = m_NextPlanet;
                    transform.parent = m_Planet.transform;
                    switch (m_Type)
                    {
                        case Type.INVASION:
                        case Type.COLONIZATION:
                            m_LandingPos = m_Planet.FindLandingSpot();
                            m_State.Index = (int)ShipState.LANDING_APPROACH;
                            break;
                        case Type.TRADE:
                            Launchpad launchpad = m_Planet.GetOpenLaunchpad();
                            if (launchpad)
                            {
                                launchpad.m_ActiveShip = this;
                                m_Launchpad = launchpad;
                                m_LandingPos = launchpad.transform.localPosition;
                                m_State.Index = (int)ShipState.LANDING_APPROACH;
                            }
                            break;
                    }
                }
            }
            break;

            case ShipState.LANDING_APPROACH:
            {
                // get up to the landing spot
                if (m_State.CheckTrigger())
                {
                    SetCoordSystem(m_Planet.transform);
                    m_FxFireOnPlanet.gameObject.SetActive(true);
                    m_FxFireInSpace.Stop();
                    m_FxFireOnPlanet.Play();
                    // The world-space travel velocity is converted into the planet's local frame
                    // for the approach.
                    m_Velocity = transform.parent.worldToLocalMatrix.MultiplyVector(m_Velocity);
                }

                TweakGroup tweaks = Tweak.GetGroup("Ship");

                // simple decelleration to a designated distance
                Vector3 hoverPos = m_LandingPos.normalized * transform.localPosition.magnitude;
                Vector3 targetVel = hoverPos - transform.localPosition;
                float dist = Vector3.Distance(hoverPos, transform.localPosition);
                targetVel = targetVel.normalized * Mathf.Sqrt(2f * (float)tweaks["In Air Accel"] * dist);
                targetVel = Vector3.ClampMagnitude(targetVel, (float)tweaks["Max Speed"]);
                // The velocity changes at twice the in-air rate, and PushVelocityOutOfPlanet then
                // holds it near "Ideal Height On Approach".
                m_Velocity = Science.Delt(m_Velocity, targetVel, 2f * (float)tweaks["In Air Accel"] * Time.deltaTime);
                m_Velocity = PushVelocityOutOfPlanet(transform.parent, m_Velocity, (float)tweaks["Ideal Height On Approach"], (float)tweaks["In Air Accel"]);

                // global position is only on local axis
                m_Velocity = MoveSpherically(m_Velocity, dist);

                // The facing blends from the surface normal (at dist 0) to the velocity (at dist
                // 0.15 or more); for example, dist 0.075 gives t = 0.5.
                float t = Mathf.InverseLerp(0f, 0.15f, dist);    // turn to face gravity
                t = Mathf.Clamp01(t);
                Vector3 face = Vector3.Lerp(m_LandingPos.normalized, m_Velocity, t);
                RotateToFaceDirection(face);

                // Within 0.01 of the hover point, the vertical descent takes over.
                if (dist <= 0.01f)
                {
                    m_State.Index = (int)ShipState.LANDING;
                }
            }
            break;

            case ShipState.LANDING:
            {
                if (m_State.CheckTrigger())
                {
                    m_FxImpact.transform.parent = m_Planet.transform;
                    m_FxImpact.transform.localPosition = m_LandingPos;
                    // The impact effect is placed at the landing spot with its Z axis along the
                    // surface normal.
                    m_FxImpact.transform.localRotation = Quaternion.FromToRotation(Science.UnitZ, m_LandingPos.normalized);
                }

                TweakGroup tweaks = Tweak.GetGroup("Ship");
                // Descent follows the surface normal. With speed sqrt(2 * "Landing Accel" * dist),
                // Delt shrinks dist, and the position is rebuilt at radius |m_LandingPos| + dist.
                // For example, an accel of 2 and dist 1 give speed 2.
                float dist = Vector3.Distance(m_LandingPos, transform.localPosition);
                float speed = Mathf.Sqrt(2f * (float)tweaks["Landing Accel"] * dist);
                dist = Science.Delt(dist, 0f, Time.deltaTime * speed);

                Vector3 normalizedPos = m_LandingPos.normalized;
                RotateToFaceDirection(normalizedPos);
                transform.localPosition = normalizedPos * (m_LandingPos.magnitude + dist);

                // fxs
                if (dist < 0.2f)
                {
                    m_FxImpact.gameObject.SetActive(true);
                    if (!m_FxImpact.isPlaying)
                    {
                        m_FxImpact.Play();
                    }
                }
                // finished descending
                if (dist <= 0f)
                {
                    switch (m_Type)
                    {
                        case Type.INVASION:
                        case Type.COLONIZATION:
                            for (int i = 0; i < m_CreaturesOnBoard.Count; i++)
                            {
                                if (m_CreaturesOnBoard[i])
                                {
                                    m_CreaturesOnBoard[i].Disembark(this, (float)tweaks["Disembark Time Base"] + ((float)i) * (float)tweaks["Disembark Time Add"]);
                                }
                            }
                            // A colonization ship becomes storage on the target planet, while an
                            // invasion ship stays active in FINISHING_INVASION.
                            if (m_Type == Type.COLONIZATION)
                            {
                                SetAsStorage(m_TargetPlanet);
                            }
                            else
                            {
                                m_State.Index = (int)ShipState.FINISHING_INVASION;
                            }
                            m_FxFireOnPlanet.Stop();
                            m_FxImpact.Stop();
                            m_CreaturesOnBoard.Clear();
                            m_MissionRequirements.Clear();
                            break;
                        case Type.TRADE:
                            // At this point m_NextPlanet is still the planet the ship just
                            // reached, and TRADE_SETTLE_ACCOUNTS relies on that when it picks the
                            // cargo.
                            m_State.Index = (int)ShipState.TRADE_SETTLE_ACCOUNTS;
                            break;
                    }
                }
            }
            break;

            case ShipState.STORAGE:
            {
                if (m_State.CheckTrigger())
                {
                    // Setup for storage, run when CheckTrigger reports true; the inventory limit
                    // is raised to 1000.
                    m_TreatAsStorage = true;
                    m_Inventory.m_MaxSize = 1000;
                    m_MissionRequirements.Clear();
                }
                m_Inventory.ManageSize();

                if (m_EntryNoteTimer > 0f)
                {
                    // Unscaled time lets the note fire even while the time scale is 0.
                    m_EntryNoteTimer -= Time.unscaledDeltaTime;
                    if (m_EntryNoteTimer <= 0f)
                    {
                        NotificationController.Request("IntroNote", false);
                    }
                }
            }
            break;

            case ShipState.DISMANTLE:
            {
                if (m_State.CheckTrigger())
                {
                    // The art is hidden and 20 iron is put into the inventory. The object is
                    // destroyed once ManageStockingInventory returns true for the now-cleared
                    // requirement list.
                    m_Art.SetActive(false);
                    m_Inventory.Add(new ResourceCount(Resource.IRON, 20));
                }

                if (ManageStockingInventory(m_MissionRequirements, 3, 3, 5))
                {
                    Destroy(gameObject);
                }
            }
            break;

            case ShipState.TRADE_SETTLE_ACCOUNTS:
            {
                // m_NextPlanet is the current planet here. Trace: after the build it is home, so
                // the remote shipment is stocked and then the ship heads for the target. At the
                // target the home shipment is stocked, and the next planet swaps back to home.
                List<ResourceCount> shipment = (m_NextPlanet == m_TargetPlanet) ? m_ShipmentToHomePlanet : m_ShipmentToRemotePlanet;
                if (ManageStockingInventory(shipment, 3, 3, 25))
                {
                    // With an empty shipment list, the ship stays in this state.
                    if (shipment.Count > 0)         // can't complete a trip without packing anything
                    {
                        m_NextPlanet = (m_NextPlanet == m_TargetPlanet) ? m_HomePlanet : m_TargetPlanet;
                        m_State.Index = (int)ShipState.TRAVELING;
                    }
                }
            }
            break;

            case ShipState.FINISHING_INVASION:
            {
                // mark us as an enemy ship on a bombing mission
                m_Faction = Creature.Faction.TROLL;

                // try to crash to the ground
                if (m_Health <= 0f)
                {
                    TweakGroup tweaks = Tweak.GetGroup("Ship");

                    m_FallParameter = Science.Delt(m_FallParameter, 1f, Time.deltaTime * (float)tweaks["Fall Rate"]);
                    // Squaring makes the tip start slowly. For example, f = 0.5 gives t = 0.25 and
                    // an angle of 292.5 degrees.
                    float t = m_FallParameter * m_FallParameter;    // jut hold at the start for a while
                    m_Art.transform.localRotation = Quaternion.Euler(Mathf.Lerp(270f, 360f, t), 0f, 0f);

                    // When the fall completes, the explosion plays, the success note is requested
                    // and the ship is destroyed.
                    if (m_FallParameter >= 1f)
                    {
                        AudioController.PlayAudio(AudioController.e_Explosion);
                        if (m_Faction == Creature.Faction.TROLL)
                        {
                            NotificationController.Request("TutInvasionSuccessNote", false);
                        }
                        Destruct();
                    }
                }
            }
            break;
        }

        // Runs in every state after the state-specific work.
        UpdateWiggle();

        // expire impact fxs
        if (m_FxImpactTimer > 0f)
        {
            // Counts down the time set at the crash so the impact effect stops on its own.
            m_FxImpactTimer -= Time.deltaTime;
            if (m_FxImpactTimer <= 0f)
            {
                m_FxImpact.Stop();
            }
        }

        // clear any dead jobs
        m_Jobs.RemoveAll(x => !x);
    }


    void SetCoordSystem(Transform t)
    {
        // Reparents the ship and, when there is a parent, simulates the planet-side fire effect in
        // that parent's space so its particles move with the planet. Passing null leaves the
        // particle space unchanged.
        this.transform.parent = t;
        if (t)
        {
            ParticleSystem.MainModule main = m_FxFireOnPlanet.main;
            main.customSimulationSpace = t;
        }
    }


    // return the new velocity
    private Vector3 MoveSpherically(Vector3 vel, float max_step)
    {
        // The step is clamped to max_step. Its radial part mag is added to the current radius l1,
        // and the moved point is rescaled to that radius, so the tangential part slides the ship
        // across the sphere. For example, position (0,2,0) and step (0.1,0,0) give (0.1,2,0)
        // rescaled back to length 2.
        Vector3 step = Vector3.ClampMagnitude(m_Velocity * Time.deltaTime, max_step);
        Vector3 n1 = transform.localPosition.normalized;
        float mag = Vector3.Dot(step, n1);
        float l1 = Vector3.Dot(n1, transform.localPosition);
        Vector3 moved = transform.localPosition + step;
        moved = moved.normalized * (l1 + mag);
        Vector3 n2 = moved.normalized;
        // The returned velocity is turned by the same rotation as the position, which keeps it the
        // same relative to the local surface.
        Quaternion rotation = Quaternion.FromToRotation(n1, n2);
        Vector3 new_vel = rotation * vel;
        transform.localPosition = moved;
        return new_vel;
    }


    /// <summary>
    /// Returns true once exactly m_DesiredColonistCount creatures are aboard, or when the planet
    /// has no creatures to call, and returns false while recruiting is still in progress.
    /// </summary>
    bool CallForPeabs()
    {
        // release peabs if we have too many
        if (m_CreaturesOnBoard.Count > m_DesiredColonistCount)
        {
            // Extra boarders past the desired count are sent off at once, and their slots are
            // nulled and then removed.
            for (int i = m_DesiredColonistCount; i < m_CreaturesOnBoard.Count; i++)
            {
                Peab peab = m_CreaturesOnBoard[i] as Peab;
                if (peab != null)
                {
                    peab.Disembark(this, 0f);
                }
                m_CreaturesOnBoard[i] = null;
            }
            m_CreaturesOnBoard.RemoveAll(p => !p);
        }

        // find Peabs assigned to this mission
        if (m_CreaturesOnBoard.Count == m_DesiredColonistCount)
        {
            return true;
        }

        // see how many we've got coming
        int incoming = 0;
        // A copied list is sorted by ascending m_Age, so the youngest adults are picked or
        // released first.
        List<Peab> available = new List<Peab>(m_Planet.GetPeabs());
        available.Sort((a,b)=>a.m_Age.CompareTo(b.m_Age));     // sort by youngest

        if (available.Count <= 0)
        {
            return true;
        }

        // Counts creatures that are already heading to board, so they are not asked twice.
        for (int i = 0; i < available.Count; i++)
        {
            Peab peab = available[i];
            if (!peab) continue;
            if (peab.BoardingShip())
            {
                incoming++;
            }
        }

        // Example: wanting 5, with 2 aboard and 1 incoming, gives to_go = 2, and two idle adults
        // start boarding. A negative to_go cancels boarding adults until it reaches 0.
        int to_go = m_DesiredColonistCount - m_CreaturesOnBoard.Count - incoming;
        for (int i = 0; i < available.Count; i++)
        {
            Peab peab = available[i];
            if (!peab) continue;
            if (!peab.IsAdult()) continue;
            if (to_go < 0)  // remove
            {
                if (peab.BoardingShip())
                {
                    peab.StopBoarding();
                    to_go++;
                }
            }
            else if (to_go > 0)     // add
            {
                if (!peab.BoardingShip())
                {
                    peab.StartBoarding(this);
                    to_go--;
                }
            }
        }

        return false;
    }


    private Vector3 GetCenterOfMass()
    {
        // Pivot point 0.05 above the ship's origin in local space, returned in world space.
        const float h = 0.05f;
        Vector3 loc = new Vector3(0, h, 0f);
        return transform.localToWorldMatrix.MultiplyPoint(loc);
    }


    void RotateToFaceDirection(Vector3 new_dir)
    {
        // The ship's up axis is converted into the parent's space, so new_dir is expected in that
        // space too.
        Vector3 dir = transform.up;
        if (transform.parent)
        {
            dir = transform.parent.worldToLocalMatrix.MultiplyVector(dir);
        }
        Vector3 com = GetCenterOfMass();
        // Each call turns toward a point a third of the way from the current up to new_dir, so
        // repeated frames ease into the target direction.
        Quaternion rot = Quaternion.FromToRotation(dir, Vector3.Lerp(dir, new_dir, 0.333f));
        transform.localRotation = rot * transform.localRotation;
        Vector3 new_com = GetCenterOfMass();
        // Shifting the position by the change in the pivot point makes the ship turn about its
        // center of mass instead of its base.
        transform.position -= (new_com - com);
    }


    private Vector3 PushVelocityOutOfPlanet(Transform p, Vector3 cur_vel, float ideal_height, float accel)
    {
        // Works in p's local frame. The velocity is converted when the ship is not parented to p
        // and is otherwise taken as already local.
        Vector3 local_pos = p.worldToLocalMatrix.MultiplyPoint(GetCenterOfMass());
        Vector3 local_vel;
        if (!transform.parent || (transform.parent != p))
        {
            local_vel = p.worldToLocalMatrix.MultiplyVector(cur_vel);
        }
        else
        {
            local_vel = cur_vel;
        }
        float s = local_vel.magnitude;
        float magnitude = local_pos.magnitude;
        Vector3 up = local_pos.normalized;
        Vector3 outw = Science.RemoveComponentOnAxis(local_vel, up);
        // When the velocity is nearly radial, a perpendicular is made by permuting its components,
        // so the tangential direction is never zero.
        if (outw.sqrMagnitude < 0.00001f)
        {
            outw.x = local_vel.y;
            outw.y = local_vel.z;
            outw.z = -local_vel.x;
            outw = Science.RemoveComponentOnAxis(outw, up);
        }
        outw.Normalize();
        float r = Vector3.Dot(up, local_vel);
        float alt = magnitude - ideal_height;
        // ideal_r is sqrt(2 * accel * |alt|). Above the ideal height it is negative and acts as
        // the largest allowed inward speed; below it, it is the required outward speed.
        float ideal_r = Mathf.Sqrt(2f * accel * Mathf.Abs(alt));
        if (alt > 0f)
        {
            ideal_r *= -1f;
        }

        // first rate of closing
        if (r < ideal_r)
        {
            r = ideal_r;
            float a2 = (s * s) - (r * r);
            Vector3 d = (up * r);
            if (a2 > 0f)
            {
                d += outw * Mathf.Sqrt(a2);
            }
            if (transform.parent != p)
            {
                // The result is returned in the same frame that cur_vel was given in.
                return p.localToWorldMatrix.MultiplyVector(d);
            }
            return d;
        }
        else
        {
            // if we're moving in the right direction don't redirect
            return cur_vel;
        }
    }


    private Vector3 PushVelocityOutOfPlanets(Vector3 cur_vel, float ideal_height, float accel)
    {
        // Only the first planet in GameController order within ideal_height * 3.7 is avoided. For
        // example, TRAVELING's height of 2 reacts within 7.4 units.
        List<PlanetManager> planets = GameController.GetPlanets();
        for (int i=0; i<planets.Count; i++)
        {
            Vector3 pos = planets[i].gameObject.transform.position;
            Vector3 r = transform.position - pos;
            float magnitude = r.magnitude;

            const float k_AvoidRadius = 3.7f;
            if (magnitude > ideal_height * k_AvoidRadius)
            {
                continue;
            }
            return PushVelocityOutOfPlanet(planets[i].transform, cur_vel, ideal_height, accel);
        }
        return cur_vel;
    }


    override public void ShowInfo()
    {
        // Picks one panel by priority: storage, then construction, then trade, then colonization.
        // An invasion ship that is not in storage shows nothing.
        if (m_State.Index == (int)ShipState.STORAGE)
        {
            InfoBuilding.Create<InfoStorage>(this, "Storage");
        }
        else if (UnderConstruction())
        {
            InfoBuilding.Create<InfoConstructionSite>(this, "Construction Site");
        }
        else if (OnTradeMission())
        {
            InfoTradeMission.Create(this, m_HomePlanet, m_TargetPlanet);
        }
        else if (OnColonizationMission())
        {
            InfoColonization.Create(this, m_HomePlanet, m_TargetPlanet);
        }
    }


    public bool UnderConstruction()
    {
        // INTRO is not counted as construction, even though it sits inside the enum range
        // LoadInternal checks.
        if (m_State.Index == (int)ShipState.INITIALIZING)
        {
            return true;
        }
        if (m_State.Index == (int)ShipState.CONSTRUCTION_GATHER)
        {
            return true;
        }
        if (m_State.Index == (int)ShipState.CONSTRUCTION_BUILD)
        {
            return true;
        }
        return false;
    }

    public bool PackingForColonization()
    {
        return m_State.Index == (int)ShipState.PACKING_FOR_COLONIZATION;
    }


    public float GetProgress()
    {
        ShipState state = (ShipState)m_State.Index;
        switch (state)
        {
            case ShipState.CONSTRUCTION_GATHER:
            case ShipState.CONSTRUCTION_BUILD:
                // Gathering and building each count for half. For example, 60% of materials and
                // 0.4 build progress give 0.5.
                return (m_Inventory.PercentForRequirements(m_Data.m_Requirements) + m_ConstructionProgress) * 0.5f;
            case ShipState.PACKING_FOR_COLONIZATION:
                return m_Inventory.PercentForRequirements(m_MissionRequirements);
        }
        return 0f;
    }


    // become a stationary structure on one planet
    public void SetAsStorage(PlanetManager planet)
    {
        // Changing the type also makes OnTradeMission false. The ship is registered as a building
        // on the planet and taken out of GameController's ship list.
        m_Type = Type.COLONIZATION;     // just become storage
        m_State.Index = (int)ShipState.STORAGE;
        m_Planet = planet;
        planet.RegisterBuilding(this);
        GameController.UnregisterShip(this);
    }


    public void SetupForIntro()
    {
        TweakGroup tweaks = Tweak.GetGroup("Ship");
        // Zero scale keeps the ship invisible until the intro fall sets its scale back to one. The
        // ship is also raised by "Intro Height" along its current direction from the planet.
        transform.localScale = Vector3.zero;
        m_State.Index = (int)ShipState.INTRO;
        float localmag = transform.localPosition.magnitude;
        transform.localPosition = transform.localPosition.normalized * ((float)tweaks["Intro Height"] + localmag);
        m_Art.transform.localPosition = Vector3.zero;
        // Applies the same 270 degree art tilt that LoadInternal gives invasion art.
        m_Art.transform.localRotation = Quaternion.Euler(270f, 0f, 0f);
    }


    public override void Save(SavePropertyBlock pb)
    {
        // Every key written here must match the key read in LoadInternal or PostLoadInit. Planets
        // are stored as save indices because they cannot be resolved until every object is loaded.
        base.Save(pb);
        pb.SaveInt("ShipType", (int)m_Type);
        pb.SaveInt("HomePlanet", GameController.GetSaveIndex(m_HomePlanet));
        pb.SaveInt("TargetPlanet", GameController.GetSaveIndex(m_TargetPlanet));
        pb.SaveInt("CurrentPlanet", GameController.GetSaveIndex(m_Planet));
        pb.SaveInt("NextPlanet", GameController.GetSaveIndex(m_NextPlanet));
        pb.SaveInt("ColonCnt", m_DesiredColonistCount);
        pb.SaveInt("Faction", (int)m_Faction);
        pb.SaveFloat("ConstructionProgress", m_ConstructionProgress);
        pb.SaveVector("Vel", m_Velocity);
        pb.SaveVector("LandingPos", m_LandingPos);
        pb.SaveResourceList("MissionRequirements", m_MissionRequirements);
        pb.SaveResourceList("ShipmentHome", m_ShipmentToHomePlanet);
        pb.SaveResourceList("ShipmentOffworld", m_ShipmentToRemotePlanet);
        // Each boarder is written as a nested "Creature" block under the "Boarders" tag, in list
        // order.
        pb.StartTag("Boarders");
        for (int i = 0; i < m_CreaturesOnBoard.Count; i++)
        {
            SavePropertyBlock c = pb.m_SaveFile.StartPropertyBlock("Creature");
            m_CreaturesOnBoard[i].Save(c);
            pb.m_SaveFile.FinishPropertyBlock(c);
        }
        pb.EndTag();
    }


    public override void LoadInternal(SavePropertyBlock pb)
    {
        base.LoadInternal(pb);
        // Planet links are left for PostLoadInit.
        m_Type = (Type)pb.LoadInt("ShipType");
        m_MissionRequirements = pb.LoadResourceList("MissionRequirements");
        m_ShipmentToHomePlanet = pb.LoadResourceList("ShipmentHome");
        m_ShipmentToRemotePlanet = pb.LoadResourceList("ShipmentOffworld");
        m_DesiredColonistCount = pb.LoadInt("ColonCnt");
        m_ConstructionProgress = pb.LoadFloat("ConstructionProgress");
        m_Velocity = pb.LoadVector("Vel");
        m_LandingPos = pb.LoadVector("LandingPos");
        m_Faction = (Creature.Faction)pb.LoadInt("Faction");

        gameObject.SetActive(true);
        // The art stays hidden for ships saved in INITIALIZING, INTRO or either construction
        // state.
        if (m_State.Index <= (int)ShipState.CONSTRUCTION_BUILD)
        {
            m_Art.gameObject.SetActive(false);
        }

        // Boarders are created in saved order and parented to the ship. Their blocks are kept so
        // PostLoadInit can match entry i with block i.
        m_BoarderPropertyBlocks = pb.LoadPropertyBlockList("Boarders");
        for (int i = 0; i < m_BoarderPropertyBlocks.Count; i++)
        {
            Creature c = Creature.Load(null, m_BoarderPropertyBlocks[i]);
            c.transform.parent = transform;
            m_CreaturesOnBoard.Add(c);
        }

        if (m_Type == Type.INVASION)
        {
            // An invasion ship swaps its art for the second prefab path and tilts it the same way
            // SetupForIntro does.
            Destroy(m_Art);
            string variant_path = m_Data.m_PrefabPaths[1];
            string path = "Models/Buildings/" + variant_path;
            UnityEngine.Object art = Resources.Load(path);
            m_Art = Instantiate(art) as GameObject;
            m_Art.transform.parent = transform;
            m_Art.transform.localRotation = Quaternion.Euler(270f, 0f, 0f);
            m_Art.transform.localPosition = Vector3.zero;
        }
    }


    public override void PostLoadInit(SavePropertyBlock pb)
    {
        base.PostLoadInit(pb);
        // Runs after every object has loaded, so save indices can now be mapped back to planets.
        m_HomePlanet = GameController.GetPlanetFromSaveIndex(pb.LoadInt("HomePlanet"));
        m_TargetPlanet = GameController.GetPlanetFromSaveIndex(pb.LoadInt("TargetPlanet"));
        m_Planet = GameController.GetPlanetFromSaveIndex(pb.LoadInt("CurrentPlanet"));
        m_NextPlanet = GameController.GetPlanetFromSaveIndex(pb.LoadInt("NextPlanet"));

        // fix up parenting
        if (m_Planet)
        {
            // Reparenting keeps the saved local position and rotation relative to the current
            // planet, not the world pose.
            Vector3 lpos = transform.localPosition;
            Quaternion lrot = transform.localRotation;
            transform.parent = m_Planet.transform;
            transform.localPosition = lpos;
            transform.localRotation = lrot;
        }

        for (int i = 0; i < m_BoarderPropertyBlocks.Count; i++)
        {
            // Each boarder finishes its own post-load setup and is then embarked on this ship.
            m_CreaturesOnBoard[i].PostLoadInit(m_BoarderPropertyBlocks[i]);
            m_CreaturesOnBoard[i].Embark(this);
        }

        // After embarking, the list is trimmed to at most five entries.
        if (m_CreaturesOnBoard.Count > 5)
        {
            m_CreaturesOnBoard.RemoveRange(5, m_CreaturesOnBoard.Count-5);
        }
    }


    public bool OnTradeMission()
    {
        // True for a trade ship in any state except STORAGE or DISMANTLE.
        if (m_Type != Type.TRADE) return false;

        if (m_State.Index == (int)ShipState.STORAGE) return false;
        if (m_State.Index == (int)ShipState.DISMANTLE) return false;

        return true;
    }

    public bool OnColonizationMission()
    {
        // True for a colonization ship in any state except STORAGE or DISMANTLE.
        if (m_Type != Type.COLONIZATION) return false;

        if (m_State.Index == (int)ShipState.STORAGE) return false;
        if (m_State.Index == (int)ShipState.DISMANTLE) return false;

        return true;
    }

    public void LaunchMission()
    {
        ShipState state = (ShipState)m_State.Index;
        // Has an effect only while packing; in every other state the call does nothing.
        switch (state)
        {
            case ShipState.PACKING_FOR_COLONIZATION:
                m_State.Index = (int)ShipState.LAUNCHING;
                break;
        }
    }

    public bool ReadyToLaunch()
    {
        // Needs no open jobs, a nonzero crew target and an exact crew match, so a target of 0
        // never reports ready.
        bool noJobsLeft = m_Jobs.Count == 0;
        bool wantsColonists = m_DesiredColonistCount > 0;
        bool allAboard = m_CreaturesOnBoard.Count == m_DesiredColonistCount;
        return noJobsLeft && wantsColonists && allAboard;
    }
}
