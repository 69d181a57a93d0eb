/*
 * Runs one creature that walks over the surface of a spherical planet, wanders or chases a target,
 * melees creatures and buildings, and dies into loose physics parts. m_Origin is the planet-local
 * position, and its length is the height above the planet centre. Each frame, Update (or
 * OfflineUpdate) runs UpdateMotivation, then UpdateMovement, then UpdateTimers, then the death
 * check. UpdateMotivation picks m_Destination. UpdateMovement combines acceleration, avoidance and
 * knockback into a step that MoveStep wraps back onto the sphere. CheckGround and
 * UpdateVerticality then settle the height and add bobbing, swimming or jumping offsets. Save
 * stores the data name hash, origin, rotation and health, and Load respawns through
 * SpawnFromDataType.
 */
using UnityEngine;
using System.Collections.Generic;

public class Creature : MonoBehaviour
{
    public CreatureData m_Data;
    public PlanetManager m_Planet;
    /// <summary>
    /// Planet-local position, so transform.localPosition copies it. MoveStep keeps its length
    /// fixed, and only UpdateVerticality changes that height.
    /// </summary>
    public Vector3 m_Origin;
    /// <summary>
    /// Only the direction of this vector matters. AccelerateVelocityToTarget and AtDestination
    /// scale it to the creature's current height before measuring.
    /// </summary>
    public Vector3 m_Destination;
    public float m_DestTolerance = 0.01f;
    /// <summary>
    /// Last sum of creature repulsion, creature side-steps and building side-steps. It is only
    /// recomputed when collision is handled.
    /// </summary>
    public Vector3 m_AvoidanceVelocity;
    public Vector3 m_HorizontalVelocity;
    public float m_VerticalSpeed;
    public float m_DesiredSpeed;
    public float m_TopSpeed;
    public float m_Acceleration;
    public float m_Gravity;
    /// <summary>
    /// Distance from the planet centre to the last ground hit, written by CheckGround and used as
    /// the floor in UpdateVerticality.
    /// </summary>
    public float m_GroundHeight;
    public Faction m_Faction;
    public float m_Health = 1.0f;
    /// <summary>
    /// Either a Creature or a Building. While it is set, UpdateMotivation hands control to
    /// UpdateAttackBehavior instead of wandering.
    /// </summary>
    public MonoBehaviour m_Target;
    public UIWorldIcon.Style m_RequestedIcon;
    public float m_RequestedIconFill;
    /// <summary>
    /// Knockback distance still to be covered. TakeDamage adds 0.05 per hit, UpdateMovement drains
    /// it, and Die uses what is left to push body parts.
    /// </summary>
    public Vector3 m_KnockbackDisp;
    public ParticleSystem m_FxRipples;
    public ParticleSystem m_FxMelee;
    public string m_AudioID_ViolentDeath;
    public string m_AudioID_QuietDeath;
    public List<Rigidbody> m_BodyParts;

    protected MotionType m_MotionType;
    protected float m_MotionAngle = 0.0f;
    protected float m_ExternalTargetHeight = 0.0f;
    protected float m_ExternalSourceHeight = 0.0f;
    /// <summary>
    /// Progress from 0 to 1 through a jump, advanced by m_ExternalMotionSpeed per second.
    /// </summary>
    protected float m_ExternalMotionParam = 0.0f;
    protected float m_ExternalMotionSpeed = 0.0f;

    protected float m_KnockBackAccel;

    // Melee attack
    protected float m_MeleeTime;
    /// <summary>
    /// Cooldown before the next melee swing. TakeDamage also raises it to the stun lock time, so a
    /// hit creature cannot swing back at once.
    /// </summary>
    protected float m_MeleeTimeout = 0.0f;
    protected float m_MeleeDamage;
    protected float m_MeleeStunLockTime;

    // Ranged Attack
    protected float m_RangedTime;
    protected float m_RangedTimeout = 0.0f;
    protected float m_RangedDamage;
    protected float m_RangedDistMax;
    protected float m_RangedDistMin;
    protected float m_RangedSpeed;
    protected float m_RangedGravity;

    // Avoidance
    protected float m_AvoidanceDistance;
    protected float m_SideStepDistance;

    protected bool m_DebugDragging = false;
    /// <summary>
    /// The creature whose press last changed dragging. It is cleared on release so DebugDragActive
    /// can report whether any drag is running.
    /// </summary>
    private static Creature s_DebugDragger = null;

    public enum MotionType
    {
        STANDING,
        SWIMMING,
        EXTERNALLY_DRIVEN
    };

    public enum Faction
    {
        WILDLIFE,
        PEAB,
        TROLL
    };

