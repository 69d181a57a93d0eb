using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using UnityEngine;

//------------------------------------------------------------------
public class SpawnPoint
{
	public Vector3 m_Pos;
	public float m_Score;
	public float m_WorkingScore;
	public float m_ShoreDistance;
	public int m_TerrainLevel;
	public int m_NeighborScore;
	public bool m_OnEdgeOver;
	public bool m_OnEdgeUnder;
	public bool m_RelevantToOurInterests;
	public bool m_Occupied;   // Something already exists at this point
	public bool m_Picked;

	public List<SpawnPoint> m_Connectivity;
	public WorldObjectData m_Owner;

	public SpawnPoint(Vector3 pos, int terrain_level, bool onEdgeOver, bool onEdgeUnder)
	{
		m_Pos = pos;
		m_Owner = null;
		m_OnEdgeOver = onEdgeOver;
		m_OnEdgeUnder = onEdgeUnder;
		m_TerrainLevel = terrain_level;
		m_ShoreDistance = 1.0f;
		m_RelevantToOurInterests = false;
	}

	public float AverageScore(float smoothness)
	{
		if (m_Connectivity == null || m_Connectivity.Count == 0) return m_Score;

		float avgScore = 0f;
		for (var i = 0; i < m_Connectivity.Count; i++)
		{
			avgScore += m_Connectivity[i].m_Score;
		}
		avgScore /= m_Connectivity.Count;
		return Mathf.Lerp(m_Score, avgScore, smoothness);
	}
}

//------------------------------------------------------------------
public class PlanetSpawner : MonoBehaviour
{
	public enum Palettes
	{
		OCEAN_LOW,
		OCEAN_LOW_SIDE,
		OCEAN_HIGH,
		OCEAN_HIGH_SIDE,
		OCEAN_SURFACE,
		BEACH_SIDE,
		BEACH,
		HILL_LOW_SIDE,
		HILL_LOW,
		HILL_HIGH_SIDE,
		HILL_HIGH
	};

	public enum Landform
	{
		Continents,
		Craters,
		Archipelago,
		Rivers,
		Fissures
	}

	public enum State
    { 
		IDLE, 
		GENERATING_RAW_DATA, 
		FINALIZING
	}
	
	public Landform m_Landform;
	public Ecology m_Ecology;
	public int m_NumClouds;
	public bool m_MakeActivePlanet;
	public bool m_HasMoon;
	public bool m_HasRings;
	public int m_NumTrolls;

	public bool m_SpawnDisabled;
	public bool m_SpawnWithShip;

	public bool m_RunThreaded;
	public bool m_DoProfiling;
	
	public string m_PlanetName;
	public PlanetData m_PlanetData;
	public PlanetManager m_Planet;

	// Core generation item.
	Surface m_Surface;

	// Finalization items.
	Surface m_OceanSurface;
	FaceSet m_OceanFaces;
	FaceSet m_LowGroundFaces;
	FaceSet m_MidGroundFaces;
	FaceSet m_HighGroundFaces;
	GameObject m_PlanetObject;
	bool m_GeneratedDataComplete;

	// Spawn points.
	SpawnPointSet m_SpawnPoints;
	SpawnPoint m_CitizenSpawnPoint;

	// Ship spawning.
	Vector3 m_ShipPos;
	short[] m_ShipOccupiedVertices;

	Thread m_ThreadGeneration;
	State m_State;
	public bool m_CreateOnStart = true;
	public bool m_Recreate = true;

	public bool m_SkipIntro = true;
	public uint m_RandomSeed = 5;
	public int m_SphereSubdivisions = 3;
	public float m_BaseHeight = 1.0f;
	public float m_InsetDistance = 0.01f;
	public float m_ExtrudeHeight = 0.02f;
	public float m_OceanDepth = 0.05f;
	public bool m_HasOcean = true;
	public int m_PopIterations = 3;
	public float m_PopSmoothness = 0.7f;

	//-----------------------------------------------------
	void Start()
	{
		Surface.EnsureLoaded();
		m_Recreate = m_CreateOnStart;
	}

