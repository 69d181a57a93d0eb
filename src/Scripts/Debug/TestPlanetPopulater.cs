/*
 * Fills a planet with a starting settlement and wilderness for testing. PopulatePlanet stores the
 * planet and turns the ground faces into a scored spawn-point set. It places the home storage and
 * peabs at one random point and turns the planet toward it, then reshuffles scores, draws the
 * points as debug spheres and spawns wilderness. Each SpawnType claims a band of point indices
 * given as fractions of the set, with a per-point chance. The helpers read m_Planet, so it must be
 * set first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TestPlanetPopulater : MonoBehaviour
{
    public List<SpawnType> m_SpawnTypes;
    public PlanetManager m_Planet;
    public int m_Iterations = 3;
    public float m_Smoothness = 0.7f;

    // peabs
    public int m_SpawnPeabCount = 5;

    // citizenry
    public bool m_SpawnStorage = true;

    void Start()
    {
        
    }

    public void PopulatePlanet(PlanetManager planet, FaceSet groundFaces)
    {
        if (!planet)
            return;

        // BuildSpawnPointList and the spawn helpers read m_Planet, so it has to be assigned before
        // them.
        m_Planet = planet;

        // seek and build separated positions
        SpawnPointSet spawnPoints = BuildSpawnPointList(groundFaces); 

        // create citizenry
        SpawnCitizenry(spawnPoints);

        // smooth ground noise
        spawnPoints.Randomize(m_Iterations, m_Smoothness);

        DebugDisplaySpawnPoints(spawnPoints);

        
        // generate wilderness
        SpawnWilderness(spawnPoints);
    }

    void SpawnCitizenry(SpawnPointSet spawnPointSet)
    {
        // spawn home city somewhere at random
        SpawnPoint cornerpost = spawnPointSet[ UnityEngine.Random.Range(0, spawnPointSet.Count) ];
        // This runs before SpawnWilderness reads the set, so whatever it removes around the city
        // cannot receive wilderness.
        spawnPointSet.RemoveInRadius(cornerpost.m_Pos, 0.15f);

        // storage
        if (m_SpawnStorage)
        {
            BuildingData storageData = Data.GetBuilding("Storage");
            Storage storage = Utils.LoadPrefab<Storage>("Buildings/" + Utils.RandomString(storageData.m_PrefabPaths), m_Planet.transform);
            if (storage)
            {
                storage.m_Data = storageData;
                storage.transform.localPosition = cornerpost.m_Pos;
                // Points the storage's up axis along the radial direction from the planet's local
                // origin.
                storage.transform.localRotation = Quaternion.FromToRotation(Vector3.up, storage.transform.localPosition.normalized);
                storage.m_Planet = m_Planet;
                storage.FinalizePlacement(true);
                storage.m_Inventory.Add(Resource.FOOD, 599);
            }
        }

        // spawn peabs randomly offset from center
        for (int i=0; i<m_SpawnPeabCount; ++i)
        {
            Peab peab = Utils.LoadPrefab<Peab>("Creatures/Peab", null);
            if (peab == null)
                continue;

            peab.transform.parent = m_Planet.transform;
            // Each peab lands within 0.1 of the city point, in a random direction.
            peab.transform.localPosition = UnityEngine.Random.onUnitSphere * 0.1f + cornerpost.m_Pos;
            peab.m_Planet = m_Planet;
            m_Planet.RegisterPeab(peab);
        }

        // rotate planet to look at it
        Quaternion rotation = Quaternion.AngleAxis(-60.0f, Science.UnitX) * Quaternion.FromToRotation(cornerpost.m_Pos.normalized, Vector3.up);
        m_Planet.SnapToRotation(rotation);
    }

    void SpawnWilderness(SpawnPointSet spawnPointSet)
    {
        for (int i=0; i<m_SpawnTypes.Count; ++i)
        {
            SpawnType st = m_SpawnTypes[i];
            // A null entry ends the loop, so types listed after it are not spawned.
            if (st == null)
                break;

            // data
            WorldObjectData data = Data.GetWorldObject( st.m_WorldObjectType );
            if (data.m_ResourcePaths.Length <= 0)
                continue;

            // thresholds
            int stCoverMax = (int)Mathf.Min(spawnPointSet.Count-1, (float)spawnPointSet.Count * st.m_CoverageMax);
            int stCoverMin = (int)Mathf.Min(spawnPointSet.Count-1, (float)spawnPointSet.Count * st.m_CoverageMin);
            float maxScore = spawnPointSet[stCoverMax].m_Score;
            float minScore = spawnPointSet[stCoverMin].m_Score;

            // assemble every folage point in the zone
            for (int p=stCoverMin; p<stCoverMax; ++p)
            {
                // select path
                string path = "WorldObjects/" + Utils.RandomString(data.m_ResourcePaths);

                // try load at path
                UnityEngine.Object obj = Resources.Load( path );
                if (!obj)
                    continue;

                // skip on chance
                if (UnityEngine.Random.Range(0.0f, 1.0f) > st.m_Chance)
                    continue;

                SpawnPoint p2 = spawnPointSet[p];

                // create wilderness object
                GameObject folageObj = GameObject.Instantiate(obj) as GameObject;
                if (folageObj == null)
                    continue;

                folageObj.transform.parent = m_Planet.transform;

                // try to find world object
                WorldObject wo = folageObj.GetComponent<WorldObject>();
                if (wo)
                {
                    wo.SetPlanet(m_Planet);
                    wo.RandomizeAtPosition( p2.m_Pos );
                    // Size is a random 0.5 to 1, times 0.8 to 1 by where the point's score falls
                    // between the band's end scores. Example: a point a quarter of the way from
                    // minScore gives 0.85, and a roll of 0.6 makes 0.51.
                    wo.m_BaseScale = UnityEngine.Random.Range(0.5f, 1.0f) * Mathf.Lerp(0.8f, 1.0f, (p2.m_Score-minScore)/(maxScore-minScore));
                    wo.transform.localScale = Science.OneVec * wo.m_BaseScale;
                    wo.m_Data = data;
                    m_Planet.RegisterWorldObject(wo);
                }
                else // probably from an old design
                {
                    // Objects without a WorldObject are only placed, not scaled or registered with
                    // the planet.
                    folageObj.transform.localPosition = p2.m_Pos;
                }
            }
        }
    }

    /// <summary>
    /// Looks on this object first, then in its children.
    /// </summary>
    public PlanetManager FindPlanetManager()
    {
        PlanetManager pm = transform.GetComponent<PlanetManager>();
        if (!pm)
            pm = transform.GetComponentInChildren<PlanetManager>();

        return pm;
    }

    public SpawnPointSet BuildSpawnPointList(FaceSet groundFaces)
    {
        // get the ground surface for querying vertices
        Surface groundSurface = m_Planet.m_SurfaceGround;

        SpawnPointSet spawnPointSet = new SpawnPointSet();
        
        // for every face in the zone
        for (int i=0; i<groundFaces.Count; ++i)
        {
            Face f = groundFaces[i];

            // add points for every vertex of the triangle (approximate delaunay) weighted toward centroid
            spawnPointSet.AddPoint(Vector3.Lerp(f.m_Centroid, groundSurface.m_Vertices[f.m_Vertices[0]], 0.333f));
            spawnPointSet.AddPoint(Vector3.Lerp(f.m_Centroid, groundSurface.m_Vertices[f.m_Vertices[1]], 0.333f));
            spawnPointSet.AddPoint(Vector3.Lerp(f.m_Centroid, groundSurface.m_Vertices[f.m_Vertices[2]], 0.333f));
        }

        // calculate the atttributes of each point
        spawnPointSet.CalcConnectivity(0.075f);

        return spawnPointSet;
    }

    void DebugDisplaySpawnPoints(SpawnPointSet spawnPoints)
    {
        DebugDrawSpheres display = DebugDrawSpheres.Create(m_Planet.gameObject, "Spawn Points");
        foreach (SpawnPoint sp in spawnPoints)
        {
            // Score 0 draws red and score 1 draws yellow; Color.Lerp clamps scores outside that
            // range.
            display.AddSphere(sp.m_Pos, Color.Lerp(Color.red, Color.yellow, sp.m_Score), 0.015f);
        }
    }
}