    public static bool DebugDragActive() { return s_DebugDragger != null; }

    /// <summary>
    /// Returns the prefab result as it is when loading fails. On success it parents the creature to
    /// the planet, so the given position is planet-relative, and starts it at full health from the
    /// data block.
    /// </summary>
    public static Creature SpawnFromDataType(CreatureData data, PlanetManager planet, Vector3 position)
    {
        Creature obj = Utils.LoadPrefab<Creature>("Creatures/" + data.m_PrefabPath);
        if (!obj)
        {
            return obj;
        }

        if (planet)
        {
            planet.RegisterCreature(obj);
            obj.transform.parent = planet.transform;
        }

        obj.m_Data = data;
        obj.transform.localPosition = position;
        obj.m_Origin = position;

        // Load properties from data block
        obj.m_Health = data.m_MaxHealth;
        return obj;
    }

    /// <summary>
    /// Starts wandering toward a random direction at top speed. ApplyConstants must run first,
    /// because m_DesiredSpeed is copied from m_TopSpeed.
    /// </summary>
    void Start()
    {
        m_Destination = Random.onUnitSphere;

        ApplyConstants();

        m_DesiredSpeed = m_TopSpeed;
    }

    /// <summary>
    /// rate scales top speed, so 0.5 aims for half speed. If a jump left the creature at a nonzero
    /// target height, the creature first jumps back down from that height to the ground over one
    /// second.
    /// </summary>
    public virtual void SetDestination(Vector3 destination, float tolerance = 0.01f, float rate = 1.0f)
    {
        if (m_MotionType == MotionType.EXTERNALLY_DRIVEN)
        {
            if (m_ExternalTargetHeight != 0.0f)
            {
                DoJump(m_ExternalTargetHeight, 0.0f, 1.0f);
            }
        }

        m_DesiredSpeed = m_TopSpeed * rate;

        m_Destination = destination;
        m_DestTolerance = tolerance;
    }

    /// <summary>
    /// Reads the shared "Creatures - Basic" tweak group, so every creature gets the same values
    /// regardless of its data block. Listen is given this object and its own method name, so the
    /// group can call it again when values change.
    /// </summary>
    public virtual void ApplyConstants()
    {
        // Creature-constants
        TweakGroup group = Tweak.GetGroup("Creatures - Basic");
        group.Listen(gameObject, "ApplyConstants");
        m_TopSpeed = (float)group["Top Speed"];
        m_Acceleration = (float)group["Acceleration"];
        m_Gravity = (float)group["Gravity"];
        m_MeleeTime = (float)group["Melee Attack Rate"];
        m_MeleeDamage = (float)group["Melee Damage"];
        m_MeleeStunLockTime = (float)group["Melee Stun Lock Time"];
        m_AvoidanceDistance = (float)group["Avoidance Distance"];
        m_SideStepDistance = (float)group["Side Step Distance"];
        m_KnockBackAccel = (float)group["Knock Back Accel"];
        m_RangedTime = (float)group["Ranged Attack Rate"];
        m_RangedDamage = (float)group["Ranged Damage"];
        m_RangedDistMax = (float)group["Ranged Dist Max"];
        m_RangedDistMin = (float)group["Ranged Dist Min"];
        m_RangedSpeed = (float)group["Ranged Speed"];
        m_RangedGravity = (float)group["Ranged Gravity"];
    }

    /// <summary>
    /// The order matters. Motivation sets the destination before movement uses it, and the death
    /// check runs after timers so a creature killed this frame is destroyed the same frame.
    /// </summary>
    public virtual void Update()
    {
        UpdateMotivation();
        UpdateMovement(true);
        UpdateTimers();

        if (m_Health <= 0)
        {
            Die();
        }

        // Debug dragging
        if (m_DebugDragging)
        {
            // Dragging runs after movement, so the raycast position on layers 9 or 11 (within 100
            // units) overrides the step just taken, and m_Origin is re-derived from it.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit result;
            if (Physics.Raycast(ray, out result, 100.0f, (1 << 9) | (1 << 11)))
            {
                // Align to ground
                transform.position = result.point;
                m_Origin = transform.localPosition;
                Vector3 worldFwd = transform.forward;
                if (transform.parent)
                {
                    // Get the forward direction relative to the planet
                    worldFwd = transform.parent.worldToLocalMatrix.MultiplyVector(transform.forward);
                }
                // Keeps the current heading but re-aligns up with the planet normal at the dropped
                // point.
                transform.localRotation = Quaternion.LookRotation(worldFwd, m_Origin.normalized);
            }
        }
    }