	//-----------------------------------------------------
	void Update()
	{
		switch (m_State)
		{
			case State.IDLE:
				{
					if (m_Recreate)
					{
						if (m_RunThreaded)
						{
							m_DoProfiling = false;
							m_GeneratedDataComplete = false;
							m_ThreadGeneration = new Thread(CoreGeneration);
							m_ThreadGeneration.Start();
							m_Recreate = false;
							m_State = State.GENERATING_RAW_DATA;
						}
						else
						{
							Generate();
							m_Recreate = false;
						}
					}
				}
				break;

			case State.GENERATING_RAW_DATA:
				{
					if (m_GeneratedDataComplete)
					{
						m_ThreadGeneration = null;
						m_DoProfiling = true;
						FinalizeGeneration();
						m_State = State.IDLE;
						m_Recreate = false;
					}
				}
				break;
		}
	}

	//-----------------------------------------------------
	static public PlanetSpawner SpawnWithStyle(PlanetData planetStyle, Vector3 pos, uint seed, bool isHomeworld=false)
	{
		var newGO = new GameObject("Planet Spawner");
		newGO.transform.position = pos;
		var spawner = newGO.AddComponent<PlanetSpawner>();
		spawner.m_PlanetData = planetStyle;
		spawner.m_Ecology = planetStyle.m_Ecology;
		spawner.m_Landform = RandoLandform(planetStyle);
		spawner.m_CreateOnStart = false;
		spawner.m_RandomSeed = seed;
		if (isHomeworld)
        {
			spawner.m_MakeActivePlanet = true;
			spawner.m_SpawnWithShip = isHomeworld;
		}
		return spawner;
	}

	static public Landform RandoLandform(PlanetData data)
    {
		int num = 0;
		if (data.m_LandFormArchipelago) num++;
		if (data.m_LandFormContinents) num++;
		if (data.m_LandFormFissures) num++;
		if (data.m_LandFormCraters) num++;
		if (data.m_LandFormRivers) num++;
		if (num <= 0)
        {
			return Landform.Continents;
        }
		int rando = UnityEngine.Random.Range(0, num);
		if (data.m_LandFormArchipelago)
        {
			if (rando == 0) return Landform.Archipelago;
			rando--;
		}
		if (data.m_LandFormContinents)
		{
			if (rando == 0) return Landform.Continents;
			rando--;
		}
		if (data.m_LandFormFissures)
		{
			if (rando == 0) return Landform.Fissures;
			rando--;
		}
		if (data.m_LandFormCraters)
		{
			if (rando == 0) return Landform.Craters;
			rando--;
		}
		if (data.m_LandFormRivers)
		{
			if (rando == 0) return Landform.Rivers;
			rando--;
		}

		return Landform.Continents;
	}

	public bool IsComplete()
	{
		return m_Planet != null && m_State == State.IDLE;
	}

	//-----------------------------------------------------
	public void Generate()
	{
		BeginSample("Generate Planet");
		{
			BeginSample("Core (Threadable) Generation");
			{
				CoreGeneration();
			}
			EndSample();
			FinalizeGeneration();
		}
		EndSample();
	}

