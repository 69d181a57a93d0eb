using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The hub of a planet: registry of everything on it, work, housing, growth, stocks, invasions, view and save.
public class PlanetManager : MonoBehaviour
{
	const int c_MaxWorkers = 3;						// per building, as UIWorkerBar
	const int c_DefaultProductionLimit = 999;
	const float c_BirthsPerFreeHome = 1.0f;			// per game year
	const float c_InvasionInterval = 1.0f;			// game years, as InfoObservatory
	const int c_MaxInvaders = 5;					// a ship carries five (Ship.PostLoadInit)
	const float c_InvasionDistance = 10.0f;
	const float c_TemperatureSwing = 0.5f;
	const float c_RotateSpeed = 90.0f;				// degrees per second
	const float c_DragSpeed = 0.005f;				// camera offset per pixel
	const float c_RecenterSpeed = 2.0f;
	const float c_IntroSpeed = 0.2f;
	const float c_BorderInset = 0.01f;

	public Surface m_SurfaceGround;
	public Surface m_SurfaceOcean;
	public Renderer m_OceanRenderer;
	public GameObject m_GridSurface;
	public GameObject m_GridOcean;
	public float m_OceanHeight;
	public Ecology m_Ecology;
	public PlanetData m_PlanetData;
	public string m_PlanetName;
	public int m_ResourceQualityIron;
	public int m_ResourceQualityCoal;

	List<Building> m_Buildings = new List<Building>();
	List<Creature> m_Creatures = new List<Creature>();
	List<Peab> m_Peabs = new List<Peab>();
	List<WorldObject> m_WorldObjects = new List<WorldObject>();
	List<ResourceCube> m_ResourceCubes = new List<ResourceCube>();
	List<Job> m_Jobs = new List<Job>();
	Dictionary<Resource, int> m_ProductionLimits = new Dictionary<Resource, int>();
	GlobalYieldTally[] m_Yields = Enumerable.Range(0, (int)Resource.COUNT).Select(i => new GlobalYieldTally((Resource)i)).ToArray();
	List<System.Action> m_PostLoad = new List<System.Action>();

	bool m_RallyActive;
	Vector3 m_RallyPoint;
	float m_GrowthProgress;
	float m_InvasionTimer = c_InvasionInterval;
	float m_Luxuries;

	Quaternion m_IdealRotation = Quaternion.identity;
	Quaternion m_LerpFromRotation;
	Vector3 m_CameraOffset;
	Vector3 m_LerpFromOffset;
	Vector3 m_LerpToOffset;
	float m_LerpSpeed;
	float m_LerpParam = 1.0f;

	//-----------------------------------------------------
	void Awake()
	{
		m_ResourceQualityIron = Random.Range(1, 4);
		m_ResourceQualityCoal = Random.Range(1, 4);
	}

	void Update()
	{
		Simulate(Time.deltaTime);
		UpdateView();
	}

	// The planet lives on while another one is shown.
	public void OfflineUpdate(float dt)
	{
		Simulate(dt);
		foreach (Building b in GetBuildings().ToArray())
			b.OfflineUpdate();
		foreach (Ship s in GameController.GetShips().ToArray())	// ships being built, landing or trading here
			if (s.transform.parent == transform)
				s.OfflineUpdate();
		foreach (Creature c in GetAllCreatures().ToArray())
			c.OfflineUpdate();
		foreach (WorldObject w in GetWorldObjects().ToArray())
			w.OfflineUpdate();
	}

	void Simulate(float dt)
	{
		AssignJobs(UpdateWorkers());
		UpdateHousing();
		UpdateGrowth(dt);
		UpdateInvasion(dt);
		UpdateTargets();
	}

	//-----------------------------------------------------
	// Registry
	static List<T> Live<T>(List<T> list) where T : UnityEngine.Object
	{
		list.RemoveAll(x => !x);
		return list;
	}

	static void AddOnce<T>(List<T> list, T item)
	{
		if (!list.Contains(item))
			list.Add(item);
	}

	public void RegisterBuilding(Building b)
	{
		b.m_Planet = this;
		AddOnce(m_Buildings, b);
	}

	public void UnregisterBuilding(Building b)
	{
		m_Buildings.Remove(b);
	}

	public void RegisterCreature(Creature c)
	{
		c.m_Planet = this;
		AddOnce(m_Creatures, c);
		if (c is Peab)
			AddOnce(m_Peabs, (Peab)c);
	}

	public void UnregisterCreature(Creature c)
	{
		m_Creatures.Remove(c);
		Peab p = c as Peab;
		if (p && m_Peabs.Remove(p))
		{
			p.m_Job = null;
			p.m_House = null;
		}
	}

	public void RegisterPeab(Peab p)
	{
		RegisterCreature(p);
	}

	public void UnregisterPeab(Peab p)
	{
		UnregisterCreature(p);
	}

	public void RegisterWorldObject(WorldObject w)
	{
		w.SetPlanet(this);
		m_WorldObjects.Add(w);
	}