    public virtual void UpdateTimers()
    {
        m_MeleeTimeout = Science.Delt(m_MeleeTimeout, 0.0f, Time.deltaTime);
        m_RangedTimeout = Science.Delt(m_RangedTimeout, 0.0f, Time.deltaTime);
    }

    /// <summary>
    /// Same cycle as Update, but without avoidance, knockback, ground casts or height changes. This
    /// suits creatures processed without physics.
    /// </summary>
    public virtual void OfflineUpdate()
    {
        UpdateMotivation();
        UpdateMovement(false);
        UpdateTimers();

        if (m_Health <= 0)
        {
            Die();
        }
    }

    /// <summary>
    /// The step is capped at the remaining distance to the destination, so a fast creature stops on
    /// the target instead of overshooting and oscillating.
    /// </summary>
    public virtual void UpdateMovement(bool give_shit_about_collision)
    {
        if (!m_Planet)
        {
            return;
        }

        // Ignore movement if scale == 0
        if (transform.localScale.sqrMagnitude == 0.0f)
        {
            return;
        }

        float remain_dist = 0.0f;
        m_HorizontalVelocity = AccelerateVelocityToTarget(ref remain_dist);

        Vector3 combinedVelocity = m_HorizontalVelocity;

        if (give_shit_about_collision && m_MotionType != MotionType.EXTERNALLY_DRIVEN)
        {
            m_AvoidanceVelocity = CalculateAvoidanceVelocity();

            combinedVelocity = m_HorizontalVelocity + m_AvoidanceVelocity;
            if (combinedVelocity.sqrMagnitude > 0.000001f)
            {
                // Avoidance only bends the direction. The speed stays that of
                // m_HorizontalVelocity, so dodging never makes the creature faster.
                combinedVelocity = combinedVelocity.normalized * m_HorizontalVelocity.magnitude;
            }

            // Calculate knockback
            float disp_mag = m_KnockbackDisp.magnitude;
            if (disp_mag > 0.0f && Time.deltaTime > 0.0f)
            {
                // Release speed is sqrt(2·accel·distance), so the push slows as it runs out. For
                // example, with accel 2 and 0.05 left, the speed is sqrt(0.2) ≈ 0.447, and at dt
                // 0.02 the creature moves at most 0.0089 this frame.
                float knockback = Mathf.Sqrt(2.0f * m_KnockBackAccel * disp_mag);
                Vector3 knockbackVelocity = Vector3.ClampMagnitude(m_KnockbackDisp, knockback * Time.deltaTime);

                // Reduce knockback velocity
                m_KnockbackDisp -= knockbackVelocity;

                // The displacement taken this frame is turned back into a velocity so it can join
                // the same step. The dt check above avoids dividing by zero.
                combinedVelocity += knockbackVelocity / Time.deltaTime;
            }
        }

        Vector3 step = combinedVelocity * Time.deltaTime;
        if (step.magnitude > remain_dist)
        {
            step = step.normalized * remain_dist;
        }

        MoveStep(step);

        // Ground cast to get verticality/terrain following
        if (give_shit_about_collision)
        {
            CheckGround();
            UpdateVerticality();
        }
    }