	//-----------------------------------------------------
	private void CoreGeneration()
    {
		Rando.Rng.Seed = m_RandomSeed;

		// Generate the initial surface.
		m_Surface = Surface.CreateFromIcosohedron(m_SphereSubdivisions);
		m_Surface.m_DoProfiling = m_DoProfiling;
		m_Surface.ScaleVertices(m_BaseHeight);

		// Generate a list of faces that make up the sea floor
		m_LowGroundFaces = new FaceSet();
		m_MidGroundFaces = new FaceSet();
		m_HighGroundFaces = new FaceSet();
		switch (m_Landform)
		{
			default: ChooseArchipelago(); break;
			case Landform.Continents: ChooseContinents(); break;
			case Landform.Craters: ChooseCraters(); break;
			case Landform.Fissures: ChooseFissures(); break;
			case Landform.Rivers: ChooseRivers(); break;
		}

		// Separate the selection above into...
		// 1. Ocean Faces (On the low land)
		// But first, create an ocean surface in case we want to run different ocean shaders
		m_OceanSurface = m_Surface.Clone();
		m_OceanFaces = m_Surface.GetAllHorizontalFaces();

		m_OceanFaces.RemoveFaces(m_LowGroundFaces);
		m_OceanFaces.ApplyPalette((int)Palettes.OCEAN_LOW);

		// 2. Beach Faces (Low Land and shoreline)
		FaceSet beachFaces = m_OceanFaces.RemoveEdges(1.0f).RemoveEdges(1.0f);

		// 3. Separate the two surfaces and process them individuall
		for (int i=0;i<m_OceanSurface.m_Faces.Count;++i)
        {
			m_OceanSurface.m_Faces[i].m_ElevationTier = (float)Palettes.BEACH;
		}
		FaceSet oceanSurfaceFaces = m_OceanSurface.RemapFaceSet(m_OceanFaces);
		oceanSurfaceFaces.ApplyPalette((int)Palettes.OCEAN_SURFACE);
		m_OceanSurface.CalculateNormals(0.3f);

		// Extrude and tile both sets of faces
		m_Surface.ExtrudeFaces(m_OceanFaces, -m_OceanDepth, (float)Palettes.OCEAN_HIGH_SIDE, null);
		m_Surface.InsetFaces(m_OceanFaces, m_InsetDistance, 1, (float)Palettes.OCEAN_HIGH, null, true);
		m_OceanFaces.ApplyPalette((float)Palettes.OCEAN_HIGH);

		m_Surface.ExtrudeFaces(beachFaces, -m_OceanDepth, (float)Palettes.OCEAN_LOW_SIDE, null);
		m_Surface.InsetFaces(beachFaces, m_InsetDistance, 1, (float)Palettes.OCEAN_LOW, null, true);
		beachFaces.ApplyPalette((float)Palettes.OCEAN_LOW);

		// Extrude the remaining faces by hand and tile again
		m_Surface.ExtrudeFaces(m_LowGroundFaces, m_ExtrudeHeight, (float)Palettes.BEACH_SIDE, null);
		m_LowGroundFaces.ApplyPalette((float)Palettes.BEACH);

		m_Surface.InsetFaces(m_MidGroundFaces, m_InsetDistance, 1, (float)Palettes.BEACH, null, false);
		m_Surface.ExtrudeFaces(m_MidGroundFaces, m_ExtrudeHeight, (float)Palettes.HILL_LOW_SIDE, null);
		m_MidGroundFaces.ApplyPalette((float)Palettes.HILL_LOW);

		m_Surface.InsetFaces(m_HighGroundFaces, m_InsetDistance, 1, (float)Palettes.HILL_LOW, null, false);
		m_Surface.ExtrudeFaces(m_HighGroundFaces, m_ExtrudeHeight, (float)Palettes.HILL_HIGH_SIDE, null);
		m_HighGroundFaces.ApplyPalette((float)Palettes.HILL_HIGH);
		m_Surface.CalculateNormals(0.3f);

		m_SpawnPoints = BuildSpawnPointList(m_Surface);

		if (m_SpawnWithShip)
		{
			int flatVertex = m_Surface.FindFlatVertex();
			if (flatVertex < 0)
			{
				flatVertex = 0;
			}
			// A flat spot for us to put our ship.
			m_ShipPos = m_Surface.m_Vertices[flatVertex];
			m_ShipOccupiedVertices = Surface.GetOriginalVertexNeighbors(m_Surface.GetSubdivisionLevel(), flatVertex);
			m_SpawnPoints.RemoveInRadius(m_ShipPos, 0.15f);
			m_CitizenSpawnPoint = m_SpawnPoints.GetRandomLandingSite();
			m_SpawnPoints.RemoveInRadius(m_CitizenSpawnPoint.m_Pos, 0.15f);
		}

		BeginSample("Randomize SpawnPoints");
		{
			m_SpawnPoints.Randomize(m_PopIterations, m_PopSmoothness);
		}
		EndSample();

		PlanWilderness();

		m_GeneratedDataComplete = true;
	}

