/*
 * A crop slot owned by a Farm. While its plant art is showing, Update grows and scales it during
 * the crop's growing season and requests a harvest when the farm is gone, the crop type changed or
 * growth is done. While no art is showing, it requests planting in the planting season. The plant
 * job calls back into Plant, and FinishHarvest pays out and removes the art, which returns the
 * slot to the planting path. Save and PostLoadInit persist growth, dither level, farm index and
 * crop hash.
 */
using UnityEngine;

public class FarmObject : WorldObject
{
    public int m_DitherLevel;
    public Farm m_Owner;
    public float m_Growth;

    public int m_Elevation;
    public bool m_Planted;

    public WorldObjectData m_VisualData = null;

    public Job m_PlantJob = null;
    
    public float m_Randomizer;

    public FarmObject() 
    {
    }


    public override void Start()
    {
        base.Start();

        // Fixed per object for its lifetime and used to vary the withering window between plots.
        m_Randomizer = Random.Range(0.0f, 1.0f);
    }

    public override void Update()
    {
        bool harvestNow = false;
        bool plantNow = false;

        Profession p = Profession.NONE;
        if (m_Owner != null && m_Owner.IsErect())
        {
            p = m_Owner.m_Data.m_Profession;
        }

        if (m_BaseArt && m_BaseArt.activeSelf)
        {
            UpdateWobble();

            // When the seasonal schedule reports a change, the wobble offsets get a random nudge
            // of up to m_WobbleMax on each axis.
            if(SeasonalSchedule.UpdateList(m_SeasonalSchedule, GameController.GetSeasonValue() + m_SeasonOffset))
            {
                m_WobbleOffsets.x += m_WobbleMax * Random.Range(-1.0f, 1.0f);
                m_WobbleOffsets.y += m_WobbleMax * Random.Range(-1.0f, 1.0f);
            }

            if (m_Harvested)
            {
                m_HarvestAnimInterp += Mathf.Min(1.0f, Time.deltaTime * m_HarvestAnimSpeed);

                // Cubing the progress eases the tilt in slowly: progress 0.5 gives blend 0.125,
                // and only progress 1 reaches the blend of 1 that triggers FinishHarvest.
                float blend = Mathf.Pow(m_HarvestAnimInterp, 3.0f);
                transform.localRotation = m_BaseRotation;
                transform.localRotation *= Quaternion.Slerp(Quaternion.identity, m_TempHarvestQuat, blend);
                if (blend >= 1.0f)
                {
                    FinishHarvest();
                }
            }

            if (m_Owner == null || !m_Owner.IsErect())
            {
                harvestNow = true;
            }
            else 
            {
                if (m_VisualData != m_Owner.GetFarmDataType())
                {
                    harvestNow = true;
                }

                if (m_Growth >= m_VisualData.m_TimeToGrow)
                {
                    harvestNow = true;
                }

                if (GameController.CheckSeason(m_VisualData.m_GrowingSeasonCenter, m_VisualData.m_GrowingSeasonRange)) 
                {
                    // Growth is counted in game years: with 600 real seconds per game year, a
                    // minute of growing season adds 0.1.
                    m_Growth += Time.deltaTime / GameController.RealSecondsPerGameYear;
                }

                // The withering range is scaled by m_Randomizer, so a plot with 0.5 has half the
                // window of one with 1.0; hiding the art sends the plot to the planting branch on
                // the next frame.
                if (m_BaseArt && GameController.CheckSeason(m_VisualData.m_WitheringSeasonCenter, m_VisualData.m_WitheringSeasonRange * m_Randomizer))
                {
                    m_BaseArt.SetActive(false);
                }

                // Scale runs from 0.2 at planting to 1.0 at full growth; for example, half grown
                // gives 0.6.
                transform.localScale = Science.OneVec * Mathf.Lerp(0.2f, 1.0f, Mathf.Min(m_Growth / m_VisualData.m_TimeToGrow, 1.0f));
            }
        }
        else
        {
            if(m_Owner == null)
            {
                Destroy(gameObject);
                return;
            }
            
            if (m_Owner.IsErect())
            {
                WorldObjectData plantData = m_Owner.GetFarmDataType();
                // A plot is planted only if its dither level reaches the crop's threshold.
                if (plantData != null && m_DitherLevel >= plantData.m_DitherLevel && GameController.CheckSeason(plantData.m_PlantingSeasonCenter, plantData.m_PlantingSeasonRange))
                {
                    plantNow = true;
                }
                else 
                {
                    plantNow = false;
                }
            }
        }

        SetNeedsHarvesting(harvestNow);
        SetNeedsPlanting(plantNow);

        // Keeps the harvest job pointed at the farm, or at null once the farm is no longer erect.
        if(m_HarvestJob)
        {
            m_HarvestJob.m_Building = GetRelatedFarm();
        }
    }