    /// <summary>
    /// Sums three pushes, each scaled by top speed: repulsion from nearby creatures, side-steps
    /// around oncoming creatures, and side-steps around buildings. The result is flattened against
    /// the planet normal so it only steers along the surface.
    /// </summary>
    public Vector3 CalculateAvoidanceVelocity()
    {
        Vector3 resultVelocity = Vector3.zero;
        Vector3 planetNormal = m_Origin.normalized;

        // No avoidance without an avoidance distance or planet
        if (m_AvoidanceDistance <= 0.0f || m_Planet == null)
        {
            return resultVelocity;
        }

        float velMag = m_TopSpeed;

        List<Creature> list = m_Planet.GetAllCreatures();

        // Creatures farther away than the remaining path are ignored, so a creature about to stop
        // is not shoved by others beyond its goal.
        float distToDest = Vector3.Distance(m_Origin, m_Destination) - m_DestTolerance;
        float distToDestSq = distToDest * distToDest;

        // Attempt to prevent this creature from colliding with other creatures
        for (int i = 0; i < list.Count; i++)
        {
            Creature c = list[i];
            if (c == this)
            {
                continue;
            }

            // Naive avoidance:
            // 1. Psudo-repulsion vector based on distance
            // 2. Creatures don't interact within a set distance
            // 3. Creatures don't interact if I beyond their destination
            Vector3 disp = m_Origin - c.m_Origin;
            float sqrMag = disp.sqrMagnitude;
            if (sqrMag > distToDestSq)
            {
                continue;
            }

            if (sqrMag > (m_AvoidanceDistance * m_AvoidanceDistance))
            {
                continue;
            }

            float mag = Mathf.Sqrt(sqrMag);
            // Repulsion falls linearly from full at contact to zero at the avoidance distance. For
            // example, with distance 0.1 and separation 0.025, the scale is 0.75 of top speed.
            float repulsionScale = 1.0f - (mag / m_AvoidanceDistance);

            resultVelocity += disp.normalized * (repulsionScale * velMag);
        }

        // Attempt to prevent this creature from colliding with buildings
        List<Building> buildingList = m_Planet.GetBuildings();

        bool isMoving = m_HorizontalVelocity.sqrMagnitude > 0.000001f;
        Vector3 horizNormal = m_HorizontalVelocity.normalized;
        if (isMoving)
        {
            // SideStep other creatures
            // Requires:
            // 1. NormalizedVel dot NormalizedToCreature >= 0.817
            // 2. Dot(MyVelocity, TheirVelocity) <= 0
            // 3. Length(Cross(ToCreatureVec, NormalizedVel)) < SideStepDistance
            // Velocity contribution is:
            //   TopSpeed * normalize(Cross(NormalizedVel, MyOrigin))
            for (int i = 0; i < list.Count; i++)
            {
                Creature c = list[i];
                if (c == this) { continue; }
                // The target is excluded, so the creature does not side-step the thing it is
                // trying to reach.
                if (c == m_Target) { continue; }

                Vector3 disp = c.m_Origin - m_Origin;

                if (disp.magnitude > m_SideStepDistance * 3.0f)
                {
                    continue; // Too far away to consider
                }

                Vector3 dirToCreature = disp.normalized;

                // 0.817 is about cos 35°, so only creatures within roughly 35 degrees of the
                // heading count.
                if (Vector3.Dot(dirToCreature, horizNormal) < 0.817f)
                {
                    continue; // Not in front of us
                }

                // Ignore creatures moving the same way as us
                if (Vector3.Dot(horizNormal, c.m_HorizontalVelocity) > 0.0f)
                {
                    continue; // Not heading my way
                }

                // The cross product length with a unit heading is the perpendicular distance from
                // the other creature to this creature's line of travel.
                float dist = Vector3.Cross(disp, horizNormal).magnitude;
                if (dist < m_SideStepDistance)
                {
                    // Heading crossed with the up vector points sideways across the surface, so
                    // every qualifying creature adds a fixed sideways push of top speed.
                    resultVelocity += m_TopSpeed * Vector3.Cross(horizNormal, m_Origin).normalized;
                }
            }

            for (int i = 0; i < buildingList.Count; i++)
            {
                Building b = buildingList[i];

                if (b.m_Data == null ||
                    b.m_Data.m_CollisionRadius <= 0.0f)
                {
                    continue;
                }

                Vector3 disp = m_Origin - b.transform.localPosition;
                float mag = disp.magnitude;

                // Similar to the object avoidance above, we don't start early enough to turn away if we
                // are going directly head on into something, so we use our anticipated destination here too.
                if (mag > distToDest + b.m_Data.m_CollisionRadius ||
                    mag > b.m_Data.m_CollisionRadius * 2.0f)
                {
                    continue;
                }

                Vector3 dirToBuilding = disp.normalized;
                float dist = Vector3.Cross(disp, horizNormal).magnitude;
                if (dist < b.m_Data.m_CollisionRadius)
                {
                    // Removes from the heading its part along the building-to-creature axis,
                    // leaving a direction that slides past the building rather than into it.
                    Vector3 sidestep = (horizNormal - (Vector3.Dot(horizNormal, dirToBuilding) * dirToBuilding)).normalized;
                    resultVelocity += m_TopSpeed * sidestep;
                }
            }
        }

        resultVelocity = Science.RemoveComponentOnAxis(resultVelocity, planetNormal);
        return resultVelocity;
    }

    public virtual void Embark(Ship s) { }

    public virtual void Disembark(Ship s, float delay) { }

    /// <summary>
    /// With no target, the creature picks a new random direction each time it arrives, so wandering
    /// never stops.
    /// </summary>
    public virtual void UpdateMotivation()
    {
        // If we already know what kind of motivation we have, just
        // use that.
        if (m_Target)
        {
            UpdateAttackBehavior(Vector3.zero, 0.0f);
            return;
        }

        // Default behavior.
        if (AtDestination())
        {
            // Wander aimlessly
            m_Destination = Random.onUnitSphere;
        }
    }