	//-----------------------------------------------------
	void FinalizeGeneration()
    {
		BeginSample("Finalize Generation");
		{
			if (m_Planet)
			{
				Destroy(m_Planet.gameObject);
			}
			if (m_PlanetData.m_Hollow)
            {
				float planetSize = 1.0f - m_OceanDepth;
				m_Surface.RemoveFacesBelowHeight(planetSize);
				m_Surface.CreateBackfacesAtHeight(planetSize, 0.0f);
			}
			m_Planet = GeneratePlanet(m_Surface, m_OceanSurface, m_Ecology);
			m_Planet.m_OceanHeight = m_BaseHeight;
			m_Planet.m_Ecology = m_Ecology;
			m_Planet.m_PlanetData = m_PlanetData;
			m_Planet.m_PlanetName = m_PlanetName;
			m_PlanetObject = m_Planet.gameObject;
			m_PlanetObject.transform.position = this.transform.position;
			GameController.RegisterPlanet(m_Planet);
			if (m_NumClouds > 0)
			{
				CloudBank.Generate(m_PlanetObject.transform);
			}
			if (m_MakeActivePlanet)
			{
				GameController.SetActivePlanet(m_Planet);
				m_Planet.SetCameraOffset(Science.UnitX * 1.2f);
			}
			else
			{
				m_Planet.gameObject.SetActive(false);
			}

			if (m_SpawnDisabled)
			{
				m_Planet.gameObject.SetActive(false);
			}

			if (m_SpawnWithShip)
			{
				SpawnShip();
			}

			SpawnWilderness();
			for (int i = 0; i < m_NumTrolls; ++i)
			{
				Creature.SpawnFromDataType(Data.GetCreature("Troll"), m_Planet, m_SpawnPoints.GetRandomLandingSite().m_Pos);
			}

			if (m_HasMoon)
			{
				WorldObjectData moonData = Data.GetWorldObject("Moon");
				var moon = WorldObject.SpawnFromDataType(moonData);
				if (moon)
				{
					moon.transform.parent = m_Planet.transform;
					moon.transform.localPosition = Vector3.zero;
					moon.SetPlanet(m_Planet);
					moon.m_Data = moonData;
					m_Planet.RegisterWorldObject(moon);
				}
			}
			if (m_HasRings)
			{
				WorldObjectData ringData = Data.GetWorldObject("Ring");
				WorldObject ring = WorldObject.SpawnFromDataType(ringData);
				if (ring)
				{
					ring.transform.parent = m_Planet.transform;
					ring.transform.localPosition = Vector3.zero;
					ring.SetPlanet(m_Planet);
					ring.m_Data = ringData;
					m_Planet.RegisterWorldObject(ring);
				}
			}
		}
		EndSample();
	}

	//-----------------------------------------------------
	static void AssignPalette(GameObject go, Ecology ecology)
	{
		Renderer[] meshes = go.GetComponentsInChildren<Renderer>();
		string loadLocation = "Textures/Palettes/Planet" + ecology.ToString();
		Texture2D tex = Resources.Load<Texture2D>(loadLocation);

		for (int i = 0; i < meshes.Length; ++i)
		{
			meshes[i].material.mainTexture = tex;
		}
	}

	void ChooseIsland(int faceCnt, List<FaceSet> beaches, List<FaceSet> grasses, FaceSet workingFaces, int boundarySize=1)
    {
		// Select a gigantic segment
		FaceSet grass = workingFaces.GrowFacesRandomly(faceCnt, 0.5f);

		// Then take all the faces that border it and declare them beach
		FaceSet beach = grass.NibbleOut(5, workingFaces);

		// Then erase our selection plus their boundary from the working set of faces and repeat
		FaceSet boundary = beach.IncludeNeighbors();
		for (int i = 1; i < boundarySize; ++i)
        {
			boundary = boundary.IncludeNeighbors();
		}
		workingFaces.RemoveFaces(boundary);
		beaches.Add(beach);
		grasses.Add(grass);
	}

	FaceSet GrowHill(FaceSet grass)
    {
		return grass.RemoveEdges(1.0f).NibbleIn(12);
	}

	FaceSet GrowHills(List<FaceSet> grasses)
    {
		FaceSet hill = new FaceSet();
		foreach (var grass in grasses)
        {
			hill.AddRange(GrowHill(grass));
		}
		return hill;
	}

	void ChooseArchipelago()
    {
		FaceSet workingFaces = m_Surface.GetAllHorizontalFaces();
		var beaches = new List<FaceSet>();
		var grasses = new List<FaceSet>();
		for (var i=0;i<100;++i)
        {
			int faceCnt = Rando.Rng.Range(0f, 1f) > 0.667f ? Rando.Rng.Range(2, 5) : Rando.Rng.Range(7, 14);
			int boundarySize = (i & 1) == 0 ? 1 : 2;
			ChooseIsland(faceCnt, beaches, grasses, workingFaces, boundarySize);
			if (workingFaces.Count < 5)
				break;
        }

		m_LowGroundFaces.AddList(beaches);
		m_MidGroundFaces.AddList(grasses);
	}