	public void RegisterResourceCube(ResourceCube rc)
	{
		rc.m_Planet = this;
		m_ResourceCubes.Add(rc);
	}

	public void AddLoosePart(Rigidbody part)
	{
		part.transform.parent = transform;
	}

	public List<Building> GetBuildings() { return Live(m_Buildings); }
	public List<Creature> GetAllCreatures() { return Live(m_Creatures); }
	public List<Peab> GetPeabs() { return Live(m_Peabs); }
	public List<WorldObject> GetWorldObjects() { return Live(m_WorldObjects); }

	public List<Job> GetJobs()
	{
		m_Jobs.RemoveAll(j => { if (!j.m_Target) j.m_Active = false; return !j; });
		return m_Jobs;
	}

	public bool HasBuilding(System.Type t)
	{
		return GetBuildings().Exists(t.IsInstanceOfType);
	}

	public int CountBuildings(string name, bool includeUnfinished)
	{
		return GetBuildings().Count(b => b.m_Data.m_Name == name && (includeUnfinished || b.IsErect()));
	}

	public T GetNearestBuildingOfType<T>(Vector3 pos) where T : Building
	{
		return GetBuildings().OfType<T>().OrderBy(b => Vector3.Distance(pos, b.transform.localPosition)).FirstOrDefault();
	}

	public Launchpad GetOpenLaunchpad()
	{
		return GetBuildings().OfType<Launchpad>().FirstOrDefault(l => l.IsErect() && (!l.m_ActiveShip || l.m_ActiveShip.m_Planet != this || l.m_ActiveShip.m_Launchpad != l));
	}

	public int GetIndexOfBuilding(Building b) { return GetBuildings().IndexOf(b); }
	public int GetSaveIndex(Building b) { return GetIndexOfBuilding(b); }

	public Building GetBuildingByIndex(int i)
	{
		return i >= 0 && i < GetBuildings().Count ? m_Buildings[i] : null;
	}

	public Building GetBuildingBySaveIndex(int i) { return GetBuildingByIndex(i); }

	// A click on the ground, unless it places a building, goes to the nearest building whose click radius holds it (commands have no mesh).
	void OnClick()
	{
		Vector3 p = transform.InverseTransformPoint(UICamera.lastHit.point);
		Building b = GetBuildings().Where(x => Vector3.Distance(x.transform.localPosition, p) < x.GetClickRadius()).OrderBy(x => Vector3.Distance(x.transform.localPosition, p)).FirstOrDefault();
		if (b && !Building.GetPlacementBuilding())
			b.OnClick();
	}

	public bool IsColonized() { return GetPeabs().Count > 0; }
	public bool CanLaunchShips() { return GetOpenLaunchpad(); }

	//-----------------------------------------------------
	// Work
	public Job CreateJob(GameObject owner, Job.Type type, float amount)
	{
		Job job = new Job();
		job.m_Type = type;
		job.m_Target = owner;
		job.m_Time = amount;
		m_Jobs.Add(job);
		return job;
	}

	int WorkersWanted(Building b)
	{
		return b.IsErect() && b.m_Active ? b.m_DesiredWorkerCnt : 0;
	}

	// Fills the buildings' worker lists with free adults, returns every employed Peab.
	HashSet<Peab> UpdateWorkers()
	{
		HashSet<Peab> employed = new HashSet<Peab>();
		List<Peab> peabs = GetPeabs();
		List<Building> buildings = GetBuildings();
		foreach (Building b in buildings)
		{
			b.m_Workers.RemoveAll(p => !peabs.Contains(p) || employed.Contains(p));
			while (b.m_Workers.Count > WorkersWanted(b))
			{
				Peab p = b.m_Workers[b.m_Workers.Count - 1];
				b.m_Workers.Remove(p);
				if (p.m_Job != null && p.m_Job.m_Building == b)
					p.m_Job = null;
			}
			employed.UnionWith(b.m_Workers);
		}
		foreach (Building b in buildings)
		{
			foreach (Peab p in peabs)
				if (b.m_Workers.Count < WorkersWanted(b) && p.IsAdult() && !p.BoardingShip() && employed.Add(p))
					b.m_Workers.Add(p);
			b.m_Workers.ForEach(p => p.m_Profession = b.m_Data.m_Profession);
		}
		foreach (Peab p in peabs)
			if (!employed.Contains(p))
				p.m_Profession = Profession.NONE;
		return employed;
	}

	// Open jobs go to idle Peabs, prioritized first: a building's jobs to its workers, the others to free Peabs.
	void AssignJobs(HashSet<Peab> employed)
	{
		foreach (Job j in GetJobs().OrderBy(x => !x.m_Prioritized))
		{
			if ((j.m_Worker && j.m_Worker.m_Job == j) || !Job.IsPossible(this, j))
				continue;
			Peab best = null;
			float bestDist = float.MaxValue;
			foreach (Peab p in m_Peabs)
			{
				float dist = Vector3.Distance(p.transform.position, j.m_Target.transform.position);
				if (dist < bestDist && !p.m_Job && !p.IsHoldingCube() && !p.BoardingShip() && !p.InCombat() && (p.IsAdult() || j.m_AllowChildLabor)
					&& (j.m_Building ? j.m_Building.m_Workers.Contains(p) : !employed.Contains(p)))
				{
					best = p;
					bestDist = dist;
				}
			}
			if (best)
			{
				j.m_Worker = best;
				best.m_Job = j;
			}
		}
	}