    /// <summary>
    /// Returns the new velocity and, through the ref, the straight-line distance to the destination
    /// at current height. UpdateMovement uses that distance to cap the step.
    /// </summary>
    public Vector3 AccelerateVelocityToTarget(ref float remaining_distance)
    {
        Vector3 up = m_Origin.normalized;

        // Target destination in world space
        Vector3 targetDestination = m_Destination.normalized * m_Origin.magnitude;

        Vector3 dist = targetDestination - m_Origin;
        remaining_distance = dist.magnitude;

        // Compute max desired speed
        float stop_dist = Mathf.Max(0.0f, remaining_distance - m_DestTolerance);
        // Speed is limited so the creature can still brake at its acceleration within the stopping
        // distance. For example, with accel 0.5 and 0.004 left, the limit is sqrt(0.004) ≈ 0.063
        // even if the desired speed is higher.
        float max_vel = Mathf.Min(m_DesiredSpeed, Mathf.Sqrt(2.0f * m_Acceleration * stop_dist));

        // Tweak velocity direction based off of terrain orientation
        Vector3 desiredVelocity = VectorExtensions.RemoveComponentOnAxis(dist, up);
        desiredVelocity = desiredVelocity.normalized * max_vel;

        // Cap accel
        Vector3 clampedVelocity = Vector3.ClampMagnitude(desiredVelocity - m_HorizontalVelocity, m_Acceleration * Time.deltaTime);

        // New horizontal velocity
        return m_HorizontalVelocity + clampedVelocity;
    }

    /// <summary>
    /// Adds the step in a straight line and then rescales to the old height, so the creature stays
    /// on its sphere. The velocity is re-tangented to the new normal with its speed kept.
    /// </summary>
    public void MoveStep(Vector3 step)
    {
        // Calculate new planet relative position
        float originMag = m_Origin.magnitude;
        Vector3 newOrigin = m_Origin + step;

        // Need to normalize by distance from planet because "up" on the surface of the planet
        // is constantly changing in world space
        newOrigin = newOrigin.normalized * originMag;

        // Store new planet relative position
        m_Origin = newOrigin;

        // Update remaining horizontal vector along new normal and correct magnitude
        Vector3 up = newOrigin.normalized;
        float horiz_mag = m_HorizontalVelocity.magnitude;

        m_HorizontalVelocity = VectorExtensions.RemoveComponentOnAxis(m_HorizontalVelocity, up);

        // A zero velocity skips the rotation update, so a stopped creature keeps its last facing.
        if (m_HorizontalVelocity.sqrMagnitude > 0.0f)
        {
            m_HorizontalVelocity = m_HorizontalVelocity.normalized * horiz_mag;

            // Update look vector
            transform.localRotation = Quaternion.LookRotation(m_HorizontalVelocity.normalized, m_Origin.normalized);
        }

        // Update world position
        transform.localPosition = m_Origin;
    }

    /// <summary>
    /// Casts along the creature's up from one unit above to one unit below, hitting layer 9 only. A
    /// miss leaves the previous ground height in place. It needs a parent transform to measure
    /// from.
    /// </summary>
    public void CheckGround()
    {
        Vector3 abovePos = transform.position + transform.up;
        Vector3 belowPos = transform.position - transform.up;
        RaycastHit info;
        if (Physics.Linecast(abovePos, belowPos, out info, 1 << 9))
        {
            m_GroundHeight = (info.point - transform.parent.position).magnitude;
        }
    }