	void ChooseRivers()
	{
		FaceSet workingFaces = m_Surface.GetAllHorizontalFaces();

		// Select a few random continents
		var numFaces = 5;
		var faceCnt = workingFaces.Count / numFaces;
		var beaches = new List<FaceSet>();
		var grasses = new List<FaceSet>();
		for (var i = 0; i < numFaces; ++i)
		{
			ChooseIsland(faceCnt, beaches, grasses, workingFaces);
		}

		m_LowGroundFaces.AddList(beaches);
		m_MidGroundFaces.AddList(grasses);
		m_HighGroundFaces = GrowHills(grasses);
	}

	void ChooseFissures()
	{
		FaceSet workingFaces = m_Surface.GetAllHorizontalFaces();

		var beachToggle = new FaceSet();
		var mountainToggle = new FaceSet();
		var iStrips = workingFaces.Count / 20;
		for (int i=0;i<25;++i)
        {
			// Pick a very small strip of random fissure
			var strip = workingFaces.GrowFacesRandomly(iStrips, 1.0f, 0.0f);
			if ((i & 1) == 0)
            {
				beachToggle.AddRange(strip);
            }
            else
            {
				mountainToggle.AddRange(strip);
            }

			// Then erase our selection plus their boundary from the working set of faces and repeat
			FaceSet boundary = strip.IncludeNeighbors();
			workingFaces.RemoveFaces(boundary);

			if (workingFaces.Count < iStrips)
            {
				break;
            }

		}


		m_LowGroundFaces = m_Surface.GetAllHorizontalFaces();
		m_LowGroundFaces.RemoveFaces(beachToggle);
		m_MidGroundFaces = mountainToggle;
		m_HighGroundFaces = GrowHill(m_MidGroundFaces);
	}

	void ChooseContinents()
    {
		FaceSet workingFaces = m_Surface.GetAllHorizontalFaces();

		// Select a few random continents
		var numContinents = 3;
		var numArchipelago = 5;
		var faceCnt = workingFaces.Count / (numContinents * 5);
		var archipelagoFaceCnt = faceCnt / 3;
		var beaches = new List<FaceSet>();
		var grasses = new List<FaceSet>();
		for (var i=0;i<numContinents;++i)
        {
			ChooseIsland(faceCnt, beaches, grasses, workingFaces);
		}
		for (var i = 0; i < numArchipelago; ++i)
		{
			ChooseIsland(archipelagoFaceCnt, beaches, grasses, workingFaces);
		}

		m_LowGroundFaces.AddList(beaches);
		m_MidGroundFaces.AddList(grasses);
		m_HighGroundFaces = GrowHills(grasses);
	}
	
	void ChooseCraters()
    {
		FaceSet workingFaces = m_Surface.GetAllHorizontalFaces();

		var verticesToFaces = m_Surface.GetVertexNeighboringFaceDictionary();
		int numCraters = 24;
		int numVertices = verticesToFaces.Count;
		for (int i=0;i<numCraters;++i)
        {
			int vertexCrater = Rando.Rng.Range(0, numVertices);
			if (!verticesToFaces.ContainsKey(vertexCrater)) continue;
			var neighborFaces = verticesToFaces[vertexCrater];
			for (int j=0;j<neighborFaces.Count;++j)
            {
				workingFaces.Remove(neighborFaces[j]);
			}
        }

		// The remainder of faces are our lowwlands
		m_LowGroundFaces = workingFaces;
		m_MidGroundFaces = GrowHill(workingFaces);
		m_HighGroundFaces = GrowHill(m_MidGroundFaces);
	}

