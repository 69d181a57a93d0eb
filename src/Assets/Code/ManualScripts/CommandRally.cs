/*
 * Rally marker. Once erect, it sets the planet's rally point to its own position each frame. After
 * all peabs are within its working radius, it counts down m_RallyTimer and then destructs, which
 * clears the rally point. Placing one destructs the other rally markers.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandRally : CommandBuilding {

    public float m_RallyTimer;

    public override void Update() {
        base.Update();

        State state = (State)m_State.Index;

        switch (state) {
            case State.ERECT:
                m_Planet.SetRallyPoint(transform.localPosition);

                // The timer runs only while everyone is inside and is not reset when someone
                // leaves; if m_RallyTimer is 0, the marker ends on the first frame all are
                // present.
                if (AllPeabsPresent()) {
                    m_RallyTimer -= Time.deltaTime;
                    if (m_RallyTimer <= 0) {
                        Destruct();
                    }
                }
                break;
        }
	}

    public override void FinalizePlacement(bool skipBuilding = false) {
        base.FinalizePlacement(skipBuilding);

        if (!m_Planet) {
            return;
        }

        // destruct other rally command buildings
        List<Building> buildings = m_Planet.GetBuildings();
        for (int i = 0; i < buildings.Count; i++) {
            CommandRally rall = buildings[i] as CommandRally;
            if (rall == null || rall == this) {
                continue;
            }
            rall.Destruct();
        }

        m_Planet.SetRallyPoint(transform.localPosition);
    }

    public override void ShowInfo() {
        InfoCommand.Create(this);
    }

    public override void Destruct() {
        if (m_Planet) {
            m_Planet.ClearRallyPoint();
        }

        base.Destruct();
    }

    private bool AllPeabsPresent() {
        if (!m_Planet) {
            return false;
        }

        List<Peab> peabs = m_Planet.GetPeabs();

        // Null peabs are skipped. An empty list counts as all present, and a single peab outside
        // the radius returns false.
        for (int i = 0; i < peabs.Count; i++) {
            Peab peab = peabs[i];
            if (!peab) {
                continue;
            }

            if (Vector3.Distance(peab.transform.localPosition, transform.localPosition) > m_Data.m_WorkingRadius) {
                return false;
            }
        }

        return true;
    }
}