    /// <summary>
    /// Clamps height to the higher of the ground and a point 0.03 below the ocean surface, applies
    /// gravity when above, and then adds a cosmetic offset that changes only the transform, not
    /// m_Origin.
    /// </summary>
    public void UpdateVerticality()
    {
        // Store local
        float normalheight = m_Origin.magnitude;

        // Check ocean
        float ocean_height = m_Planet.m_OceanHeight;

        // Collide with ground
        float target_height = Mathf.Max(m_GroundHeight, ocean_height - 0.03f);

        if (normalheight <= target_height)
        {
            // Compute how much velocity to impart to displacemnt in this frame to put
            // me back on the ground with 0 VSpeed after the frame
            float impact = Mathf.Sqrt(4.0f * m_Gravity * (target_height - normalheight)) * Time.deltaTime;
            normalheight = Science.Delt(normalheight, target_height, impact);
            m_VerticalSpeed = 0.0f;
        }
        else
        {
            // Basic Falling movement
            m_VerticalSpeed -= m_Gravity * Time.deltaTime;
            normalheight += m_VerticalSpeed * Time.deltaTime;

            // Landing snaps to the floor and zeroes the fall speed, so a large dt cannot carry the
            // creature below the ground.
            if (normalheight < target_height)
            {
                normalheight = target_height;
                m_VerticalSpeed = 0.0f;
            }
        }

        Vector3 up = m_Origin.normalized;
        m_Origin = up * normalheight;

        float speed_multiplier = m_HorizontalVelocity.magnitude / m_TopSpeed;
        if (speed_multiplier > 0)
        {
            // Any movement animates at least at half rate. For example, 0.2 of top speed still
            // bobs at 0.5.
            speed_multiplier = Mathf.Max(speed_multiplier, 0.5f);
        }

        // Motion Animation
        float motionOffset = 0.0f;
        switch (m_MotionType)
        {
            // Bobbing animation
            case MotionType.STANDING:
                m_MotionAngle += speed_multiplier * 10.0f * Time.deltaTime;
                // Walking bob uses only 0 to π, where the sine is never negative, so each cycle is
                // a hop. A creature that has stopped resets to 0 and rests flat.
                if (m_MotionAngle >= Mathf.PI)
                {
                    if (speed_multiplier == 0.0f)
                    {
                        m_MotionAngle = 0.0f; // Reset angle
                    }
                    else
                    {
                        m_MotionAngle = m_MotionAngle % Mathf.PI;
                    }
                }

                // Check for going into the water
                if (normalheight < ocean_height)
                {
                    // Crossing the ocean height switches the animation mode. The swimming case
                    // switches back, so the state follows the water line.
                    m_MotionType = MotionType.SWIMMING;
                }

                motionOffset = Mathf.Sin(m_MotionAngle) * 0.01f;
                break;

            // Swimming animation
            case MotionType.SWIMMING:
                m_MotionAngle += speed_multiplier * 9.0f * Time.deltaTime;
                if (m_MotionAngle >= Mathf.PI * 2.0f)
                {
                    m_MotionAngle = m_MotionAngle % (Mathf.PI * 2.0f);
                }

                // Check for going onto land
                if (normalheight > ocean_height)
                {
                    m_MotionType = MotionType.STANDING;
                }

                motionOffset = Mathf.Sin(m_MotionAngle) * 0.01f;
                break;

            // Jumping animation
            case MotionType.EXTERNALLY_DRIVEN:
                m_ExternalMotionParam += m_ExternalMotionSpeed * Time.deltaTime;
                m_ExternalMotionParam = Mathf.Min(1.0f, m_ExternalMotionParam);

                motionOffset = Mathf.Lerp(m_ExternalSourceHeight, m_ExternalTargetHeight, m_ExternalMotionParam);
                // t·(1−t)·0.25 adds an arc on top of the lerp that peaks at 0.0625 halfway through
                // and is zero at both ends.
                motionOffset += m_ExternalMotionParam * (1.0f - m_ExternalMotionParam) * 0.25f;

                // Only a jump ending at height 0 returns to standing. A jump to a raised height
                // stays externally driven until SetDestination brings it down.
                if (m_ExternalMotionParam >= 1.0f && m_ExternalTargetHeight == 0.0f)
                {
                    m_MotionType = MotionType.STANDING;
                }
                break;
        }

        // Apply new world position
        transform.localPosition = m_Origin + (up * motionOffset);

        // Water Ripples
        if (m_FxRipples != null)
        {
            if (normalheight < ocean_height)
            {
                ParticleSystem.EmissionModule emission_module = m_FxRipples.emission;

                emission_module.rateOverTime = Mathf.Lerp(0.5f, 2.0f, speed_multiplier);
                if (!m_FxRipples.isPlaying)
                {
                    m_FxRipples.Play();
                }

                // Places the ripple emitter at the water surface, offset from the creature's
                // displayed height.
                m_FxRipples.transform.localPosition = Science.UnitY * (ocean_height - (normalheight + motionOffset));
                if (m_Planet)
                {
                    // Keep them oriented in world space
                    if (m_FxRipples.main.customSimulationSpace != m_Planet.transform)
                    {
                        ParticleSystem.MainModule main_module = m_FxRipples.main;
                        main_module.customSimulationSpace = m_Planet.transform;
                    }
                }
            }
            else if (m_FxRipples.isPlaying)
            {
                m_FxRipples.Stop();
            }
        }
    }