	//-----------------------------------------------------
	static public PlanetManager GeneratePlanet(Surface groundSurface, Surface oceanSurface, Ecology ecology)
	{
		var landMaterial = Resources.Load<Material>("PlanetMaterials/Ground");
		var waterMaterial = Resources.Load<Material>("PlanetMaterials/Water");
		var gridMaterial = Resources.Load<Material>("Materials/Grid");

		// Generate the ground which is the underpinning of the planet and the basis
		// for construction
		GameObject groundSurfaceGO = groundSurface.GenerateMeshes("Planet", landMaterial, 9);
		groundSurfaceGO.transform.localRotation = Quaternion.identity;
		groundSurfaceGO.transform.localPosition = Vector3.zero;
		PlanetManager planetManager = groundSurfaceGO.AddComponent<PlanetManager>();
		planetManager.m_SurfaceGround = groundSurface;
		planetManager.m_SurfaceOcean = oceanSurface;

		var landFaces = groundSurface.GetFaces(Surface.c_GetFacesForLandBuilding);
		var waterFaces = oceanSurface.GetFaces(Surface.c_GetFacesForWaterBuilding);

		List<Vector3> vertices = null;
		List<int> triangles = null;
		if (waterFaces.Count > 0)
		{
			EdgeSet oceanEdges = waterFaces.CreateEdgeSet();
			if (oceanEdges.Count > 0)
			{
				oceanEdges.GenerateBorderVertices(0.03f, ref vertices, ref triangles);
				planetManager.GenerateWaves(waterMaterial, vertices, triangles);
			}
		}

		// Generate the transparent water
		if (oceanSurface.m_Faces.Count > 0)
		{
			GameObject oceanSurfaceGO = oceanSurface.GenerateMeshes("Ocean", waterMaterial, 11);

			// Attach it to the planet
			oceanSurfaceGO.transform.parent = groundSurfaceGO.transform;
			oceanSurfaceGO.transform.localRotation = Quaternion.identity;
			oceanSurfaceGO.transform.localPosition = Vector3.zero;
			planetManager.m_OceanRenderer = oceanSurfaceGO.GetComponent<Renderer>();
			planetManager.m_OceanRenderer.material.renderQueue = 3000;

			// Allow us to pass caster hits to the groundSurfaceGO
			EventPropagator ep = oceanSurfaceGO.AddComponent<EventPropagator>();
			ep.m_Target = groundSurfaceGO;
		}

		// Pick a palette for this planet
		AssignPalette(planetManager.gameObject, ecology);

		// Add grid pieces
		planetManager.m_GridSurface = planetManager.GenerateFaceGrid(gridMaterial, landFaces);
		planetManager.m_GridOcean = planetManager.GenerateFaceGrid(gridMaterial, waterFaces);

		return planetManager;
	}

	//-----------------------------------------------------
	public SpawnPointSet BuildSpawnPointList(Surface surface)
    {
		BeginSample("Building Spawn Point List");
		SpawnPointSet spawnPoints = new SpawnPointSet();
		{
			for (int i = 0; i < surface.m_Faces.Count; ++i)
			{
				var face = surface.m_Faces[i];
				// Stitched faces are skipped
				if (face.m_Stitched)
				{
					continue;
				}

				// We use the normal rotation to find out which planet this face belongs to
				if (Vector3.Dot(face.m_Centroid.normalized, face.m_CentroidNormal) < 0.9f)
				{
					continue;
				}

				int terrainLevel = (int)face.m_UVs[0].y;
				spawnPoints.AddPoint(Vector3.Lerp(face.m_Centroid, surface.m_Vertices[face.m_Vertices[0]], 0.333f), terrainLevel);
				spawnPoints.AddPoint(Vector3.Lerp(face.m_Centroid, surface.m_Vertices[face.m_Vertices[1]], 0.333f), terrainLevel);
				spawnPoints.AddPoint(Vector3.Lerp(face.m_Centroid, surface.m_Vertices[face.m_Vertices[2]], 0.333f), terrainLevel);
			}

			BeginSample("Calculate Connectivity");
			{
				spawnPoints.CalcConnectivity(0.075f);
			}
			EndSample();
		}
		EndSample();
		return spawnPoints;
	}

	//-----------------------------------------------------
	void DebugDisplaySpawnPoints(SpawnPointSet spawnPoints)
    {
		BeginSample("Debug Display Setup");
		{
			var debugDrawer = DebugDrawSpheres.Create(m_Planet.gameObject, "Spawn Points");
			foreach (var candidate in spawnPoints)
			{
				debugDrawer.AddSphere(candidate.m_Pos, Color.Lerp(Color.red, Color.yellow, candidate.m_ShoreDistance * 2f), 0.015f);
			}
		}
		EndSample();
	}