	public bool WorkersNeeded()
	{
		return GetBuildings().Exists(b => b.m_Workers.Count < WorkersWanted(b));
	}

	public void GetGlobalWorkAssignments(BuildingData data, out int free, out int held, out int max)
	{
		free = held = max = 0;
		foreach (Building b in GetBuildings())
		{
			if (b.m_Data != data || !b.IsErect())
				continue;
			free += b.m_Workers.Count;
			held += b.m_DesiredWorkerCnt;
			max += c_MaxWorkers;
		}
	}

	// Adds a worker to the least staffed matching building, or takes one from the most staffed.
	void AdjustWorkers(System.Predicate<Building> match, int increment)
	{
		Building pick = null;
		foreach (Building b in GetBuildings())
		{
			int n = b.m_DesiredWorkerCnt;
			if (match(b) && b.IsErect() && (increment > 0 ? n < c_MaxWorkers : n > 0) && (!pick || (increment > 0) == (n < pick.m_DesiredWorkerCnt)))
				pick = b;
		}
		if (pick)
			pick.m_DesiredWorkerCnt += increment > 0 ? 1 : -1;
	}

	public void AdjustWorkersGlobally(BuildingData data, int increment)
	{
		AdjustWorkers(b => b.m_Data == data, increment);
	}

	public void AdjustProfession(Profession p, int increment)
	{
		AdjustWorkers(b => b.m_Data.m_Profession == p, increment);
	}

	public int GetNumAssignedToProfession(Profession p)
	{
		return GetPeabs().Count(x => x.IsAdult() && x.m_Profession == p);
	}

	public int GetWorkingPopulation()
	{
		return GetPeabs().Count(x => x.IsAdult());
	}

	//-----------------------------------------------------
	// Housing and growth
	List<House> GetHouses()
	{
		return GetBuildings().OfType<House>().Where(h => h.IsErect()).ToList();
	}

	void UpdateHousing()
	{
		List<House> houses = GetHouses();
		houses.ForEach(h => h.m_Occupancy = 0);
		foreach (Peab p in GetPeabs())
		{
			if (!houses.Contains(p.m_House) || p.m_House.m_Occupancy >= HabitationManager.c_OccupancyCapacity)
				p.m_House = houses.Find(h => h.m_Occupancy < HabitationManager.c_OccupancyCapacity);
			if (p.m_House)
				p.m_House.m_Occupancy++;
		}
	}

	public int GetTotalHousing()
	{
		return GetHouses().Count * HabitationManager.c_OccupancyCapacity;
	}

	// A child is born when the progress is full; free homes speed it up, it waits while there is no food.
	void UpdateGrowth(float dt)
	{
		int pop = GetPeabs().Count;
		int housing = GetTotalHousing();
		if (pop <= 0 || pop >= housing || GetTotalInventory().GetCountForType(Resource.FOOD) <= 0)
			return;
		m_GrowthProgress += dt * (housing - pop) * c_BirthsPerFreeHome / GameController.RealSecondsPerGameYear;
		if (m_GrowthProgress >= 1.0f)
		{
			m_GrowthProgress = 0.0f;
			House home = GetHouses().Find(h => h.m_Occupancy < HabitationManager.c_OccupancyCapacity);
			Creature.SpawnFromDataType(Data.GetCreature("Peab"), this, home.transform.localPosition);
		}
	}

	public float GetGrowthProgress() { return m_GrowthProgress; }

	public void GetPopulationByAge(out int adults, out int children)
	{
		adults = GetWorkingPopulation();
		children = GetPeabs().Count - adults;
	}

	// Children learn while teachers work.
	public float GetEducationRate(float education, float age)
	{
		return age < 16.0f ? GetNumAssignedToProfession(Profession.SCHOOL) * (1.0f - education) / GameController.RealSecondsPerGameYear : 0.0f;
	}

	// Homes and the luxuries consumed this year keep Peabs happy.
	public float GetHappinessTrend()
	{
		float pop = Mathf.Max(1, GetPeabs().Count);
		return Mathf.Min(1.0f, GetTotalHousing() / pop) * 0.75f + Mathf.Min(1.0f, m_Luxuries / pop) * 0.25f;
	}

	public void RegisterPlanetaryRecipeEffects(List<ResourceCount> consumed)
	{
		foreach (ResourceCount rc in consumed)
			if (rc.m_Resource == Resource.JEWELRY || rc.m_Resource == Resource.CLOTHES || rc.m_Resource == Resource.BOOZE || rc.m_Resource == Resource.ELECTRONICS)
				m_Luxuries += rc.m_Count;
	}