    /// <summary>
    /// Approaches the target and swings when close enough on the surface. groupSize 0 skips the
    /// group logic.
    /// </summary>
    public void UpdateAttackBehavior(Vector3 groupPosition, float groupSize)
    {
        // A building's collision radius is added so the attack reach starts from its edge.
        float radius = 0.04f;
        Vector3 targetPos = m_Target.transform.localPosition;
        if (m_Target is Building)
        {
            radius += (m_Target as Building).m_Data.m_CollisionRadius;
        }
        else
        {
            // Don't get crazy close
            if (groupSize > 0.0f)
            {
                // Note: This creature must be part of a group to be knowledgable of the group size
                if (Vector3.Distance(targetPos, groupPosition) > groupSize)
                {
                    // Go closer
                    targetPos = groupPosition + (Random.onUnitSphere * groupSize * 0.75f);
                }
            }
        }

        // Get in range to do stuff
        SetDestination(targetPos, radius - 0.005f);

        // Try to attack if close enough
        Vector3 disp = m_Target.transform.localPosition - m_Origin;
        disp = Science.RemoveComponentOnAxis(disp, m_Origin.normalized);
        float dist = disp.magnitude;
        if (dist < radius && m_MeleeTimeout <= 0.0f)
        {
            // Check for possible counter attack
            Creature targetCreature = m_Target as Creature;
            if (targetCreature)
            {
                bool counter_attack = false;
                // If the target is also fighting this creature and is ready, there is a 50% chance
                // it strikes first instead.
                if (targetCreature.m_Target == this && targetCreature.m_MeleeTimeout <= 0.0f && Random.Range(0.0f, 1.0f) < 0.5f)
                {
                    counter_attack = true;
                }

                if (counter_attack)
                {
                    targetCreature.MeleeAttack(this);
                }
                else
                {
                    MeleeAttack(targetCreature);
                }
            }

            Building targetBuilding = m_Target as Building;
            if (targetBuilding)
            {
                MeleeAttack(targetBuilding);
            }
        }
    }

    /// <summary>
    /// Rolls 0.7 to 1.0 of base damage, with a 5% chance of double damage. A blow that would kill a
    /// creature is always raised to double. For example, base 0.1 with a roll of 0.85 gives 0.085
    /// and shows "8", while a crit shows "20".
    /// </summary>
    public void MeleeAttack(MonoBehaviour target)
    {
        if (m_FxMelee)
        {
            m_FxMelee.Play();
        }

        AudioController.PlayAudio(AudioController.e_SwordSwing);

        m_MeleeTimeout = m_MeleeTime;
        float damage = Random.Range(0.7f, 1.0f) * m_MeleeDamage;

        // Crit!
        float crit_damage = m_MeleeDamage * 2.0f;
        if (Random.Range(0.0f, 1.0f) <= 0.05f)
        {
            damage = crit_damage;
        }

        // Check for kill bonus
        if (target is Creature)
        {
            Creature creature = target as Creature;

            if (creature.m_Health <= damage)
            {
                damage = crit_damage;
            }

            (target as Creature).TakeDamage(damage, transform.localPosition);
        }
        else if (target is Building)
        {
            (target as Building).TakeDamage(damage, transform.localPosition);
        }

        // Display how hard we hit!
        Vector3 damage_pos = target.transform.localPosition + (target.transform.up * 0.05f);
        // The crit style is chosen by comparing with the double value, so it also covers
        // kill-bonus hits.
        UIPopUpText.Style style = (damage == crit_damage ? UIPopUpText.Style.DAMAGE_CRIT : UIPopUpText.Style.DAMAGE);
        Panel_InGame.ShowPopup(m_Planet.transform, damage_pos, ((int)(damage * 100.0f)).ToString(), style);
    }

    /// <summary>
    /// Starts a timed jump from source height to target height. UpdateVerticality advances it at
    /// 1/time per second.
    /// </summary>
    public void DoJump(float source_height, float target_height, float time)
    {
        m_MotionType = MotionType.EXTERNALLY_DRIVEN;
        m_ExternalMotionParam = 0.0f;
        m_ExternalMotionSpeed = 1.0f / time;
        m_ExternalSourceHeight = source_height;
        m_ExternalTargetHeight = target_height;
    }

    /// <summary>
    /// Measures at the current height, so a height difference from the destination never blocks
    /// arrival.
    /// </summary>
    public bool AtDestination()
    {
        // Compute elevated destination
        Vector3 targetDest = m_Destination.normalized * m_Origin.magnitude;
        float dist = Vector3.Distance(m_Origin, targetDest);
        return (dist <= m_DestTolerance);
    }

    /// <summary>
    /// For example, PEAB against TROLL is hostile, PEAB against PEAB is not, and anything against
    /// WILDLIFE is not.
    /// </summary>
    public static bool AreFactionsHostile(Faction a, Faction b)
    {
        // Wildlife is not hostile to anyone
        if (a == Faction.WILDLIFE || b == Faction.WILDLIFE)
        {
            return false;
        }

        // Everyone else is hostile to each other
        return (a != b);
    }