	//-----------------------------------------------------
	void SpawnShip()
    {
		BeginSample("Spawn Ship");
		{
			Ship spawnedShip = Ship.Spawn(0);
			if (spawnedShip)
			{
				spawnedShip.transform.parent = m_Planet.transform;
				spawnedShip.transform.localPosition = m_ShipPos;
				spawnedShip.transform.localRotation = Quaternion.FromToRotation(Vector3.up, spawnedShip.transform.localPosition.normalized);
				spawnedShip.m_TargetPlanet = m_Planet;
				spawnedShip.m_HomePlanet = m_Planet;
				spawnedShip.SetAsStorage(m_Planet);
				for (int i = 0; i < 6; ++i)
				{
					spawnedShip.m_OccupiedFaceIndices[i] = m_ShipOccupiedVertices[i];
					if (m_ShipOccupiedVertices[i] >= 0)
					{
						m_Surface.m_Faces[m_ShipOccupiedVertices[i]].m_Occupied = true;
					}
				}
				GameController.RegisterShip(spawnedShip);
				spawnedShip.SetupForIntro();
			}

			Quaternion upRotation = Quaternion.AngleAxis(-60.0f, Science.UnitX) * Quaternion.FromToRotation(m_ShipPos, Vector3.up);
			m_Planet.SnapToRotation(upRotation);
		}
		EndSample();
	}

	//-----------------------------------------------------
	private void PlanWilderness()
    {
		BeginSample("Plan Wilderness");
		{
			for (var i = 0; i < m_SpawnPoints.Count; ++i)
			{
				m_SpawnPoints[i].m_Picked = true;
				m_SpawnPoints[i].m_Occupied = false;
			}

			for (int j = 0; j < m_PlanetData.m_SpawnData.Length; j++)
            {
				var data = m_PlanetData.m_SpawnData[j];
				if (data == null) continue;
				var resourceData = Data.GetWorldObject(data.m_WorldObject);
				if (resourceData.m_ResourcePaths.Length <= 0) continue;

				int numCandidates = 0;
				for (var i = 0; i < m_SpawnPoints.Count; ++i)
				{
					SpawnPoint curPoint = m_SpawnPoints[i];
					curPoint.m_RelevantToOurInterests = false;
					curPoint.m_NeighborScore = 0;
					curPoint.m_Picked = false;
					if (curPoint.m_Owner != null) continue;
					if (curPoint.m_Occupied) continue;
					if (curPoint.m_TerrainLevel > data.m_MaxElevation || curPoint.m_TerrainLevel < data.m_MinElevation) continue;
					if (curPoint.m_ShoreDistance > data.m_ShoreDistanceMax || curPoint.m_ShoreDistance < data.m_ShoreDistanceMin) continue;
					curPoint.m_RelevantToOurInterests = true;
					numCandidates++;
				}
				if (numCandidates <= 0) continue;

				int coverageCount = (int)(numCandidates * data.m_CoveragePercent);
				int numCandidatesWithClump = 0;
				for (int iResource = 0; iResource < coverageCount && numCandidates > 0; ++iResource)
				{
					bool wantToClump = numCandidatesWithClump > 0 && Rando.Rng.Chance(data.m_ClumpingFactor);
					SpawnPoint winner = null;
					int iWhichResource = Rando.Rng.Range(0, wantToClump ? numCandidatesWithClump : numCandidates);
					for (int i = 0; i < m_SpawnPoints.Count; ++i)
					{
						SpawnPoint curPoint = m_SpawnPoints[i];

						// Skip the points that don't cover us
						if (!curPoint.m_RelevantToOurInterests)
							continue;

						if (wantToClump)
						{
							iWhichResource -= curPoint.m_NeighborScore;
						}
						else
						{
							iWhichResource -= 1;
						}
						if (iWhichResource < 0)
						{
							winner = curPoint;
							break;
						}
					}

					if (winner != null)
					{
						winner.m_RelevantToOurInterests = false;
						winner.m_Picked = true;
						numCandidates--;
						numCandidatesWithClump -= winner.m_NeighborScore;

						for (int i = 0; i < winner.m_Connectivity.Count; ++i)
						{
							SpawnPoint curPoint = winner.m_Connectivity[i];

							// Skip the points that don't cover us
							if (!curPoint.m_RelevantToOurInterests)
								continue;

							// Skip points that are already in the list
							if (curPoint.m_Picked)
								continue;

							// They are now candidates!
							++curPoint.m_NeighborScore;
							++numCandidatesWithClump;
						}
					}
				}

				for (int iPIndex = 0; iPIndex < m_SpawnPoints.Count; ++iPIndex)
				{
					SpawnPoint pCandidateResourcePoint = m_SpawnPoints[iPIndex];
					if (!pCandidateResourcePoint.m_Picked) continue;
					if (Rando.Rng.Chance(data.m_FillingFactor))
					{
						pCandidateResourcePoint.m_Owner = resourceData;
						pCandidateResourcePoint.m_Occupied = true;
					}
				}
			}
		}
		EndSample();
	}

