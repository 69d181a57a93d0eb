/*
 * Trash dump. Once built, its footprint faces become worked faces and its occupied tiles are
 * cleared. While erect it shows a dirt decal. It keeps a fixed stock target of 500 TRASH, which is
 * reapplied after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dump : Building {

    public Material m_DirtMat;

    private GameObject m_Dirt;
    private Renderer m_DirtRenderer;

    public override void FinalizeConstruction() {
        base.FinalizeConstruction();

        // Order matters: the occupied array is taken as the worked faces before the occupied tiles
        // are cleared.
        m_WorkedFaceIndices = m_OccupiedFaceIndices;
        ClearOccupiedTiles();
    }

	public override void Update () {
        base.Update();

        if (m_State.Index == (int)State.ERECT) {
            ManagerDirtDecal(ref m_Dirt, m_DirtMat, ref m_DirtRenderer);
        }

        for (int i = 0; i < m_Jobs.Count; i++) {
            Job job = m_Jobs[i];
            if (job.m_Type == Job.Type.DELIVER) {
                job.m_Building = null;
            }
        }
	}

    public override void UpdateStockingList() {
        m_KeepStocked = new List<ResourceCount>();
        m_KeepStocked.Add(new ResourceCount(Resource.TRASH, 500));
    }

    public override void Destruct() {
        base.Destruct();

        if (m_Dirt) {
            GameObject.Destroy(m_Dirt);
            m_Dirt = null;
        }
    }

    public override float GetClickRadius() {
        return m_Data.m_WorkingRadius;
    }

    public override void Save(SavePropertyBlock pb) {
        base.Save(pb);
    }

    public override void LoadInternal(SavePropertyBlock pb) {
        base.LoadInternal(pb);

        // This runs after base.LoadInternal, so the fixed TRASH target overrides any target set by
        // the base load.
        m_KeepStocked = new List<ResourceCount>();
        m_KeepStocked.Add(new ResourceCount(Resource.TRASH, 500));
    }
}