    public virtual void OnPress(bool isPressed)
    {
        // A press starts dragging only when drag debugging is allowed, but a release always stops
        // it.
        if (DebugController.CanDragCreatures || !isPressed)
        {
            m_DebugDragging = isPressed;
        }
        s_DebugDragger = (m_DebugDragging ? this : null);
    }

    public virtual void OnClick()
    {
        InfoCreature.Create(this);
    }

    public void OnHover(bool on)
    {
        if (on)
        {
            GameController.HighlightObject(gameObject);
        }
        else
        {
            GameController.UnHighlightObject(gameObject);
        }
    }

    /// <summary>
    /// Subtracts health without checking it. Death happens later in the update cycle when health is
    /// at or below zero.
    /// </summary>
    public void TakeDamage(float amount, Vector3 source)
    {
        m_Health -= amount;

        // Reset melee timeout - cause stunlock, but only if damaged (no heal stun)
        m_MeleeTimeout = Mathf.Max(m_MeleeTimeout, m_MeleeStunLockTime);

        // Calculate knock back
        Vector3 dmgDisp = transform.localPosition - source;
        dmgDisp = Science.RemoveComponentOnAxis(dmgDisp, transform.localPosition.normalized);
        if (dmgDisp.sqrMagnitude > 0.000001f)
        {
            // Each hit adds 0.05 of displacement away from the source along the surface, so
            // several quick hits stack into a larger shove.
            m_KnockbackDisp += dmgDisp.normalized * 0.05f;
        }

        Quaternion rot = Quaternion.LookRotation(dmgDisp, transform.localPosition.normalized);

        // Play Damage effect (blood, fire)
        EffectsController.PlayEffect("Combat Damage", transform.parent, transform.localPosition + (transform.up * 0.05f), rot);

        // Damage sounds
        AudioController.PlayAudio(AudioController.e_SwordImpact);
    }

    /// <summary>
    /// True when this creature is within 0.015 of either endpoint. Only the two endpoints are
    /// tested, not points between them.
    /// </summary>
    public bool CheckCollision(Vector3 old_pos, Vector3 new_pos)
    {
        const float MIN_DIST = 0.015f;

        // Distance too close to old position?
        if (Vector3.Distance(old_pos, transform.localPosition) < MIN_DIST)
        {
            return true;
        }

        // Distance too close to new position?
        if (Vector3.Distance(new_pos, transform.localPosition) < MIN_DIST)
        {
            return true;
        }

        return false;
    }

    protected virtual void Die()
    {
        if (m_Planet)
        {
            for (int i = 0; i < m_BodyParts.Count; i++)
            {
                Rigidbody part = m_BodyParts[i];
                if (part == null)
                {
                    continue;
                }

                // Parts go to the planet's parent, so they leave the planet's hierarchy before
                // this object is destroyed.
                part.transform.parent = transform.parent.parent;

                // Enable physics
                part.isKinematic = false;
                part.detectCollisions = true;

                // Apply some force
                part.AddForce(m_KnockbackDisp * 100.0f + Random.onUnitSphere * 10.0f);
                part.AddTorque(Random.onUnitSphere * 10.0f);

                m_Planet.AddLoosePart(part);
            }
        }

        // Play snd
        if (m_Health > 0.0f)
        {
            AudioController.PlayAudio(m_AudioID_QuietDeath);
        }
        else
        {
            AudioController.PlayAudio(m_AudioID_ViolentDeath);
        }

        Destroy(gameObject);
    }

    public virtual void Save(SavePropertyBlock pb)
    {
        // The data block is identified only by its name hash, which Load passes to
        // Data.GetCreature.
        pb.SaveInt("DataHash", m_Data.m_Name.GetHashCode());
        pb.SaveQuaternion("Rotation", transform.localRotation);
        pb.SaveVector("Position", m_Origin);
        pb.SaveFloat("Health", m_Health);
    }

    /// <summary>
    /// Returns null when no creature data matches the saved hash. Otherwise it respawns at the
    /// saved origin and then overwrites the full health set by SpawnFromDataType with the saved
    /// value.
    /// </summary>
    public static Creature Load(PlanetManager pm, SavePropertyBlock pb)
    {
        int dataID = pb.LoadInt("DataHash");
        CreatureData cd = Data.GetCreature(dataID);
        if (cd == null)
        {
            return null;
        }
        Vector3 pos = pb.LoadVector("Position");
        Creature obj = SpawnFromDataType(cd, pm, pos);
        obj.transform.localRotation = pb.LoadQuat("Rotation");
        obj.m_Health = pb.LoadFloat("Health");
        return obj;
    }

    public virtual void PostLoadInit(SavePropertyBlock pb)
    {
    }
}