	//-----------------------------------------------------
	private void SpawnWilderness()
    {
		BeginSample("Spawn Wilderness");
		{
			for (int i = 0; i < this.m_SpawnPoints.Count; i++)
			{
				SpawnPoint pCandidateResourcePoint = this.m_SpawnPoints[i];
				if (pCandidateResourcePoint.m_Owner == null) continue;
				var resourceData = pCandidateResourcePoint.m_Owner;

				WorldObject wobj = WorldObject.SpawnFromDataType(resourceData);
				if (wobj == null)
				{
					// no data available
					continue;
				}

				wobj.transform.parent = this.m_Planet.transform;
				WorldObject w = wobj.GetComponent<WorldObject>();
				if (w)
				{
					Vector3 spawnPos = pCandidateResourcePoint.m_Pos;
					if (resourceData.m_RiseToOceanHeight && spawnPos.magnitude < m_Planet.m_OceanHeight)
					{
						spawnPos = spawnPos.normalized * m_Planet.m_OceanHeight;
					}
					w.SetPlanet(m_Planet);
					w.RandomizeAtPosition(spawnPos);
					w.m_BaseScale = Rando.Rng.Range(0.5f, 1f);
					w.transform.localScale = Science.OneVec * w.m_BaseScale;
					w.m_Data = resourceData;
					m_Planet.RegisterWorldObject(w);
				}
				else
				{
					wobj.transform.localPosition = pCandidateResourcePoint.m_Pos;
				}
			}
		}
		EndSample();
	}

	//-----------------------------------------------------
	public void BeginSample(string s)
    {
#if UNITY_EDITOR || UNITY_DASHBOARD_WIDGET || UNITY_STANDALONE_WIN || UNITY_STANDALONE_LINUX || UNITY_STANDALONE_OSX || UNITY_WII || UNITY_IPHONE || UNITY_ANDROID || UNITY_PS3 || UNITY_XBOX360 || UNITY_WIIU
		if (m_DoProfiling)
		{
			UnityEngine.Profiling.Profiler.BeginSample(s);
		}
#endif
	}

    //-----------------------------------------------------
    public void EndSample()
    {
#if UNITY_EDITOR || UNITY_DASHBOARD_WIDGET || UNITY_STANDALONE_WIN || UNITY_STANDALONE_LINUX || UNITY_STANDALONE_OSX || UNITY_WII || UNITY_IPHONE || UNITY_ANDROID || UNITY_PS3 || UNITY_XBOX360 || UNITY_WIIU
        if (m_DoProfiling)
		{
			UnityEngine.Profiling.Profiler.EndSample();
		}
#endif
	}


	//-----------------------------------------------------
	public void Save(SaveFile sf)
    {
		var pb = sf.StartPropertyBlock(nameof(PlanetSpawner));
		pb.SaveInt("DataHash", m_PlanetData.m_Name.GetHashCode());
		pb.SaveVector("Position", transform.position);
		pb.SaveString("PlanetName", m_PlanetName);
		pb.SaveUInt("Seed", m_RandomSeed);
		pb.SaveInt("Landform", (int)m_Landform);
		sf.FinishPropertyBlock(pb);
	}

	//-----------------------------------------------------
	static public PlanetSpawner Load(SavePropertyBlock pb)
    {
		var dataHash = pb.LoadInt("DataHash", 0);
		var data = Data.GetPlanet(dataHash);
		var pos = pb.LoadVector("Position");
		var seed = pb.LoadUInt("Seed", 0);
		var spawner = PlanetSpawner.SpawnWithStyle(data, pos, seed, false);
		spawner.m_PlanetName = pb.LoadString("PlanetName", null);
		spawner.m_Landform = (Landform)pb.LoadInt("Landform", (int)spawner.m_Landform);
		return spawner;
	}

}
