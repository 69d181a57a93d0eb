/*
 * Harvest order marker for the resource type in m_HarvestType. While being placed, it highlights
 * each world object of that type inside the working radius; once erect, it flags those objects for
 * harvesting every frame. If nothing of that type is in range once erect, it removes itself. On
 * demolition it unflags the objects in range before the base teardown.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandHarvest : CommandBuilding {

    public Resource m_HarvestType;

    public override void Update() {
        base.Update();

        // Highlights are cleared and rebuilt from scratch each placement frame, so they follow the
        // marker as it moves.
        switch ((State)m_State.Index) {
            case State.PLACEMENT:
                if (m_Planet) {
                    List<WorldObject> objects = m_Planet.GetWorldObjects();
                    List<GameObject> hilights = new List<GameObject>();

                    for (int i = 0; i < objects.Count; i++) {
                        WorldObject obj = objects[i];

                        if (obj.m_Data.MainResource() != m_HarvestType) {
                            continue;
                        }

                        float dist = Vector3.Distance(transform.localPosition, obj.transform.localPosition);
                        if (dist < m_Data.m_WorkingRadius) {
                            hilights.Add(obj.gameObject);
                        }
                    }

                    GameController.ClearHighlights();
                    GameController.HilightObjects(hilights);
                }
                break;

            case State.ERECT:
                UpdateHarvesting();
                break;
        }
	}

    public void UpdateHarvesting() {
        if (!m_Planet) {
            return;
        }

        List<WorldObject> objects = m_Planet.GetWorldObjects();

        bool harvesting = false;

        for (int i = 0; i < objects.Count; i++) {
            WorldObject obj = objects[i];

            if (obj.m_Data.MainResource() != m_HarvestType) {
                continue;
            }

            float dist = Vector3.Distance(transform.localPosition, obj.transform.localPosition);
            if (dist < m_Data.m_WorkingRadius) {
                // Flagging repeats every frame, so objects of the type that appear in range later
                // are picked up too.
                obj.SetNeedsHarvesting(true);

                harvesting = true;
            }
        }

        if (!harvesting) {
            // Turns out there is nothing here that can be harvested, so just destroy this building.
            Destroy(gameObject);
            Destroy(m_Ring);
        }
    }

    public override void FinalizePlacement(bool skipBuilding = false) {
        base.FinalizePlacement(skipBuilding);

        GameController.ClearHighlights();
    }

    public override void ShowInfo() {
        InfoCommand.Create(this);
    }

    public override void Destruct() {
        // Unflagging uses the same type and radius test as UpdateHarvesting, so it releases the
        // objects currently in range.
        CancelOrder();

        base.Destruct();
    }

    public void CancelOrder() {
        List<WorldObject> objects = m_Planet.GetWorldObjects();

        for (int i = 0; i < objects.Count; i++) {
            WorldObject obj = objects[i];
            // Objects whose game object has already been destroyed are skipped.
            if (!obj.gameObject || obj.m_Data.MainResource() != m_HarvestType) {
                continue;
            }

            float dist = Vector3.Distance(transform.localPosition, obj.transform.localPosition);
            if (dist < m_Data.m_WorkingRadius) {
                obj.SetNeedsHarvesting(false);
            }
        }
    }
}