	// -1 freezing in midwinter, +1 sweltering in midsummer.
	public float GetTemperature()
	{
		return -Mathf.Cos(GameController.GetSeasonValue() * 2.0f * Mathf.PI) * c_TemperatureSwing;
	}

	public bool IsIntemperateSeason()
	{
		return Mathf.Abs(GetTemperature()) > 0.333f;
	}

	public void HandleNewYear()
	{
		foreach (GlobalYieldTally y in m_Yields)
			y.NewYear();
		foreach (Building b in GetBuildings())
			b.HandleNewYear();
		m_Luxuries = 0.0f;
	}

	//-----------------------------------------------------
	// Storage and production
	public Building GetBestStorage(Vector3 pos, ResourceCount rc)
	{
		return GetBestStorage(pos, inv => inv.GetCountForType(rc.m_Resource) > 0);
	}

	// The nearest storage with room for that many.
	public Building GetBestStorage(Vector3 pos, int space)
	{
		return GetBestStorage(pos, inv => inv.HasRoomFor(space));
	}

	Building GetBestStorage(Vector3 pos, System.Predicate<Inventory> fits)
	{
		return GetBuildings().Where(b => b.m_TreatAsStorage && fits(b.m_Inventory)).OrderBy(b => Vector3.Distance(pos, b.transform.localPosition)).FirstOrDefault();
	}

	public bool AnyStorageAvailable(ResourceCount rc)
	{
		return GetBestStorage(Vector3.zero, rc.m_Count);
	}

	public Inventory GetTotalInventory()
	{
		Inventory total = new Inventory();
		foreach (Building b in GetBuildings())
		{
			if (!b.m_TreatAsStorage)
				continue;
			total.Add(b.m_Inventory.m_Resources);
			total.m_CurSize += b.m_Inventory.m_CurSize;
			total.m_MaxSize += b.m_Inventory.m_MaxSize;
		}
		return total;
	}

	public ResourceCube FindFreeResourceCubeNearby(Vector3 pos, float radius, Resource r, int maxCount)
	{
		return Live(m_ResourceCubes).Find(c => !c.m_Held && c.m_ResourceCount.m_Resource == r && c.m_ResourceCount.m_Count < maxCount
			&& Vector3.Distance(c.transform.localPosition, pos) < radius);
	}

	public int GetProductionLimitFor(Resource r)
	{
		int limit;
		return m_ProductionLimits.TryGetValue(r, out limit) ? limit : c_DefaultProductionLimit;
	}

	public void SetProductionLimitFor(Resource r, int limit)
	{
		m_ProductionLimits[r] = limit;
	}

	// A recipe stops once the planet stocks its limit of the recipe's output.
	public bool ProductionLimitsAllow(RecipeData recipe)
	{
		Resource r = recipe.GetPrimaryOutput();
		return r == Resource.NONE || GetTotalInventory().GetCountForType(r) < GetProductionLimitFor(r);
	}

	// Richer iron and coal deposits are mined faster.
	public float GetRecipeTimeAdjustment(RecipeData recipe)
	{
		switch (recipe.GetPrimaryOutput())
		{
			case Resource.IRON: return 1.0f / m_ResourceQualityIron;
			case Resource.COAL: return 1.0f / m_ResourceQualityCoal;
		}
		return 1.0f;
	}

	public bool HasBuildingProducing(Resource r)
	{
		return GetBuildings().Exists(b => b.IsErect() && b.GetPrimaryOutput() == r);
	}

	public void LogYield(Resource r, int count, GlobalYieldTally.Source src, int nameHash = 0)
	{
		if (r != Resource.NONE && count != 0)
			m_Yields[(int)r].Contribute(count, src, nameHash);
	}

	public void LogYield(List<ResourceCount> list, GlobalYieldTally.Source src, int nameHash)
	{
		list.ForEach(rc => LogYield(rc.m_Resource, rc.m_Count, src, nameHash));
	}

	public void LogConsumption(Resource r, int count, GlobalYieldTally.Source src, int nameHash)
	{
		LogYield(r, -count, src, nameHash);
	}

	public void LogConsumption(ResourceCount rc, GlobalYieldTally.Source src, int nameHash)
	{
		LogYield(rc.m_Resource, -rc.m_Count, src, nameHash);
	}

	public void LogConsumption(List<ResourceCount> list, GlobalYieldTally.Source src, int nameHash)
	{
		list.ForEach(rc => LogYield(rc.m_Resource, -rc.m_Count, src, nameHash));
	}

	public string DescribeGlobalYield(Resource r)
	{
		return m_Yields[(int)r].Describe();
	}

	//-----------------------------------------------------
	// Rally, combat and invasions
	public void SetRallyPoint(Vector3 p)
	{
		m_RallyPoint = p;
		m_RallyActive = true;
	}

	public void ClearRallyPoint() { m_RallyActive = false; }
	public bool IsRallyPointActive() { return m_RallyActive; }
	public Vector3 GetRallyPoint() { return m_RallyPoint; }
	public float GetInvasionTimer() { return m_InvasionTimer; }

