/*
 * A building that acts as storage. It turns off stock management when it starts. It opens an
 * InfoStorage panel. Finishing construction raises its inventory cap to 500. While ERECT, it stays
 * flagged as storage and keeps its inventory size managed each frame.
 */
using UnityEngine;

public class Storage : Building
{
    public void Start()
    {
        m_ManageStocking = false;
    }

    public override void ShowInfo()
    {
        InfoBuilding.Create<InfoStorage>(this, "Storage");
    }

    public override void FinalizeConstruction()
    {
        base.FinalizeConstruction();

        m_Inventory.m_MaxSize = 500;
        m_TreatAsStorage = true;
    }

    public override void Update()
    {
        base.Update();

        switch ((State)m_State.Index)
        {
            case State.ERECT:
            {
                m_TreatAsStorage = true;
                m_Inventory.ManageSize();
                break;
            }
        }
    }
}
