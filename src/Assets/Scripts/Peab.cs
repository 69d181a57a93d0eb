/*
 * Simulates one colonist. Update ages it, moves its hunger, exposure, health, education, happiness
 * and combat skill toward targets, picks the world icon and rescales its damage, then calls
 * base.Update. UpdateMotivation runs a state machine over State in which rally points and combat
 * targets take priority, idle colonists meet their needs before jobs, and jobs pass through
 * collect, deliver, store and work states, with m_HeldCube and m_TargetStorage carrying state
 * between frames. Embark and Disembark move it between planet and ship, and Save and PostLoadInit
 * persist its personal stats under named keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class Peab : Creature
{
    /// <summary>
    /// Stored in m_State.Index as an int, so every comparison and assignment casts through this
    /// enum.
    /// </summary>
    public enum State
    {
        IDLE = 0,
        GETTING_FOOD,
        GETTING_TOOL,
        GETTING_WEAPON,
        GOING_TO_WORK,
        WORKING,
        COLLECTING_DELIVERY,
        DELIVERING_DELIVERY,
        COLLECTING_STORABLE,
        STORING_RESOURCES,
        COMBAT,
        ON_SHIP,
        DISEMBARK,
        EMBARKING,
        RALLYING
    };

    /// <summary>
    /// Only FORT is tested here: it sets the combat-skill target to 1 instead of 0.
    /// </summary>
    public UnityEngine.Profession m_Profession = UnityEngine.Profession.NONE;
    /// <summary>
    /// 1.0 means fed. It drifts down to 0 over time and is raised by eating in GETTING_FOOD.
    /// </summary>
    public float m_Hunger = 1.0f;
    /// <summary>
    /// Recomputed every Update as exactly 0 (cold) or 1, so the 1.0 default and the saved value are
    /// overwritten on the next frame.
    /// </summary>
    public float m_Exposure = 1.0f;
    /// <summary>
    /// Replaced in Awake by a random 75 to 105. The colonist dies in Update once m_Age exceeds it.
    /// </summary>
    public float m_Lifetime = 99.0f;
    public float m_Happiness = 1.0f;

    public GameObject m_Head;
    public Job m_Job;
    public StateMachine m_State = new StateMachine((int)State.IDLE);

    /// <summary>
    /// Set only through PickUpCube and cleared when the cube is stored, delivered or dropped. A
    /// non-null value sends an idle colonist to STORING_RESOURCES.
    /// </summary>
    private ResourceCube m_HeldCube;
    /// <summary>
    /// Chosen lazily in STORING_RESOURCES. StartWork clears it so each new job looks for a fresh
    /// storage.
    /// </summary>
    public Building m_TargetStorage;
    public House m_House;

    /// <summary>
    /// Default arrival threshold for storages and work sites, overwritten from tweaks in
    /// ApplyConstants.
    /// </summary>
    private float m_WorkDistThreshold = 0.01f;
    /// <summary>
    /// Counts down in DISEMBARK. While positive, Update returns early, so the colonist stays hidden
    /// and frozen.
    /// </summary>
    private float m_DisembarkTimer;
    public Ship m_TargetShip;
    /// <summary>
    /// Local offset under the colonist's transform where a carried cube is held, read from tweaks.
    /// </summary>
    private Vector3 m_HoldPosition;

    public Renderer m_RendererSkin;
    public Renderer m_RendererPants;

    /// <summary>
    /// Real seconds since the last Disembark, which resets it. The homeless icon appears only after
    /// 250.
    /// </summary>
    public float m_TimeOnWorld;

    /// <summary>
    /// Adulthood starts at 16. Per RealSecondsPerGameYear real seconds, it grows by 10 for adults
    /// and 20 for children.
    /// </summary>
    public float m_Age;
    public float m_Education;
    /// <summary>
    /// Set to 1.0 when a tool is taken. At or below zero, an idle colonist goes looking for one.
    /// </summary>
    public float m_Toolness;
    /// <summary>
    /// Set to 1.0 when a weapon is taken. Any positive value adds 1 to the damage multiplier, and
    /// zero or less makes an idle colonist fetch a weapon.
    /// </summary>
    public float m_Weaponness;
    public float m_CombatSkill;

    /// <summary>
    /// Per-colonist seed for the skin and pants colour choice. It is saved, so a reloaded colonist
    /// gets the same colours.
    /// </summary>
    private uint m_RandIndex;

    public string m_GivenName;

    public float m_BaseMeleeDamage;
    public float m_BaseRangedDamage;

    /// <summary>
    /// The default name and the violent-death sound are set before Awake, which then replaces the
    /// name from NameGen.
    /// </summary>
    public Peab()
    {
        m_GivenName = "Peab Peaberson";
        m_AudioID_ViolentDeath = AudioController.e_ColonistDeath;
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so the seed is 0 to 99998. The float
    /// overload gives a lifetime anywhere in 75 to 105.
    /// </summary>
    public void Awake()
    {
        m_RandIndex = (uint)UnityEngine.Random.Range(0, 99999);
        m_Lifetime = UnityEngine.Random.Range(75.0f, 105.0f);
        m_Faction = Faction.PEAB;

        m_GivenName = NameGen.GetPeabName();
    }

    /// <summary>
    /// Reads the "Creatures - Peab" tweak group and registers this method name with it as a
    /// listener. The damage tweaks are also copied into the base fields, so Update's multiplier
    /// always scales the tweaked value and never compounds on its own result.
    /// </summary>
    public override void ApplyConstants()
    {
        base.ApplyConstants();

        TweakGroup tr = Tweak.GetGroup("Creatures - Peab");
        tr.Listen(gameObject, "ApplyConstants");

        m_TopSpeed = (float)tr["Top Speed"];
        m_Acceleration = (float)tr["Acceleration"];
        m_Gravity = (float)tr["Gravity"];
        m_MeleeTime = (float)tr["Melee Attack Rate"];
        m_MeleeDamage = (float)tr["Melee Damage"];
        m_WorkDistThreshold = (float)tr["Min Dist To Work Site"];
        m_HoldPosition = (Vector3)tr["Hold Position"];
        m_AvoidanceDistance = (float)tr["Avoidance Distance"];
        m_SideStepDistance = (float)tr["Side Step Distance"];
        m_KnockBackAccel = (float)tr["Knock Back Accel"];
        m_RangedTime = (float)tr["Ranged Attack Rate"];
        m_RangedDamage = (float)tr["Ranged Damage"];
        m_RangedDistMax = (float)tr["Ranged Dist Max"];
        m_RangedDistMin = (float)tr["Ranged Dist Min"];
        m_RangedSpeed = (float)tr["Ranged Speed"];
        m_RangedGravity = (float)tr["Ranged Gravity"];

        m_BaseMeleeDamage = m_MeleeDamage;
        m_BaseRangedDamage = m_RangedDamage;

        Color[] skinCols = new Color[]{(Color)tr["Color Skin 1"], (Color)tr["Color Skin 2"], (Color)tr["Color Skin 3"]};
        Color[] pantsCols = new Color[]{(Color)tr["Color Pants 1"], (Color)tr["Color Pants 2"], (Color)tr["Color Pants 3"]};

        // Different seed offsets (37 and 42) keep skin and pants choices independent while staying
        // fixed for a given m_RandIndex, so repeated calls keep the same colours.
        int skinColIndex = Rando.Rng.RangeForSeed(m_RandIndex + 37, 0, skinCols.Length);
        int pantsColIndex = Rando.Rng.RangeForSeed(m_RandIndex + 42, 0, pantsCols.Length);

        m_RendererSkin.material.color = skinCols[skinColIndex];
        m_RendererPants.material.color = pantsCols[pantsColIndex];
    }

    public override void Update()
    {
        // Cleared every frame. The icon checks further down then overwrite it in order, so the
        // last matching condition wins.
        m_RequestedIcon = UIWorldIcon.Style.NONE;

        // A colonist on a ship skips everything, including needs, ageing and base.Update.
        if (m_State.Index == (int)State.ON_SHIP)
        {
            return; // don't update the rest of the logic if we're on the ship
        }
        else if (m_State.Index == (int)State.DISEMBARK)
        {
            // While the timer is still running after this frame's subtraction, return and do
            // nothing else. On the frame it reaches zero, the colonist jumps off, the ship wiggles
            // and the ship reference is dropped. Execution then falls through, so arrival is
            // checked in the same frame.
            if(m_DisembarkTimer > 0.0f)
            {
                m_DisembarkTimer -= Time.deltaTime;
                if(m_DisembarkTimer <= 0.0f)
                {
                    DoJump(0.05f, 0.0f, 1.0f);
                    if (m_TargetShip)
                    {
                        m_TargetShip.RequestWiggle(0.0f);
                    }
                    m_TargetShip = null;
                }
                else
                {
                    return;
                }
            }

            if (AtDestination())
            {
                m_State.Index = (int)State.IDLE;
            }
        }

        // Hunger moves toward 0 with a step of 5 per RealSecondsPerGameYear real seconds, scaled
        // by the frame time.
        m_Hunger = Science.Delt(m_Hunger, 0.0f, Time.deltaTime * 5.0f / GameController.RealSecondsPerGameYear);

        // Cold needs an intemperate season and either no house or a house that is not energized. A
        // heated house fully protects the colonist.
        bool isCold = m_Planet.IsIntemperateSeason() && (!m_House || !m_House.IsEnergized());

        m_Exposure = isCold ? 0.0f : 1.0f;
        // Starving (hunger below 0.1) or exposed colonists lose health toward 0 at 24 per game
        // year. Otherwise health recovers toward 1 twelve times slower, at 2 per game year.
        if(m_Hunger < 0.1f || m_Exposure < 0.1f)
        {
            m_Health = Science.Delt(m_Health, 0.0f, Time.deltaTime * 24.0f / GameController.RealSecondsPerGameYear);
        }
        else
        {
            m_Health = Science.Delt(m_Health, 1.0f, Time.deltaTime * 2.0f / GameController.RealSecondsPerGameYear);
        }

        m_TimeOnWorld += Time.deltaTime;

        // Also restores visible scale after Embark zeroed it, once disembarking has finished.
        // Children use a 0.6 body with a larger 0.03 head, against 1.0 and 0.025 for adults.
        if (m_Head)
        {
            if (IsAdult())
            {
                transform.localScale = Science.OneVec;
                m_Head.transform.localScale = Science.OneVec * 0.025f;
            }
            else
            {
                transform.localScale = Science.OneVec * 0.6f;
                m_Head.transform.localScale = Science.OneVec * 0.03f;
            }
        }

        // education
        float educationMag = m_Planet.GetEducationRate(m_Education, m_Age);
        m_Education += educationMag * Time.deltaTime;
        m_Education = Mathf.Min(1.0f, m_Education);

        // The happiness cap is the planet trend, minus 0.3 when hunger is below 0.333 and minus
        // 0.3 when health is below 0.75, clamped to 0..1. Example: trend 0.8, hungry and unhealthy
        // gives 0.2.
        float maxHappiness = m_Planet.GetHappinessTrend();

        if(m_Hunger < 0.333f)
        {
            maxHappiness -= 0.3f;
        }

        if(m_Health < 0.75f)
        {
            maxHappiness -= 0.3f;
        }

        maxHappiness = Mathf.Clamp01(maxHappiness);

        // Happiness above the cap falls at rate 50, ten times faster than it rises (rate 5) when
        // below.
        float happyRate = m_Happiness > maxHappiness ? 50.0f : 5.0f;

        m_Happiness = Science.Delt(m_Happiness, maxHappiness, Time.deltaTime * happyRate / GameController.RealSecondsPerGameYear);

        // FORT workers train toward 1 and everyone else decays toward 0, at 1 per game year.
        float targetCombatSkill = m_Profession == Profession.FORT ? 1.0f : 0.0f;

        m_CombatSkill = Science.Delt(m_CombatSkill, targetCombatSkill, Time.deltaTime / GameController.RealSecondsPerGameYear);

        float aging = Time.deltaTime * (IsAdult() ? 10.0f : 20.0f)/ GameController.RealSecondsPerGameYear;

        m_Age += aging;
		// Dying returns at once, so no icon is requested and base.Update is skipped for this
		// frame.
		if (m_Age > m_Lifetime) {
			Die ();
            return;
		}

        if (m_Hunger <= 0.1f)
        {
            m_RequestedIcon = UIWorldIcon.Style.HUNGRY;
            m_RequestedIconFill = 1.0f;
        }

        // Icon priority follows source order: exposure overrides homelessness, which overrides
        // hunger.
        if(m_House == null && m_TimeOnWorld > 250.0f)
        {
            m_RequestedIcon = UIWorldIcon.Style.HOMELESS;
            m_RequestedIconFill = 1.0f;
        }

        if (m_Exposure < 0.1f)
        {
            m_RequestedIcon = m_House == null ? UIWorldIcon.Style.EXPOSED_HOMELESS : UIWorldIcon.Style.EXPOSED_HOME_HAS_NO_HEAT;
            m_RequestedIconFill = 1.0f;
        }

        // Multiplier = 1, plus 1 if armed, plus combat skill, halved for children. Example: an
        // armed adult with skill 1 gets 3x, and an armed child with skill 0 gets 1x.
        float damageMul = 1.0f;
        damageMul += m_Weaponness > 0.0f ? 1.0f : 0.0f;
        damageMul += m_CombatSkill;
        if(!IsAdult())
        {
            damageMul *= 0.5f;
        }
        m_MeleeDamage = m_BaseMeleeDamage * damageMul;
        m_RangedDamage = m_BaseRangedDamage * damageMul;

        base.Update();
    }

    /// <summary>
    /// Called separately from Update. Rally and target checks may override the current state first,
    /// then exactly one state branch runs.
    /// </summary>
    public override void UpdateMotivation()
    {
        // While a rally point is active, a target within 0.45 of it starts combat. Otherwise the
        // colonist is forced into RALLYING, which also pulls fighters away from distant targets.
        // With no rally point, any target starts combat.
        if (m_Planet.IsRallyPointActive())
        {
            Vector3 rallyPoint = m_Planet.GetRallyPoint();
            if (m_Target && Vector3.Distance(m_Target.transform.localPosition, rallyPoint) < 0.45f)
            {
                if (!InCombat())
                {
                    m_State.Index = (int)State.COMBAT;
                }
            }
            else if(m_State.Index != (int)State.RALLYING)
            {
                m_State.Index = (int)State.RALLYING;
            }
        }
        else if(m_Target && !InCombat())
        {
            m_State.Index = (int)State.COMBAT;
        }

        // Walks to the ship and boards once the destination is within 0.03. The early return skips
        // the rest of the frame after boarding.
        if (m_State.Index == (int)State.EMBARKING)
        {
            if (!m_TargetShip)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                SetDestination(m_TargetShip.transform.localPosition, 0.0f, 1.0f);
                if (Vector3.Distance(m_Destination, transform.localPosition) < 0.03f)
                {
                    Embark(m_TargetShip);
                    return;
                }
            }
        }
        else if (m_State.Index == (int)State.COMBAT)
        {
            if (!m_Target)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                // A held cube is dropped onto the planet before fighting, so the colonist enters
                // combat empty-handed.
                if(m_HeldCube)
                {
                    m_HeldCube.Drop(m_Planet.transform);
                    m_HeldCube = null;
                }
                // The nearest Fort's position and a 0.45 radius go to UpdateAttackBehavior. With
                // no fort, a zero vector and a zero radius are passed.
                Vector3 fortPos = Vector3.zero;
                float fortRadius = 0.0f;
                if(m_Planet)
                {
                    Fort nearestFort = m_Planet.GetNearestBuildingOfType<Fort>(transform.localPosition);
                    if (nearestFort)
                    {
                        fortPos = nearestFort.transform.localPosition;
                        fortRadius = 0.45f;
                    }
                }
                UpdateAttackBehavior(fortPos, fortRadius);
            }
        }
        else if (m_State.Index == (int)State.RALLYING)
        {
            if(!m_Planet.IsRallyPointActive())
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                // Destinations are points at distance rallyRadius from the rally point. They are
                // re-picked on the state trigger, on arrival, and whenever the current destination
                // lies farther than rallyRadius from the current rally point.
                float rallyRadius = 0.2f;
                if (m_State.CheckTrigger())
                {
                    SetDestination(m_Planet.GetRallyPoint() + (UnityEngine.Random.onUnitSphere * rallyRadius), 0.01f, 1.0f);
                }
                if (AtDestination())
                {
                    SetDestination(m_Planet.GetRallyPoint() + (UnityEngine.Random.onUnitSphere * rallyRadius), 0.01f, 1.0f);
                }
                if(Vector3.Distance(m_Planet.GetRallyPoint(), m_Destination) > rallyRadius)
                {
                    SetDestination(m_Planet.GetRallyPoint() + (UnityEngine.Random.onUnitSphere * rallyRadius), 0.01f, 1.0f);
                }
            }
        }
        else if (m_State.Index == (int)State.IDLE)
        {
            // Periodic wandering: the trigger re-rolls the idle destination even before the
            // colonist arrives.
            if (m_State.CheckTrigger())
            {
                SetIdleDestination();
            }

            // Priority order: carried cube, then food when hunger is below 0.5, then tools, then
            // weapons, then the assigned job, and otherwise wander. Each need is chosen only if
            // some storage can supply it.
            if (m_HeldCube != null)
            {
                m_State.Index = (int)State.STORING_RESOURCES;
            }
            else if (m_Hunger < 0.5f && m_Planet.GetBestStorage(transform.localPosition, ResourceCount.Food)) // i'm hungry!
            {
                m_State.Index = (int)State.GETTING_FOOD;
            }
            else if (m_Toolness <= 0 && m_Planet.GetBestStorage(transform.localPosition, ResourceCount.Tool)) // i need more tools!
            {
                m_State.Index = (int)State.GETTING_TOOL;
            }
            else if (m_Weaponness <= 0 && m_Planet.GetBestStorage(transform.localPosition, ResourceCount.Weapon)) // i need more weapons!
            {
                m_State.Index = (int)State.GETTING_WEAPON;
            }
            else if (m_Job) // i am employed!
            {
                switch (m_Job.m_Type)
                {
                    case Job.Type.DELIVER: // i need to pick things up first!
                        m_State.Index = (int)State.COLLECTING_DELIVERY;
                        break;
                    case Job.Type.STORE: // i need to pick things up first!
                        m_State.Index = (int)State.COLLECTING_STORABLE;
                        break;
                    case Job.Type.HARVEST:
                    case Job.Type.BUILD:
                        // a really hacky way of having the peab jump onto the construction site
                        m_VerticalSpeed = Mathf.Max(m_VerticalSpeed, Mathf.Sqrt(2.0f * m_Gravity * 0.03f));
                        m_State.Index = (int)State.GOING_TO_WORK;
                        break;
                    case Job.Type.CRAFT:
                    default:
                        m_State.Index = (int)State.GOING_TO_WORK;
                        break;
                }
            }
            else if (AtDestination()) // i've reached my destination!
            {
                SetIdleDestination();
            }
        }
        else if (m_State.Index == (int)State.GETTING_FOOD)
        {
            // The best store is looked up again every frame, and the colonist goes idle if none
            // remains.
            Building bestFoodStore = m_Planet.GetBestStorage(transform.localPosition, ResourceCount.Food);
            if (!bestFoodStore)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                SetDestination(bestFoodStore.transform.localPosition, m_WorkDistThreshold);
                if (AtDestination())
                {
                    // Asks for floor(10 * (1 - hunger)) food. Example: hunger 0.35 asks for 6, and
                    // taking 6 raises hunger by 0.6 to 0.95. If Take fails, the state stays and
                    // retries next frame.
                    ResourceCount consumption = new ResourceCount(Resource.FOOD, Mathf.FloorToInt(10 * (1 - m_Hunger)));

                    ResourceCount amountTaken;
                    if (bestFoodStore.m_Inventory.Take(consumption, out amountTaken))
                    {
                        m_Planet.LogConsumption(amountTaken, GlobalYieldTally.Source.PEAB, 0);
                        m_Hunger = Science.Delt(m_Hunger, 1.0f, amountTaken.m_Count * 0.1f);
                        m_State.Index = (int)State.IDLE;
                    }
                }
            }
        }
        else if (m_State.Index == (int)State.GETTING_TOOL)
        {
            Building bestToolStore = m_Planet.GetBestStorage(transform.localPosition, ResourceCount.Tool);
            if (!bestToolStore)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                SetDestination(bestToolStore.transform.localPosition, m_WorkDistThreshold);
                if (AtDestination())
                {
                    // One tool restores m_Toolness fully. A failed Take leaves the colonist
                    // waiting at the store.
                    ResourceCount toolCount = new ResourceCount(Resource.TOOL, 1);

                    ResourceCount amountTaken;
                    if (bestToolStore.m_Inventory.Take(toolCount, out amountTaken))
                    {
                        m_Toolness = 1.0f;
                        m_State.Index = (int)State.IDLE;
                    }
                }
            }
        }
        else if (m_State.Index == (int)State.GETTING_WEAPON)
        {
            Building bestWeaponStore = m_Planet.GetBestStorage(transform.localPosition, ResourceCount.Weapon);
            if (!bestWeaponStore)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                SetDestination(bestWeaponStore.transform.localPosition, m_WorkDistThreshold);
                ResourceCount amountTaken;
                // The && short-circuit means Take runs only after arrival.
                if (AtDestination() && bestWeaponStore.m_Inventory.Take(ResourceCount.Weapon, out amountTaken))
                {
                    m_Weaponness = 1.0f;
                    m_State.Index = (int)State.IDLE;
                }
            }
        }
        else if (m_State.Index == (int)State.GOING_TO_WORK)
        {
            if (!m_Job || !m_Job.m_Target)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                // Jobs with a special height tighten the arrival threshold to 0.01 and jump with
                // that height once the move's m_Origin-to-m_Destination span is under 0.05. With
                // no special height the jump threshold is 0, so the distance test never passes.
                float workDistThreshold = m_WorkDistThreshold;
                float jumpHeight = 0.0f;
                float jumpDistThreshold = 0.0f;

                if (m_Job.m_SpecialHeight != 0.0f)
                {
                    workDistThreshold = 0.01f;
                    jumpHeight = m_Job.m_SpecialHeight;
                    jumpDistThreshold = 0.05f;
                }

                if (m_State.CheckTrigger())
                {
                    SetDestination(m_Job.m_Target.transform.localPosition, workDistThreshold);
                }

                // Jumps are skipped while motion is externally driven.
                if (Vector3.Distance(m_Origin, m_Destination) < jumpDistThreshold && m_MotionType != Creature.MotionType.EXTERNALLY_DRIVEN)
                {
                    DoJump(0.0f, jumpHeight, 1.0f);
                }
                if (AtDestination())
                {
                    // StartWork switches to WORKING or STORING_RESOURCES. For a COLLECT job whose
                    // target has no cube, the state stays GOING_TO_WORK.
                    StartWork(m_Job);
                }
            }
        }
        else if (m_State.Index == (int)State.COLLECTING_DELIVERY)
        {
            if (!m_Job)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                // Picks the best storage for the job's resource count. If none exists, QuitJob
                // releases the job and returns the colonist to idle.
                Building bestStore = m_Planet.GetBestStorage(transform.localPosition, m_Job.m_ResourceCount);
                if (!bestStore)
                {
                    QuitJob(); // can't find storage that has the resources i need
                }
                else
                {
                    SetDestination(bestStore.transform.localPosition, m_WorkDistThreshold);

                    if (AtDestination())
                    {
                        ResourceCount amountTaken;
                        // Take's return value is ignored: the decision rests on amountTaken. A
                        // positive amount spawns a cube at the store for the colonist to carry,
                        // and zero quits the job.
                        bestStore.m_Inventory.Take(m_Job.m_ResourceCount, out amountTaken);

                        if (amountTaken.m_Count > 0)
                        {
                            ResourceCube rc = ResourceCube.Create(m_Planet, bestStore.transform.localPosition, Random.rotation, amountTaken);
                            PickUpCube(rc);
                            m_State.Index = (int)State.DELIVERING_DELIVERY;
                        }
                        else
                        {
                            QuitJob(); // store is empty!?
                        }
                    }
                }
            }
        }
        else if (m_State.Index == (int)State.DELIVERING_DELIVERY)
        {
            if (!m_Job || !m_Job.m_Target)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                SetDestination(m_Job.m_Target.transform.localPosition, m_WorkDistThreshold);

                // On arrival the held cube goes to the target building's CompleteDelivery, and the
                // job is marked inactive before the cube reference is dropped.
                if (AtDestination())
                {
                    Building storage = m_Job.m_Target.GetComponent<Building>();
                    storage.CompleteDelivery(m_HeldCube);
                    m_Job.m_Active = false;
                    m_State.Index = (int)State.IDLE;
                    m_HeldCube = null;
                }
            }
        }
        else if (m_State.Index == (int)State.COLLECTING_STORABLE)
        {
            if (!m_Job)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                SetDestination(m_Job.m_Target.transform.localPosition, m_WorkDistThreshold);

                if (AtDestination())
                {
                    Building store = m_Job.m_Target.GetComponent<Building>();

                    if (store)
                    {
                        Inventory inv = store.m_Inventory;

                        // Only whether the store has any of the resource type is checked. Take
                        // then hands back whatever amount it yields, and that becomes the carried
                        // cube.
                        int hasCount = inv.GetCountForType(m_Job.m_ResourceCount.m_Resource);
                        if(hasCount > 0)
                        {
                            ResourceCount amountTaken;
                            inv.Take(m_Job.m_ResourceCount, out amountTaken);

                            ResourceCube rc = ResourceCube.Create(m_Planet, m_Job.m_Target.transform.localPosition, Random.rotation, amountTaken);
                            PickUpCube(rc);
                            m_State.Index = (int)State.STORING_RESOURCES;
                        }
                        else
                        {
                            m_State.Index = (int)State.IDLE;
                        }
                    }
                    else
                    {
                        m_State.Index = (int)State.IDLE;
                    }

                    // Runs on every arrival, whether or not anything was taken, so the job's
                    // completion callback fires even when the store was empty.
                    CompleteWork(m_Job);
                }
            }
        }
        else if (m_State.Index == (int)State.STORING_RESOURCES) // dropping of stuff is same as storing!
        {
            // Storage is re-chosen on the trigger or when the current one is gone. If no storage
            // exists, a carried cube is released with physics on and the colonist stays in this
            // state for one more frame. With no cube left, the next frame finds no storage again
            // and goes idle.
            if (m_State.CheckTrigger() || !m_TargetStorage)
            {
                m_TargetStorage = m_Planet.GetBestStorage(transform.localPosition, 1);

                if (!m_TargetStorage)
                {
                    if(m_HeldCube)
                    {
                        m_HeldCube.SetPhysics(true);
                        m_HeldCube = null;
                        return;
                    }
                    m_State.Index = (int)State.IDLE;
                    return;
                }
            }

            SetDestination(m_TargetStorage.transform.localPosition, 0.06f);

            if (AtDestination())
            {
                // Inventory is credited immediately while the cube animates into the storage 0.03
                // above it. The cube is deleted when that lerp completes.
                if (m_HeldCube)
                {
                    m_HeldCube.PickUp(m_TargetStorage.transform, Science.UnitY * 0.03f, Quaternion.identity, 1.0f, 0.1f);
                    m_HeldCube.m_DeleteOnLerpComplete = true;
                    m_TargetStorage.m_Inventory.Add(m_HeldCube.m_ResourceCount);

                    m_HeldCube = null;

                    m_TargetStorage.RequestWiggle(0.75f);
                }

                m_State.Index = (int)State.IDLE;

                // Storing ends the job: it is deactivated and unassigned. Both COLLECT pickups and
                // COLLECTING_STORABLE end here.
                if (m_Job)
                {
                    m_Job.m_Active = false;
                    m_Job = null;
                }
            }
        }
        else if (m_State.Index == (int)State.WORKING)
        {
            if (!m_Job)
            {
                m_State.Index = (int)State.IDLE;
            }
            else
            {
                // Progress per frame = deltaTime / job time. The debug cap applies when
                // MaxWorkTime is non-negative, and the 0.01 floor avoids dividing by zero.
                // Example: a 4-second job adds 0.25 per second and completes after 4 seconds.
                float workTimeForProgress = m_Job.m_Time;
                if (DebugController.MaxWorkTime >= 0.0f)
                {
                    workTimeForProgress = Mathf.Min(workTimeForProgress, DebugController.MaxWorkTime);
                }
                workTimeForProgress = Mathf.Max(workTimeForProgress, 0.01f);
                float progressMagnitude = Time.deltaTime / workTimeForProgress;

                // InstantWork adds 1.0 in one frame, so the job completes on this same frame.
                if (DebugController.InstantWork)
                {
                    progressMagnitude = 1.0f;
                }

                m_Job.m_Progress += progressMagnitude;
                if (m_Job.m_OnProgress != null)
                {
                    m_Job.m_OnProgress(progressMagnitude);
                }

                // Progress icons appear only for jobs lasting at least 1 second, and never for
                // CRAFT.
                if (m_Job.m_Time >= 1.0f && m_Job.m_Type != Job.Type.CRAFT)
                {
                    m_RequestedIcon = UIWorldIcon.Style.PROGRESS;
                    m_RequestedIconFill = m_Job.m_Progress;
                }

                // Completion runs the job's callback, deactivates the job and releases it.
                if (m_Job.m_Progress >= 1.0f)
                {
                    CompleteWork(m_Job);
                    m_Job = null;
                    m_State.Index = (int)State.IDLE;
                }
            }
        }
    }

    /// <summary>
    /// Picks a random point 0.35 from a random building. With no buildings, the offset is taken
    /// from the planet-local origin.
    /// </summary>
    private void SetIdleDestination()
    {
        Vector3 destination = UnityEngine.Random.onUnitSphere * 0.35f;
        List<Building> buildings = m_Planet.GetBuildings();

        if (buildings.Count > 0)
        {
            Building randomBuilding = buildings[UnityEngine.Random.Range(0, buildings.Count)];

            destination += randomBuilding.transform.localPosition;
        }

        SetDestination(destination, 0.02f, 0.333f);
    }

    public bool IsAdult()
    {
        return m_Age >= 16.0f;
    }

    /// <summary>
    /// Unregisters from the planet, joins the ship's list and parents to the ship at zero scale.
    /// ON_SHIP makes Update return early, so the scale stays zero until disembarking ends.
    /// </summary>
    public override void Embark(Ship s)
    {
        if (m_Planet)
        {
            m_Planet.UnregisterPeab(this);
        }
        s.m_CreaturesOnBoard.Add(this);
        transform.parent = s.transform;
        transform.localScale = Vector3.zero;

        m_State.Index = (int)State.ON_SHIP;
    }

    /// <summary>
    /// Registers with the ship's planet and parents to m_Planet. The start point is 0.05 along the
    /// ship's up axis, converted into planet-local space. The destination is 0.2 along the ship's
    /// right axis plus up to 0.05 random jitter, snapped to the ground surface. m_TimeOnWorld
    /// restarts, delaying the homeless icon.
    /// </summary>
    public override void Disembark(Ship s, float delay)
    {
        s.m_Planet.RegisterPeab(this);

        m_State.Index = (int)State.DISEMBARK;
        m_DisembarkTimer = delay;
        m_TargetShip = s;
        transform.parent = m_Planet.transform;
        m_Origin = s.transform.localPosition + (transform.parent.worldToLocalMatrix.MultiplyVector(s.transform.up * 0.05f));
        m_TimeOnWorld = 0.0f;

        Vector3 rand = s.transform.localPosition + (transform.parent.worldToLocalMatrix.MultiplyVector(s.transform.right * 0.2f));
        rand += ((UnityEngine.Random.onUnitSphere * 0.05f));
        m_Planet.m_SurfaceGround.FindPointOnSurface(rand, out rand);

        SetDestination(rand, 0.02f, 1.0f);
    }

    private void StartWork(Job j)
    {
        // Cleared so STORING_RESOURCES picks a storage fresh for this job.
        m_TargetStorage = null;
        switch (j.m_Type)
        {
            case Job.Type.COLLECT:
                // A COLLECT target carrying a ResourceCube is picked up and taken straight to
                // storage. Without one, the break leaves the state unchanged and no sound plays.
                ResourceCube rc = j.m_Target.GetComponent<ResourceCube>();
                if (rc)
                {
                    PickUpCube(rc);
                    m_State.Index = (int)State.STORING_RESOURCES;
                    return;
                }
                break;
            default:
                m_State.Index = (int)State.WORKING;
                break;
        }

        switch (j.m_Type)
        {
            case Job.Type.BUILD:
                AudioController.PlayAudio(AudioController.e_Construction);
                break;
            case Job.Type.HARVEST:
                if(j.m_Target)
                {
                    WorldObject wo = j.m_Target.GetComponent<WorldObject>();
                    if (wo != null && wo.m_Data != null)
                    {
                        AudioController.PlayAudio(wo.m_Data.m_AudioHarvesting);
                    }
                }
                break;
        }

    }

    public bool IsHoldingCube()
    {
        return m_HeldCube != null;
    }

    /// <summary>
    /// Dereferences m_HeldCube directly, so callers should check IsHoldingCube first.
    /// </summary>
    public ResourceCount GetHeldResource()
    {
        return m_HeldCube.m_ResourceCount;
    }

    private void PickUpCube(ResourceCube rc)
    {
        rc.PickUp(transform, m_HoldPosition, Quaternion.identity, 0.5f, 0.02f);
        m_HeldCube = rc;
    }

    /// <summary>
    /// Unassigns the worker and drops the reference but leaves the job's m_Active flag as it was.
    /// </summary>
    private void QuitJob()
    {
        m_State.Index = (int)State.IDLE;
        if(m_Job)
        {
            m_Job.m_Worker = null;
            m_Job = null;
        }
    }

    /// <summary>
    /// The completion callback runs before the job is marked inactive.
    /// </summary>
    private void CompleteWork(Job job)
    {
        if (job && job.m_OnComplete != null)
        {
            job.m_OnComplete(job);
        }

        job.m_Active = false;
    }

    public override void OnClick()
    {
        InfoPeab.Create(this);
    }

    public bool InCombat()
    {
        return m_State.Index == (int)State.COMBAT;
    }

    public bool BoardingShip()
    {
        return m_State.Index == (int)State.EMBARKING;
    }

    /// <summary>
    /// UpdateMotivation's rally and target checks run before the EMBARKING branch and can replace
    /// this state.
    /// </summary>
    public void StartBoarding(Ship s)
    {
        m_State.Index = (int)State.EMBARKING;
        m_TargetShip = s;
    }

    public void StopBoarding()
    {
        m_State.Index = (int)State.IDLE;
    }

    /// <summary>
    /// Key names must match those read in PostLoadInit.
    /// </summary>
    public override void Save(SavePropertyBlock pb)
    {
        base.Save(pb);

        pb.SaveString("Name", m_GivenName);
        pb.SaveFloat("Hunger", m_Hunger);
        pb.SaveFloat("Exposure", m_Exposure);
        pb.SaveFloat("Age", m_Age);
        pb.SaveFloat("Lifetime", m_Lifetime);
        pb.SaveFloat("Education", m_Education);
        pb.SaveFloat("Happiness", m_Happiness);
        pb.SaveFloat("Toolness", m_Toolness);
        pb.SaveFloat("Weaponness", m_Weaponness);
        pb.SaveUInt("RandIndex", m_RandIndex);
        pb.SaveFloat("TimeOnWorld", m_TimeOnWorld);
    }

    /// <summary>
    /// Any missing key loads as 0 (the name has no default given), so an old save yields a
    /// zero-lifetime colonist that dies on its next Update.
    /// </summary>
    public override void PostLoadInit(SavePropertyBlock pb)
    {
        m_GivenName = pb.LoadString("Name");
        m_RandIndex = pb.LoadUInt("RandIndex", 0);
        m_Hunger = pb.LoadFloat("Hunger", 0);
        m_Exposure = pb.LoadFloat("Exposure", 0);
        m_Age = pb.LoadFloat("Age", 0);
        m_Lifetime = pb.LoadFloat("Lifetime", 0);
        m_Education = pb.LoadFloat("Education", 0);
        m_Happiness = pb.LoadFloat("Happiness", 0);
        m_Toolness = pb.LoadFloat("Toolness", 0);
        m_Weaponness = pb.LoadFloat("Weaponness", 0);
        m_TimeOnWorld = pb.LoadFloat("TimeOnWorld", 0);
    }
}