	// Every creature targets the best foe among the creatures, buildings and ships here.
	void UpdateTargets()
	{
		List<TargetMatrix> matrix = new List<TargetMatrix>();
		foreach (Creature c in GetAllCreatures())
		{
			TargetMatrix t = new TargetMatrix();
			t.SetForCreature(c);
			matrix.Add(t);
		}
		int creatures = matrix.Count;
		List<Building> buildings = new List<Building>(GetBuildings());
		buildings.AddRange(GameController.GetShips().FindAll(s => s && s.m_Planet == this));
		foreach (Building b in buildings)
		{
			TargetMatrix t = new TargetMatrix();
			t.SetForBuilding(b);
			matrix.Add(t);
		}
		TargetMatrix.SortTargets(matrix, creatures);
		for (int i = 0; i < creatures; ++i)
			((Creature)matrix[i].m_Owner).m_Target = matrix[i].m_NewTarget != null ? matrix[i].m_NewTarget.m_Owner : null;
	}

	// A colonized planet is invaded by trolls every so often, more of them the harder the game.
	void UpdateInvasion(float dt)
	{
		if (!IsColonized() || GameController.DifficultyScale <= 0.0f || GameController.IsPlanetBeingInvaded(this))
			return;
		m_InvasionTimer -= dt / GameController.RealSecondsPerGameYear;
		if (m_InvasionTimer > 0.0f)
			return;
		m_InvasionTimer = c_InvasionInterval;
		CreatureData troll = Data.GetCreature("Troll");
		Ship ship = Ship.Spawn(1);
		ship.m_Type = Ship.Type.INVASION;
		ship.m_TargetPlanet = ship.m_NextPlanet = this;
		ship.transform.position = transform.position + Random.onUnitSphere * c_InvasionDistance;
		ship.m_State.Index = (int)Ship.ShipState.TRAVELING;
		for (int i = Mathf.CeilToInt(c_MaxInvaders * GameController.DifficultyScale); i > 0; --i)
			Creature.SpawnFromDataType(troll, null, Vector3.zero).Embark(ship);
		GameController.RegisterShip(ship);
	}

	//-----------------------------------------------------
	// The surface
	public int GetFaceIndexOnSurface(Vector3 pos, out Vector3 loc)
	{
		return m_SurfaceGround.FindFaceIndexOnSurface(pos, out loc);
	}

	public void GetPointOnSurface(Vector3 pos, out Vector3 result)
	{
		m_SurfaceGround.FindPointOnSurface(pos, out result);
	}

	public int GetElevationOfPoint(Vector3 pos)
	{
		Vector3 loc;
		int i = GetFaceIndexOnSurface(pos, out loc);
		return i < 0 ? 0 : (int)m_SurfaceGround.m_Faces[i].m_ElevationTier;
	}

	public Vector3 FindLandingSpot()
	{
		FaceSet land = m_SurfaceGround.GetFaces(Surface.c_GetFacesForLandBuilding);
		return land.Count > 0 ? land[Random.Range(0, land.Count)].m_Centroid : Random.onUnitSphere * m_OceanHeight;
	}

	// The faces a building of that size covers around the anchor face, and their center.
	static FaceSet BuildingShape(Surface s, int anchor, Vector3 hitPoint, int triangleSize, out Vector3 pos)
	{
		int level = s.GetSubdivisionLevel();
		Face face = s.m_Faces[anchor];
		FaceSet set = new FaceSet();
		if (triangleSize >= 5)
		{
			foreach (short n in Surface.GetOriginalVertexNeighbors(level, face.GetOriginalVertexIndexClosestTo(hitPoint)))
				if (n >= 0)
					set.Add(s.m_Faces[n]);
		}
		else
		{
			set.Add(face);
			set.AddRange(Surface.GetOriginalFace(level, anchor).m_Neighbors.Select(i => s.m_Faces[i])
				.OrderBy(f => Vector3.Distance(f.m_Centroid, hitPoint)).Take(triangleSize - 1));
		}
		pos = Vector3.zero;
		foreach (Face f in set)
			pos += f.m_Centroid / set.Count;
		return set;
	}

	// The buildable spot nearest the hit point among the faces around the center face; else the spot at the center.
	public bool CollectBuildableFaces(Face centerFace, Vector3 hitPoint, int triangleSize, ref FaceSet occupiedFaces, ref Vector3 pos, Surface.GetFaceRequestParams rp)
	{
		Surface s = centerFace.m_Surface;
		int level = s.GetSubdivisionLevel();
		int center = s.m_Faces.IndexOf(centerFace);
		List<int> anchors = new List<int> { center };
		foreach (int v in Surface.GetOriginalFace(level, center).m_Vertices)
			foreach (short n in Surface.GetOriginalVertexNeighbors(level, v))
				if (n >= 0)
					AddOnce(anchors, (int)n);
		occupiedFaces = null;
		bool found = false;
		float bestDist = 0.0f;
		foreach (int a in anchors)
		{
			Vector3 p;
			FaceSet set = BuildingShape(s, a, hitPoint, triangleSize, out p);
			bool ok = set.TrueForAll(f => f.MatchesParams(rp));
			float dist = Vector3.Distance(p, hitPoint);
			if (occupiedFaces == null || (ok && (!found || dist < bestDist)))
			{
				occupiedFaces = set;
				pos = p;
				bestDist = dist;
				found = ok;
			}
		}
		return found;
	}

