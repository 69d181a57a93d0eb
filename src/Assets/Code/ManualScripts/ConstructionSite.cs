/*
 * Building that takes the place of a product building while the product is erected or demolished;
 * the product's state drives it. While the product is ERECTING, the site stocks the product's
 * requirements and runs a BUILD job whose callbacks raise m_ConstructionProgress to 1, after which
 * the product is activated and finalized. While DESTRUCTING, the job lowers progress to 0, then
 * the product is hidden and its requirements are refilled into the inventory. The site is removed
 * and the product destroyed once ManageStockingInventory reports finished. The site destroys its
 * guide object along with itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionSite : Building {

    public Building m_Product;
    public ConstructionGuide m_Guide;

    public List<Job> m_CollectJobs;

    public Job m_ConstructJob;

    public float m_ConstructionProgress;

    public static ConstructionSite CreateForBuilding(Building product, ConstructionGuide guide) {
        // InitForBuilding copies the planet and transform from the product, so the product must
        // already be placed.
        ConstructionSite site = SpawnFromDataType(Data.GetBuilding("ConstructionSite")) as ConstructionSite;

        site.InitForBuilding(product);

        site.m_IgnoreClickTimer = 0.5f;
        site.m_Guide = guide;

        return site;
    }

    public void InitForBuilding(Building product) {
        m_Planet = product.m_Planet;

        m_Product = product;

        m_CollectJobs = new List<Job>();

        // The site itself is always ERECT; whether it builds or demolishes is read from the
        // product's state in Update.
        m_State.Index = (int)State.ERECT;

        // If we're using this construction site for removal, 
        // it must be fully constructed at start and resources must be globbed away for use
        // rather than indiscriminately disappearing
        if (product.m_State.Index == (int)State.DESTRUCTING) {
            m_ConstructionProgress = 1;

            m_Inventory.TopOff(product.m_Data.m_Requirements);
        }
        else {
            m_ConstructionProgress = 0;
        }

        m_Planet.RegisterBuilding(this);

        // m_Data switches to the ConstructionSite data here, while the product's data still
        // supplies the collision radius and stock targets below.
        m_Data = Data.GetBuilding("ConstructionSite");

        m_OccupiedFaceIndices = product.m_OccupiedFaceIndices;

        transform.parent = product.transform.parent;
        transform.localPosition = product.transform.localPosition;
        transform.localRotation = product.transform.localRotation;

        m_CollisionRadius = product.m_Data.m_CollisionRadius;

        m_KeepStocked = product.m_Data.m_Requirements;
    }

    public override void Update() {
        base.Update();

        if (m_Product == null) {
            return;
        }

        if (m_Product.m_State.Index == (int) State.ERECTING) {
            UpdateErection();
        }
        else if (m_Product.m_State.Index == (int) State.DESTRUCTING) {
            UpdateDestruction();
        }
    }

    public override void Destruct() {
        if (m_Product) {
            m_Product.Destruct();
            m_Product = null;
        }

        // spew out resources to simulate destruction
        Vector3 offset = transform.localPosition + transform.localPosition.normalized * .05f;

        m_Inventory.Spew(m_Planet, offset);

        RemoveSelf();
    }

    public void UpdateErection() {
        BuildingData data = m_Product.m_Data;

        bool neverDelivered = m_Jobs.Count == 0;
        // A BUILD job is created only while work remains, m_Jobs is empty and no job has been made
        // yet; its callbacks below feed m_ConstructionProgress.
        if (m_ConstructionProgress < 1f && neverDelivered && !m_ConstructJob) {
            m_ConstructJob = m_Planet.CreateJob(gameObject, Job.Type.BUILD, m_Product.m_Data.m_BuildTime);

            m_ConstructJob.m_OnProgress = ProgressConstruction;
            m_ConstructJob.m_OnComplete = CompleteConstruction;
        }

        if (m_ConstructionProgress >= 1f) {
            // The site's stored resources are logged as consumed under its name hash. Unity's
            // Destroy takes effect at the end of the frame, so the product lines after RemoveSelf
            // still run.
            m_Planet.LogConsumption(m_Inventory.m_Resources, GlobalYieldTally.Source.BUILDING, m_Data.m_NameHash);

            RemoveSelf();

            m_Product.gameObject.SetActive(true);
            m_Product.FinalizeConstruction();
        }
    }


    public void UpdateDestruction() {
        if (m_ConstructionProgress > 0f && !m_ConstructJob) {
            m_ConstructJob = m_Planet.CreateJob(gameObject, Job.Type.BUILD, m_Product.m_Data.m_BuildTime);

            m_ConstructJob.m_OnProgress = ProgressDestruction;
            m_ConstructJob.m_OnComplete = CompleteDestruction;
        }

        // CompleteDestruction sets progress to exactly 0, and this equality check depends on that.
        if (m_ConstructionProgress == 0f) {
            bool finished = ManageStockingInventory(null);
            if (finished) {
                RemoveSelf();
                Destroy(m_Product.gameObject);
            }
        }
    }

    public override void CompleteDelivery(ResourceCube rc) {
        base.CompleteDelivery(rc);

        rc.m_DeleteOnLerpComplete = false;
    }

    public void ProgressConstruction(float perc) {
        m_ConstructionProgress += perc;
    }

    public void CompleteConstruction(Job job) {
        m_ConstructionProgress = 1f;
    }

    public void ProgressDestruction(float perc) {
        m_ConstructionProgress -= perc;
    }

    public void CompleteDestruction(Job job) {
        m_ConstructionProgress = 0f;

        m_Product.gameObject.SetActive(false);

        // The product is only hidden here; its object is destroyed in UpdateDestruction once
        // stocking finishes.
        m_Inventory.TopOff(m_Product.m_Data.m_Requirements);
    }

    public override void ShowInfo() {
        InfoBuilding.Create<InfoConstructionSite>(this, "Construction Site");
    }

    public void CancelOrder() {
        // Changing the product's state switches which of UpdateErection and UpdateDestruction the
        // next Update calls; both methods do nothing in other states.
        if (m_Product.m_State.Index == (int) State.ERECTING) {
            m_Product.m_State.Index = (int) State.DESTRUCTING;
        }
    }

    public void ReinstateOrder() {
        if (m_Product.m_State.Index == (int) State.DESTRUCTING) {
            m_Product.m_State.Index = (int) State.ERECTING;
        }
    }

    public float GetProgress() {
        BuildingData data = m_Product.m_Data;

        float req = m_Inventory.PercentForRequirements(data.m_Requirements);
        float prog = m_ConstructionProgress;

        // This averages delivered materials and work done: 50% of requirements with progress 0.2
        // gives (0.5 + 0.2) * 0.5 = 0.35.
        return (req + prog) * .5f;
    }

    public bool IsErecting() {
        return m_Product.m_State.Index == (int) State.ERECTING;
    }

    private void RemoveSelf() {
        if (m_Guide) {
            Destroy(m_Guide.gameObject);
        }

        Destroy(gameObject);
    }

    public override void Save(SavePropertyBlock pb) {
        base.Save(pb);

        pb.SaveInt("Product", m_Planet.GetIndexOfBuilding(m_Product));
        pb.SaveFloat("ConstructionProgress", m_ConstructionProgress);
    }

    public override void PostLoadInit(SavePropertyBlock pb) {
        base.PostLoadInit(pb);

        Building prod = m_Planet.GetBuildingByIndex(pb.LoadInt("Product"));

        // InitForBuilding resets progress and may refill the inventory, so the saved inventory and
        // progress are loaded after it to take precedence.
        InitForBuilding(prod);

        pb.LoadInventory("Inventory", ref m_Inventory);
        m_ConstructionProgress = pb.LoadFloat("ConstructionProgress");
    }
}
