/*
 * While erect, the house drains m_Energized from 1 toward 0 at a rate set by the weather and
 * scaled by occupancy. Whenever m_Energized reaches 0, it takes one ENERGY from its inventory to
 * refill to 1. It keeps c_OccupancyCapacity units of ENERGY stocked.
 */
using System.Collections.Generic;
using UnityEngine;

public class House : Building {
    public int m_Occupancy;

    private float m_Energized;

    private float m_EnergyConsumptionNormal;
    private float m_EnergyConsumptionExtreme;

	public void Start () {
        OnTweaked();
	}

    public bool IsEnergized() {
        return m_Energized > 0;
    }

    public void OnTweaked() {
        TweakGroup tweaks = Tweak.GetGroup("Misc");
        tweaks.Listen(gameObject, "OnTweaked");

        m_EnergyConsumptionNormal = (float) tweaks["House Energy Consumption - Normal"];
        m_EnergyConsumptionExtreme = (float) tweaks["House Energy Consumption - Extreme Weather"];
    }

    public override void ShowInfo() {
        InfoBuilding.Create<InfoHouse>(this, "House");
    }

    public override void Update() {
        base.Update();

        if (m_State.Index == (int)State.ERECT) {
            bool extreme = m_Planet.IsIntemperateSeason();
            float rate = extreme ? m_EnergyConsumptionExtreme : m_EnergyConsumptionNormal;

            // A house at half of c_OccupancyCapacity drains at half the tweak rate, and an empty
            // house does not drain at all.
            rate *= m_Occupancy / (float)HabitationManager.c_OccupancyCapacity;

            m_Energized = Science.Delt(m_Energized, 0f, Time.deltaTime * rate / GameController.RealSecondsPerGameYear);

            // Remove must report 1 unit taken, so with no ENERGY in stock the house stays
            // unenergized and nothing is logged.
            if (m_Energized <= 0 && m_Inventory.Remove(Resource.ENERGY, 1) == 1) {
                m_Energized = 1f;

                m_Planet.LogConsumption(Resource.ENERGY, 1, GlobalYieldTally.Source.BUILDING, m_Data.m_NameHash);
            }
        }
    }

    public override void UpdateStockingList() {
        m_KeepStocked = new List<ResourceCount> () {
            new ResourceCount(Resource.ENERGY, HabitationManager.c_OccupancyCapacity)
        };
    }
}
