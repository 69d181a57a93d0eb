/*
 * Defensive building that fires arrows at TROLL creatures while it has energy. It burns
 * m_EnergyLevel down over time, refills it from all ENERGY in its inventory once it drops to the
 * request threshold, and asks for a stock of Energy Request Size units. Range, firing and energy
 * settings come from the "Building - Fort" tweak group and are read in OnTweaked, which registers
 * itself as that group's listener. The energy level is saved and restored on load.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fort : Building {

    private float m_RangedTime;
    private float m_RangedTimer;
    private float m_RangedDamage;
    private float m_RangedSpeed;
    private float m_RangedGravity;
    private float m_RangedRadius;

    private float m_EnergyBurnRate;
    private float m_EnergyRequestThreshold;

    private float m_EnergyLevel;

	public void Awake () {
        OnTweaked();
	}

    public void OnTweaked() {
        TweakGroup tweaks = Tweak.GetGroup("Building - Fort");
        tweaks.Listen(gameObject, "OnTweaked");

        m_RangedRadius = (float) tweaks["Max Range"];
        m_RangedTime = (float) tweaks["Refire Time"];
        m_RangedSpeed = (float) tweaks["Shot Speed"];
        m_RangedGravity = (float) tweaks["Shot Gravity"];
        m_RangedDamage = (float) tweaks["Shot Damage"];

        m_EnergyBurnRate = (float) tweaks["Energy Burn Rate"];

        int energyRequestSize = (int) tweaks["Energy Request Size"];
        m_EnergyRequestThreshold = (float) tweaks["Energy Request Threshold"];

        // The stock target is rebuilt so a changed request size takes effect.
        UpdateStockingList();
    }

    public override void Update() {
        base.Update();

        if (IsErect()) {
            if (m_EnergyLevel > 0f) {
                UpdateFiring();
            }

            if (m_EnergyLevel <= m_EnergyRequestThreshold) {
                // The whole ENERGY count is moved into the level at once; with none in stock this
                // adds 0 and logs a consumption of 0.
                int consumed = m_Inventory.GetCountForType(Resource.ENERGY);

                m_EnergyLevel += consumed;

                m_Planet.LogConsumption(Resource.ENERGY, consumed, GlobalYieldTally.Source.BUILDING, m_Data.m_NameHash);
                m_Inventory.Remove(Resource.ENERGY, consumed);
            }

            // The step is deltaTime divided by game-year seconds times the burn rate, so a larger
            // Energy Burn Rate slows the drain.
            m_EnergyLevel = Science.Delt(m_EnergyLevel, 0f, Time.deltaTime / (GameController.RealSecondsPerGameYear * m_EnergyBurnRate));
        }
    }

    public override void UpdateStockingList() {
        TweakGroup tweaks = Tweak.GetGroup("Building - Fort");
        int energyRequestSize = (int)tweaks["Energy Request Size"];

        m_KeepStocked = new List<ResourceCount>(){
            new ResourceCount(Resource.ENERGY, energyRequestSize),
        };
    }

    public void UpdateFiring() {
        m_RangedTimer -= Time.deltaTime;

        // After each attempt, hit or not, the timer restarts at Refire Time, so an empty range
        // still waits a full interval before the next check.
        if (m_RangedTimer <= 0) {
            Creature c = FindTarget();
            if (c) {
                Arrow.Create(m_Planet, transform.localPosition + transform.up*.3f, Creature.Faction.PEAB, c, m_RangedDamage, m_RangedSpeed, m_RangedGravity);
            }
            m_RangedTimer = m_RangedTime;
        }
    }

    public Creature FindTarget() {
        List<Creature> creatures = m_Planet.GetAllCreatures();

        // Starting bestDist at the range limits targets to trolls closer than Max Range.
        float bestDist = m_RangedRadius;
        Creature best = null;

        for (int i = 0; i < creatures.Count; i++) {
            Creature creature = creatures[i];

            if (creature.m_Faction != Creature.Faction.TROLL) {
                continue;
            }

            float dist = Vector3.Distance(creature.transform.localPosition, transform.localPosition);
            if (dist < bestDist) {
                // If this is not our first "best," 50% chance to skip.
                if (best != null && Random.Range(0f, 1f) < .5f) {
                    continue;
                }

                bestDist = dist;
                best = creature;
            }
        }

        // Returns null when no troll is in range; because of the random skip, the chosen troll is
        // not always the nearest.
        return best;
    }

    public override void Save(SavePropertyBlock pb) {
        base.Save(pb);

        pb.SaveFloat("Energy Level", m_EnergyLevel);
    }

    public override void PostLoadInit(SavePropertyBlock pb) {
        base.PostLoadInit(pb);

        m_EnergyLevel = pb.LoadFloat("Energy Level");
    }

}