    public override void Save(SavePropertyBlock pb)
    {
        base.Save(pb);
        pb.SaveFloat("Growth", m_Growth);
        pb.SaveInt("FarmIndex", m_Planet.GetSaveIndex(m_Owner));
        pb.SaveInt("Dither", m_DitherLevel);
        // A missing crop type is saved as 0.
        pb.SaveInt("WOData", (m_VisualData != null) ? (m_VisualData.m_NameHash) : 0);
    }


    public override void PostLoadInit(SavePropertyBlock pb)
    {
        base.PostLoadInit(pb);
        m_Growth = pb.LoadFloat("Growth");
        m_DitherLevel = pb.LoadInt("Dither");
        int farmId = pb.LoadInt("FarmIndex");
        int woDataId = pb.LoadInt("WOData");
        m_VisualData = Data.GetWorldObject(woDataId);
        m_Owner = m_Planet.GetBuildingBySaveIndex(farmId) as Farm;
        Farm farm = m_Owner;
        if (farm)
        {
            farm.AddFarmObject(this);
        }

        // Art is rebuilt only for slots that had grown; the others load bare and are handled by
        // the planting branch in Update.
        if (m_VisualData != null && m_Growth > 0.0f)
        {
            CreateBaseArt();
            transform.localScale = Science.OneVec * Mathf.Lerp(0.2f, 1.0f, Mathf.Min(m_Growth / m_VisualData.m_TimeToGrow, 1.0f));
        }
    }

    #region Jobs

    public void SetNeedsPlanting(bool on)
    {
        // Creates at most one job; turning it off marks the job inactive and drops the reference,
        // so a later call can create a new one.
        if (on && !m_PlantJob)
        {
            m_PlantJob = m_Planet.CreateJob(gameObject, Job.Type.PLANT, 0.1f);
            m_PlantJob.m_Profession = Profession.FARM;
            m_PlantJob.m_Building = GetRelatedFarm();
            m_PlantJob.m_OnComplete = Plant;
        }
        else if (!on && m_PlantJob)
        {
            m_PlantJob.m_Active = false;
            m_PlantJob = null;
        }
    }

    #endregion

    public Farm GetRelatedFarm()
    {
        if (m_Owner != null && m_Owner.IsErect())
        {
            return m_Owner;
        }

        return null;
    }

    public void Plant(Job job)
    {
        if(!m_Owner)
        {
            return;
        }

        WorldObjectData data = m_Owner.GetFarmDataType();
        if (m_VisualData != data)
        {
            if (m_BaseArt)
            {
                Destroy(m_BaseArt);
            }
            
            m_VisualData = data;
        }

        if(!m_BaseArt)
        {
            CreateBaseArt();
        }

        // Starts at zero scale; the next Update with an erect farm applies the 0.2 minimum.
        transform.localScale = Vector3.zero;
        m_BaseArt.SetActive(true);
        m_Harvested = false;
        m_Growth = 0.0f;
    }

    void CreateBaseArt()
    {
        // The seasonal schedule is rebuilt from the renderers found under this object after the
        // art is created.
        m_BaseArt = WorldObject.CreateBaseArtForDataType(m_VisualData, gameObject.transform);
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        m_SeasonalSchedule = SeasonalSchedule.CreateList(renderers);
    }

    public float GetRelativeGrowth()
    {
        if(m_VisualData == null || m_BaseArt == null || !m_BaseArt.activeSelf)
        {
            return 0.0f;
        }

        return Mathf.Clamp01(m_Growth / m_VisualData.m_TimeToGrow);
    }

    public override void FinishHarvest()
    {
        // Resources are paid only at 90% growth or more: with m_TimeToGrow 1.0, growth 0.85 yields
        // nothing but still clears the plot.
        if (m_Growth >= 0.9f * m_VisualData.m_TimeToGrow)
        {
            SpawnResourcesForData(m_VisualData, m_Owner, true);
        }

        if (m_BaseArt)
        {
            Destroy(m_BaseArt);
            m_BaseArt = null;
        }

        m_Growth = 0.0f;
    }
}
