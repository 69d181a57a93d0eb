/*
 * Marks every planet job whose target lies within the working radius as prioritized. Placing one
 * destructs any other prioritize marker on the planet. Once erect, it removes itself when no
 * prioritized job is left, and its demolition clears the flag on every job on the planet.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandPrioritize : CommandBuilding {

    public List<Job> m_PrioritizedJobs;

    public override void Update() {
        base.Update();

        State state = (State)m_State.Index;

        switch (state) {
            case State.ERECT:
                // This is checked every frame, so finishing the last prioritized job ends the
                // order automatically.
                if (!PrioritizedJobsExist()) {
                    Destruct();
                }
                break;
        }

	}

    public override void FinalizePlacement(bool skipBuilding = false) {
        base.FinalizePlacement(skipBuilding);

        if (!m_Planet) {
            return;
        }

        // destruct other prioritize command buildings
        List<Building> buildings = m_Planet.GetBuildings();
        for (int i = 0; i < buildings.Count; i++) {
            CommandPrioritize prio = buildings[i] as CommandPrioritize;
            if (prio == null || prio == this) {
                continue;
            }
            prio.Destruct();
        }

        PrioritizeInRadius();
    }

    public override void ShowInfo() {
        InfoCommand.Create(this);
    }

    public override void Destruct() {
        base.Destruct();

        // This clears the flag on all jobs of the planet, not only those in range.
        ClearAllPriorities();
    }

    private void ClearAllPriorities() {
        if (!m_Planet) {
            return;
        }

        List<Job> jobs = m_Planet.GetJobs();

        for (int i = 0; i < jobs.Count; i++) {
            Job job = jobs[i];
            if (!job) {
                continue;
            }


            job.m_Prioritized = false;
        }
    }

    private void PrioritizeInRadius() {
        if (!m_Planet) {
            return;
        }

        List<Job> jobs = m_Planet.GetJobs();

        for (int i = 0; i < jobs.Count; i++) {
            Job job = jobs[i];
            if (!job || !job.m_Target) {
                continue;
            }

            float dist = Vector3.Distance(transform.localPosition, job.m_Target.transform.localPosition);

            // Jobs outside the radius are set to false, so earlier priorities are overwritten
            // rather than added to.
            job.m_Prioritized = dist < m_Data.m_WorkingRadius;
        }
    }

    private bool PrioritizedJobsExist() {
        if (!m_Planet) {
            return false;
        }

        List<Job> jobs = m_Planet.GetJobs();

        for (int i = 0; i < jobs.Count; i++) {
            Job job = jobs[i];
            // Jobs without a target are ignored, so a flag left on a targetless job does not keep
            // the marker alive.
            if (!job || !job.m_Target) {
                continue;
            }

            if (job.m_Prioritized) {
                return true;
            }
        }

        return false;
    }
}
