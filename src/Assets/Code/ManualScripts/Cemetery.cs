/*
 * Cemetery is a building whose construction clears everything within its working radius. While
 * erect it shows a dirt decal, which it removes on demolition, and clicks anywhere inside that
 * radius select it.
 */
using UnityEngine;

public class Cemetery : Building {

    public Material m_DirtMat;

    private GameObject m_Dirt;
    private Renderer m_DirtRenderer;

    public override void FinalizeConstruction() {
        base.FinalizeConstruction();
        ClearRadius(m_Data.m_WorkingRadius);
    }

	public override void Update () {
        base.Update();

        // The decal is managed only in the ERECT state, so none appears during placement or
        // building.
        if (m_State.Index == (int)State.ERECT) {
            ManagerDirtDecal(ref m_Dirt, m_DirtMat, ref m_DirtRenderer);
        }
	}

    public override void UpdateRecipes() {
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
    }
}