	public bool PositionRespectsBoundaries(Building b, Vector3 pos, List<Vector3> errorPositions, ref string error)
	{
		bool ok = true;
		foreach (Building other in GetBuildings())
		{
			if (other != b && Vector3.Distance(pos, other.transform.localPosition) < b.GetBoundaryRadiusTo(other))
			{
				errorPositions.Add(other.transform.position);
				error = "Another building is working this area";
				ok = false;
			}
		}
		return ok;
	}

	public void RecalculateWorkedAreas()
	{
		m_SurfaceGround.m_Faces.ForEach(f => f.m_WorkedFlags = 0);
		m_SurfaceOcean.m_Faces.ForEach(f => f.m_WorkedFlags = 0);
		foreach (Building b in GetBuildings())
		{
			Surface s = b.m_Data.m_CanBuildOnWater ? m_SurfaceOcean : m_SurfaceGround;
			foreach (int i in b.m_WorkedFaceIndices)
				if (i >= 0)
					s.m_Faces[i].m_WorkedFlags |= 1 << (int)b.m_Data.m_CollLayer;
		}
	}

	//-----------------------------------------------------
	// Meshes made from faces, children of the planet
	GameObject Attach(GameObject go)
	{
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Science.OneVec;
		return go;
	}

	GameObject CreateMeshObject(string name, Material m, Mesh mesh)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>().material = m;
		go.AddComponent<MeshFilter>().mesh = mesh;
		return Attach(go);
	}

	GameObject CreateMeshObject(string name, Material m, List<Vector3> vertices, List<int> triangles)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.normals = vertices.ConvertAll(v => v.normalized).ToArray();
		mesh.SetTriangles(triangles.ToArray(), 0);
		return CreateMeshObject(name, m, mesh);
	}

	public void GenerateWaves(Material m, List<Vector3> vertices, List<int> triangles)
	{
		CreateMeshObject("Waves", m, vertices, triangles);
	}

	public GameObject GenerateFaceGrid(Material m, FaceSet faces)
	{
		List<Vector3> vertices = null;
		List<int> triangles = null;
		faces.GenerateGridVertices(c_BorderInset, ref vertices, ref triangles);
		return vertices == null ? null : CreateMeshObject("Grid", m, vertices, triangles);
	}

	public GameObject GenerateFaceBorder(Material m, FaceSet faces)
	{
		EdgeSet edges = faces != null ? faces.CreateEdgeSet() : null;
		if (edges == null || edges.Count == 0)
			return null;
		List<Vector3> vertices = null;
		List<int> triangles = null;
		edges.GenerateBorderVertices(c_BorderInset, ref vertices, ref triangles);
		return CreateMeshObject("Border", m, vertices, triangles);
	}

	public GameObject GenerateFarmCover(Material m, int[] faceIndices)
	{
		List<Face> faces = faceIndices.Where(i => i >= 0).Select(i => m_SurfaceGround.m_Faces[i]).ToList();
		return CreateMeshObject("Farm Cover", m, m_SurfaceGround.GenerateMeshForFaces(faces));
	}

	GameObject Project(Material m, Vector3 pos, Vector3 forward, float radius, Surface.GetFaceRequestParams rp, float minHeight)
	{
		return Attach(m_SurfaceGround.GenerateProjection(m_SurfaceGround.GetFacesInSphere(pos, radius, rp), m, pos, forward, radius, minHeight));
	}

	// Also shown over the sea.
	public GameObject GenerateBorder(Material m, Vector3 pos, Vector3 forward, float radius)
	{
		return Project(m, pos, forward, radius, Surface.c_GetFacesForAnywhereDecal, m_OceanHeight);
	}

	public GameObject GenerateGroundCover(Material m, Vector3 pos, Vector3 forward, float radius)
	{
		return Project(m, pos, forward, radius, Surface.c_GetFacesForSurfaceDecal, 0.0f);
	}

	//-----------------------------------------------------
	// The view: the camera stays, the planet turns
	void UpdateView()
	{
		InputController ic = InputController.Shared();
		if (MenuController.InViewMode(MenuController.View.WORLD))
		{
			Transform cam = CameraController.GetCameraTransform();
			Vector3 axis = Vector3.zero;
			if (ic.IsOn(InputController.c_ActionRotateLeft))
				axis += cam.up;
			if (ic.IsOn(InputController.c_ActionRotateRight))
				axis -= cam.up;
			if (ic.IsOn(InputController.c_ActionRotateUp))
				axis += cam.right;
			if (ic.IsOn(InputController.c_ActionRotateDown))
				axis -= cam.right;
			if (axis != Vector3.zero)
			{
				m_IdealRotation = Quaternion.AngleAxis(c_RotateSpeed * Time.unscaledDeltaTime, axis) * m_IdealRotation;
				MissionController.LogCameraRotation();
			}
			if (ic.IsOn(InputController.c_ActionDragCameraCenter) && ic.GetMouseDelta() != Vector3.zero)
			{
				SetCameraOffset(m_CameraOffset - ic.GetMouseDelta() * c_DragSpeed);
				MissionController.LogCameraShift();
			}
			if (ic.IsJustOn(InputController.c_ActionCenterCamera))
			{
				MissionController.LogCameraRecenter();
				Recenter();
			}
		}

		if (m_LerpParam < 1.0f)
		{
			m_LerpParam = Mathf.Min(1.0f, m_LerpParam + m_LerpSpeed * Time.unscaledDeltaTime);
			float t = Ease.InOutSine(m_LerpParam, 0.0f, 1.0f);
			m_CameraOffset = Vector3.Lerp(m_LerpFromOffset, m_LerpToOffset, t);
			transform.localRotation = Quaternion.Slerp(m_LerpFromRotation, m_IdealRotation, t);
		}
		else
		{
			transform.localRotation = m_IdealRotation;
		}
		CameraController.SetOffset(m_CameraOffset);

		// the grid shows where the building being placed can go
		Building placing = Building.GetPlacementBuilding();
		if (m_GridSurface)
			m_GridSurface.SetActive(placing && placing.m_Data.m_CanBuildOnLand);
		if (m_GridOcean)
			m_GridOcean.SetActive(placing && placing.m_Data.m_CanBuildOnWater);
	}

	public Quaternion GetIdealRotation() { return m_IdealRotation; }

	public void SnapToRotation(Quaternion q)
	{
		transform.localRotation = m_IdealRotation = q;
		m_LerpParam = 1.0f;
	}

	// Turns to q and moves the camera offset over 1/speed seconds, starting at the given progress.
	public void LerpToRotation(Quaternion q, Vector3 offset, float speed, float progress)
	{
		m_LerpFromRotation = transform.localRotation;
		m_LerpFromOffset = m_CameraOffset;
		m_IdealRotation = q;
		m_LerpToOffset = offset;
		m_LerpSpeed = speed;
		m_LerpParam = progress;
	}

	public void SetCameraOffset(Vector3 offset)
	{
		m_CameraOffset = m_LerpToOffset = offset;
	}

	public void Recenter()
	{
		LerpToRotation(m_IdealRotation, Vector3.zero, c_RecenterSpeed, 0.0f);
	}

	public void ReplayIntro()
	{
		Quaternion q = m_IdealRotation;
		transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up) * q;
		LerpToRotation(q, m_CameraOffset, c_IntroSpeed, 0.0f);
	}

	public void Shake()
	{
		GetWorldObjects().ForEach(w => w.TriggerWobble());
		GetBuildings().ForEach(b => b.RequestWiggle(0.0f));
	}

	//-----------------------------------------------------
	// Save and load: one block per planet, its buildings, creatures and world objects nested in it
	static void SaveBlocks<T>(SavePropertyBlock pb, string tag, List<T> list, System.Action<T, SavePropertyBlock> save)
	{
		pb.StartTag(tag);
		foreach (T item in list.ToArray())
		{
			SavePropertyBlock block = pb.m_SaveFile.StartPropertyBlock(tag);
			save(item, block);
			pb.m_SaveFile.FinishPropertyBlock(block);
		}
		pb.EndTag();
	}

	void LoadBlocks<T>(SavePropertyBlock pb, string tag, System.Func<SavePropertyBlock, T> load, System.Action<T, SavePropertyBlock> postLoad)
	{
		foreach (SavePropertyBlock block in pb.LoadPropertyBlockList(tag))
		{
			T item = load(block);
			m_PostLoad.Add(() => postLoad(item, block));
		}
	}

	public void Save(SaveFile sf)
	{
		var w = sf.m_Writer;
		SavePropertyBlock pb = sf.StartPropertyBlock(nameof(PlanetManager));
		pb.SaveInt("DataHash", m_PlanetData.m_Name.GetHashCode());
		pb.SaveString("PlanetName", m_PlanetName);
		pb.SaveVector("Position", transform.position);
		pb.SaveQuaternion("Rotation", m_IdealRotation);
		pb.SaveVector("CameraOffset", m_CameraOffset);
		pb.SaveFloat("OceanHeight", m_OceanHeight);
		pb.SaveInt("Ecology", (int)m_Ecology);
		pb.SaveInt("QualityIron", m_ResourceQualityIron);
		pb.SaveInt("QualityCoal", m_ResourceQualityCoal);
		pb.SaveBool("RallyActive", m_RallyActive);
		pb.SaveVector("RallyPoint", m_RallyPoint);
		pb.SaveFloat("Growth", m_GrowthProgress);
		pb.SaveFloat("Invasion", m_InvasionTimer);
		pb.SaveFloat("Luxuries", m_Luxuries);
		pb.SaveResourceList("Limits", m_ProductionLimits.Select(x => new ResourceCount(x.Key, x.Value)).ToList());
		List<ResourceCube> cubes = Live(m_ResourceCubes).FindAll(c => !c.m_DeleteOnLerpComplete);
		pb.SaveResourceList("Cubes", cubes.ConvertAll(c => c.m_ResourceCount));
		pb.SaveVectorArray("CubePositions", cubes.ConvertAll(c => transform.worldToLocalMatrix.MultiplyPoint(c.transform.position)).ToArray());
		pb.StartTag("Yields");
		foreach (GlobalYieldTally y in m_Yields)
		{
			foreach (List<GlobalYieldTally.Contributor> list in new[] { y.m_ContributorsThisYear, y.m_ContributorsLastYear })
			{
				w.Write(list.Count);
				foreach (GlobalYieldTally.Contributor c in list)
				{
					w.Write((int)c.m_Source);
					w.Write(c.m_Amount);
					w.Write(c.m_SourceHash);
				}
			}
		}
		pb.EndTag();
		pb.StartTag("Ground");
		m_SurfaceGround.WriteToStreamBasic(w);
		pb.EndTag();
		pb.StartTag("Ocean");
		m_SurfaceOcean.WriteToStreamBasic(w);
		pb.EndTag();
		SaveBlocks(pb, "Buildings", GetBuildings(), (b, block) => b.Save(block));
		SaveBlocks(pb, "Creatures", GetAllCreatures(), (c, block) => c.Save(block));
		SaveBlocks(pb, "WorldObjects", GetWorldObjects(), (o, block) => o.Save(block));
		sf.FinishPropertyBlock(pb);
	}

	// The terrain comes back from the saved surfaces through the spawner's own mesh generation.
	static public PlanetManager Load(SavePropertyBlock pb)
	{
		var r = pb.m_SaveFile.m_Reader;
		pb.GoToHashedPosition("Ground");
		Surface ground = Surface.ReadFromStreamBasic(r);
		pb.GoToHashedPosition("Ocean");
		Surface ocean = Surface.ReadFromStreamBasic(r);
		Ecology ecology = (Ecology)pb.LoadInt("Ecology");
		PlanetManager pm = PlanetSpawner.GeneratePlanet(ground, ocean, ecology);
		pm.m_Ecology = ecology;
		pm.m_PlanetData = Data.GetPlanet(pb.LoadInt("DataHash"));
		pm.m_PlanetName = pb.LoadString("PlanetName");
		pm.m_OceanHeight = pb.LoadFloat("OceanHeight");
		pm.m_ResourceQualityIron = pb.LoadInt("QualityIron");
		pm.m_ResourceQualityCoal = pb.LoadInt("QualityCoal");
		pm.m_RallyActive = pb.LoadBool("RallyActive");
		pm.m_RallyPoint = pb.LoadVector("RallyPoint");
		pm.m_GrowthProgress = pb.LoadFloat("Growth");
		pm.m_InvasionTimer = pb.LoadFloat("Invasion");
		pm.m_Luxuries = pb.LoadFloat("Luxuries");
		pm.transform.position = pb.LoadVector("Position");
		pm.SnapToRotation(pb.LoadQuat("Rotation"));
		pm.SetCameraOffset(pb.LoadVector("CameraOffset"));
		foreach (ResourceCount rc in pb.LoadResourceList("Limits"))
			pm.m_ProductionLimits[rc.m_Resource] = rc.m_Count;
		pb.GoToHashedPosition("Yields");
		foreach (GlobalYieldTally y in pm.m_Yields)
			foreach (List<GlobalYieldTally.Contributor> list in new[] { y.m_ContributorsThisYear, y.m_ContributorsLastYear })
				for (int n = r.ReadInt32(); n > 0; --n)
					list.Add(new GlobalYieldTally.Contributor((GlobalYieldTally.Source)r.ReadInt32(), r.ReadInt32(), r.ReadInt32()));
		pm.LoadBlocks(pb, "Buildings", block => Building.Load(pm, block), (b, block) => b.PostLoadInit(block));
		pm.LoadBlocks(pb, "Creatures", block => Creature.Load(pm, block), (c, block) => c.PostLoadInit(block));
		pm.LoadBlocks(pb, "WorldObjects", block => WorldObject.Load(pm, block), (o, block) => o.PostLoadInit(block));
		List<ResourceCount> cubes = pb.LoadResourceList("Cubes");
		Vector3[] cubePositions = pb.LoadVectorArray("CubePositions");
		for (int i = 0; i < cubes.Count; ++i)
			ResourceCube.Create(pm, cubePositions[i], Quaternion.identity, cubes[i]);
		return pm;
	}

	// Runs once every planet and ship exists.
	public void PostLoadInit()
	{
		m_PostLoad.ForEach(a => a());
		m_PostLoad.Clear();
		RecalculateWorkedAreas();
	}
}
