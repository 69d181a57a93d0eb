/*
 * Once erect, the farm fills its worked tiles with crops over time. Each frame it tries one point
 * of a 17 by 17 grid centred on the farm. If the point lands on one of the farm's worked faces, it
 * spawns a FarmObject there, registers it with the planet and records it.
 * m_ObjectPositionsConsidered is the grid cursor and is saved, so a loaded farm resumes where it
 * stopped. The recorded crops feed GetHighestMaturity, and GetFarmDataType picks the planet's food
 * or wood type from the first working recipe's output.
 */
using System.Collections.Generic;
using UnityEngine;

public class Farm : Building {

    public Material m_DirtMat;

    private List<FarmObject> m_FarmObjects;
    private int m_ObjectPositionsConsidered;

    private GameObject m_Dirt;
    private Renderer m_DirtRenderer;

    private const int c_ObjectsPerSide = 17;

    public Farm() {
        m_FarmObjects = new List<FarmObject>();
    }

    public override void FinalizeConstruction() {
        base.FinalizeConstruction();

        ClearWorkedTiles();
    }

	public override void Update () {
        base.Update();

        if (m_State.Index == (int)State.ERECT) {
            // Handling one position per frame, for ids 0 to 288, spreads the spawning cost over
            // many frames.
            if (m_ObjectPositionsConsidered < c_ObjectsPerSide * c_ObjectsPerSide) {
                FarmObject obj = ConsiderSpace(m_ObjectPositionsConsidered);

                if (obj) {
                    m_FarmObjects.Add(obj);
                }

                m_ObjectPositionsConsidered++;
            }

            ManagerDirtDecal(ref m_Dirt, m_DirtMat, ref m_DirtRenderer);

            // The missing-workers icon is requested whenever fewer workers are assigned than
            // desired.
            if (m_DesiredWorkerCnt > m_Workers.Count) {
                m_RequestedIcon = UIWorldIcon.Style.MISSING_WORKERS;
            }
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

    private Vector3 PositionForId(int id) {
        // 17 x 17
        float xx = id % c_ObjectsPerSide / (float)(c_ObjectsPerSide - 1) - 0.5f;
        float yy = id / c_ObjectsPerSide / (float)(c_ObjectsPerSide - 1) - 0.5f;
        float scale = 0.8f * .5f;

        // The farm's axes are converted into the parent's local space so the offsets match
        // transform.localPosition.
        Vector3 forward = transform.parent.worldToLocalMatrix.MultiplyVector(transform.forward);
        Vector3 right = transform.parent.worldToLocalMatrix.MultiplyVector(transform.right);

        // For id 20, column 3 gives xx = 3/16 - 0.5 = -0.3125 and row 1 gives yy = 1/16 - 0.5 =
        // -0.4375. The point is therefore offset -0.125 along forward and -0.175 along right; the
        // whole grid spans ±0.2.
        return transform.localPosition + forward * (xx * scale) + right * (yy * scale);
    }

    // may return null
    private FarmObject ConsiderSpace(int id) {
        WorldObjectData crop = Data.GetWorldObject("FarmObject");

        Vector3 position = PositionForId(id);

        Vector3 loc = new Vector3();
        int tileIndex = m_Planet.GetFaceIndexOnSurface(position, out loc);

        // A negative face index means the point could not be placed on the surface.
        if (tileIndex < 0) {
            return null;
        }

        bool validTile = false;
        for (int e = 0; e < m_WorkedFaceIndices.Length; e++) {
            if (m_WorkedFaceIndices[e] == tileIndex) {
                validTile = true;
                break;
            }
        }
        if (!validTile) {
            return null;
        }

        int elev = m_Planet.GetElevationOfPoint(loc);
        FarmObject cropObj = WorldObject.SpawnFromDataType(crop) as FarmObject;
        if (!cropObj) {
            return cropObj;
        }

        // The dither level comes from the parity of the id and of the row: id 0 gives 0, id 17
        // (odd, row 1) gives 1, and id 1 (odd, row 0) gives 2.
        int posX = id % 2;
        int posY = id / c_ObjectsPerSide % 2;
        if (posX == 0 && posY == 0) {
            cropObj.m_DitherLevel = 0;
        } else if (posX == 1 && posY == 1) {
            cropObj.m_DitherLevel = 1;
        } else {
            cropObj.m_DitherLevel = 2;
        }

        cropObj.SetPlanet(m_Planet);

        m_Planet.RegisterWorldObject(cropObj);

        cropObj.transform.parent = m_Planet.transform;

        cropObj.RandomizeAtPosition(loc);

        cropObj.m_Data = crop;
        cropObj.m_Owner = this;
        cropObj.m_Elevation = elev;

        return cropObj;
    }

    public WorldObjectData GetFarmDataType() {
        if (!m_Planet) {
            return null;
        }

        RecipeData recipe = m_Data.m_WorkingRecipes[0];

        string dataType = "";

        // Only the first recipe's first output is checked; any output other than FOOD selects the
        // wood type.
        if (recipe.m_Outputs[0].m_Resource == Resource.FOOD) {
            dataType = m_Planet.m_PlanetData.m_FoodType;
        } else {
            dataType = m_Planet.m_PlanetData.m_WoodType;
        }

        if (string.IsNullOrEmpty(dataType)) {
            return null;
        }

        return Data.GetWorldObject(dataType);
    }

    public override float GetClickRadius() {
        return m_Data.m_WorkingRadius;
    }

    public void AddFarmObject(FarmObject f) {
        if (!m_FarmObjects.Contains(f)) {
            m_FarmObjects.Add(f);
        }
    }

    public float GetHighestMaturity() {
        float highest = 0.0f;

        // Null or destroyed entries are skipped, and with no crops the result is 0.
        if (m_FarmObjects != null) {
            for (int i = 0; i < m_FarmObjects.Count; i++) {
                if (m_FarmObjects[i]) {
                    highest = Mathf.Max(highest, m_FarmObjects[i].GetRelativeGrowth());
                }
            }
        }

        return highest;
    }

    public override void ShowInfo() {
        InfoBuilding.Create<InfoFarm>(this, "Farm");
    }

    public override void Save(SavePropertyBlock pb) {
        base.Save(pb);

        pb.SaveInt("CropPositionsConsidered", m_ObjectPositionsConsidered);
    }

    public override void LoadInternal(SavePropertyBlock pb) {
        base.LoadInternal(pb);

        m_ObjectPositionsConsidered = pb.LoadInt("CropPositionsConsidered");
    }
}
