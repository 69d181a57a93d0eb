/*
 * Places a nature object on a planet's surface, makes it sway when it moves or its season changes,
 * and turns it into resource cubes when harvested. SpawnFromDataType loads the prefab named by the
 * data and attaches randomly chosen art. RandomizeAtPosition or Load then set the base pose, and
 * Update, OrientToSurface, UpdateWobble and the fall animation rebuild rotation from it. Each
 * frame Update takes the planet from the parent if unset, re-snaps to the ground when the position
 * has left the base, applies the spring wobble and advances any fall. Harvesting runs through a
 * planet job whose completion calls Harvest, which ends in FinishHarvest spawning resources and
 * destroying the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldObject : MonoBehaviour
{
	public float m_WobbleScale;
	public float m_WobbleMax;
	public Vector2 m_WobbleFreqRange;
	public Peab m_JobOwner;
	public bool m_TempDoFall;
	public float m_BaseScale;
	public PlanetManager m_Planet;
	public WorldObjectData m_Data;

	protected Job m_HarvestJob;
	protected GameObject m_BaseArt;
	/// <summary>
	/// Rest pose in the parent's local space; wobble and fall rotations are applied on top of
	/// m_BaseRotation, and a localPosition differing from m_BasePosition makes Update re-snap to
	/// the ground.
	/// </summary>
	protected Vector3 m_BasePosition;
	protected Quaternion m_BaseRotation;
	protected Vector3 m_WobbleLastPosition;
	/// <summary>
	/// Wobble angles in degrees about local X and Z, clamped to ±m_WobbleMax by UpdateWobble and
	/// pulled back to zero by a spring whose velocities are m_WobbleSpeedX and m_WobbleSpeedY.
	/// </summary>
	protected Vector2 m_WobbleOffsets;
	protected float m_WobbleSpeedX;
	protected float m_WobbleSpeedY;
	protected float m_WobbleFrequency;
	protected float m_SeasonOffset;
	protected List<SeasonalSchedule> m_SeasonalSchedule;
	protected bool m_Harvested;
	protected float m_HarvestAnimInterp;
	protected float m_HarvestAnimSpeed;
	protected Quaternion m_TempHarvestQuat;

	static public WorldObject SpawnFromDataType(WorldObjectData data)
	{
		WorldObject result = null;
		string object_path = "Prefabs/Nature/" + data.m_Name;
		Object load_ob = Resources.Load(object_path);
		if (load_ob == null)
		{
			Debug.LogError("Could not load " + object_path);
		}
		GameObject load_game_ob = Object.Instantiate(load_ob) as GameObject;
		result = load_game_ob.GetComponent<WorldObject>();
		result.m_Data = data;

		// pass the art copy into it
		result.m_BaseArt = CreateBaseArtForDataType(data, result.transform);

		return result;
	}

	// keep this function separated so that it can be reused elsewhere
	static public GameObject CreateBaseArtForDataType(WorldObjectData data, Transform parent)
	{
		// With no model paths listed there is no base art and null is returned.
		if (data.m_ResourcePaths.Length > 0)
		{
			string resource_path = "Models/" + Utils.RandomString(data.m_ResourcePaths);
			Object load_ob = Resources.Load(resource_path);
			if (load_ob == null)
			{
				Debug.LogError("Could not load " + resource_path);
			}
			GameObject load_game_ob = Object.Instantiate(load_ob) as GameObject;
			// Assigning transform.parent keeps the world pose, so the prefab's own local scale and
			// rotation are saved first and reapplied under the new parent, with the art centred on
			// it.
			Vector3 local_scale = load_game_ob.transform.localScale;
			Quaternion local_rot = load_game_ob.transform.localRotation;
			load_game_ob.transform.parent = parent;
			load_game_ob.transform.localRotation = local_rot;
			load_game_ob.transform.localPosition = Vector3.zero;
			load_game_ob.transform.localScale = local_scale;
			return load_game_ob;
		}
		return null;
	}

	virtual public void Start()
	{
		m_WobbleFrequency = Random.Range(m_WobbleFreqRange.x, m_WobbleFreqRange.y);
		// A small random shift of the season value, so neighbouring objects change their seasonal
		// look on different frames.
		m_SeasonOffset = Random.Range(-0.0025f, 0.0025f);
		Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
		m_SeasonalSchedule = SeasonalSchedule.CreateList(renderers);
	}

	virtual public void Update()
	{
		if (m_Planet == null && this.transform.parent != null)
		{
			m_Planet = this.transform.parent.GetComponent<PlanetManager>();
		}

		// The position only differs from the base after something else moved the object; a
		// successful OrientToSurface resets the base so this stops, while a missed raycast retries
		// every frame.
		if (this.transform.localPosition != m_BasePosition)
		{
			OrientToSurface();
		}

		UpdateWobble();

		// UpdateList returning true gives the object a random wobble kick.
		if (SeasonalSchedule.UpdateList(m_SeasonalSchedule, GameController.GetSeasonValue() + m_SeasonOffset))
		{
			TriggerWobble();
		}

		if (m_Harvested)
		{
			// Progress grows by at most 1 per frame and is cubed, so the fall starts slow and
			// speeds up: at progress 0.5 the tilt is 0.125 of m_TempHarvestQuat. Once the cubed
			// value reaches 1 the post-harvest sound plays and the object is removed.
			m_HarvestAnimInterp += Mathf.Min(1.0f, Time.deltaTime * m_HarvestAnimSpeed);
			float interp = Mathf.Pow(m_HarvestAnimInterp, 3.0f);
			this.transform.localRotation = m_BaseRotation;
			this.transform.localRotation *= Quaternion.Slerp(Quaternion.identity, m_TempHarvestQuat, interp);
			if (interp >= 1.0f)
			{
				AudioController.PlayAudio(m_Data.m_AudioHarvestPost);
				FinishHarvest();
			}
		}
	}

	virtual public void OfflineUpdate()
	{
		// Skips the fall animation and completes a pending harvest at once.
		if (m_Harvested)
		{
			FinishHarvest();
		}
	}

	public void RandomizeAtPosition(Vector3 position)
	{
		m_BasePosition = this.transform.localPosition = position;

		// The position's direction from the local origin is taken as up; two cross products with a
		// random vector give a forward perpendicular to it, so the object stands on the surface
		// with a random heading.
		Vector3 normal = this.transform.localPosition.normalized;
		Vector3 tangent = Vector3.Cross(normal, Random.onUnitSphere);
		Vector3 binormal = Vector3.Cross(normal, tangent);
		this.transform.localRotation = Quaternion.LookRotation(binormal, normal);
		m_BaseRotation = this.transform.localRotation;
	}

	protected void OrientToSurface()
	{
		Vector3 position = this.transform.position;
		Vector3 normal = position.normalized;
		// Casts from 0.25 units above the object toward the origin, far enough to reach it; on a
		// hit the object moves to the hit point and re-aligns its up with the new direction while
		// keeping its current heading.
		Vector3 raycast_from = position + normal * 0.25f;
		Ray ray = new Ray(raycast_from, -normal);
		RaycastHit hit;
		int layer_mask = 512;
		if (Physics.Raycast(ray, out hit, raycast_from.magnitude, layer_mask))
		{
			this.transform.position = hit.point;

			Vector3 ideal_normal = this.transform.position.normalized;
			Vector3 tangent = Vector3.Cross(ideal_normal, this.transform.forward);
			Vector3 binormal = Vector3.Cross(ideal_normal, tangent);
			this.transform.rotation = Quaternion.LookRotation(binormal, ideal_normal);
			m_BasePosition = this.transform.localPosition;
			m_BaseRotation = this.transform.localRotation;
		}
	}

	public void TriggerWobble()
	{
		// Kicks each axis by up to ±m_WobbleMax; the sum is clamped on the next UpdateWobble.
		m_WobbleOffsets.x += m_WobbleMax * Random.Range(-1.0f, 1.0f);
		m_WobbleOffsets.y += m_WobbleMax * Random.Range(-1.0f, 1.0f);
	}

	protected void UpdateWobble()
	{
		// Needs m_Planet set; a zero or negative wobble setting leaves rotation untouched.
		if (m_WobbleScale <= 0.0f || m_WobbleMax <= 0.0f) { return; }

		// Frame-to-frame movement of the position, rotated by the planet's ideal rotation, feeds
		// the wobble. m_WobbleLastPosition starts at zero, so the first call treats the whole
		// position as movement, which the clamp limits to m_WobbleMax.
		Vector3 position = m_Planet.GetIdealRotation() * this.transform.localPosition;
		Vector3 delta = position - m_WobbleLastPosition;
		m_WobbleLastPosition = position;

		float delta_seconds = Time.unscaledDeltaTime;

		TweakGroup g = Tweak.GetGroup("WorldObject");

		float frequency = m_WobbleFrequency;
		Vector3 world_right = this.transform.right;
		Vector3 world_up = this.transform.forward;

		float scale_factor = m_WobbleScale * (float)g["WobbleScaleFactor"];
		float damping = (float)g["WobbleDamp"];
		float impulse_y = Vector3.Dot(delta, world_up) * scale_factor;
		float impulse_x = Vector3.Dot(delta, world_right) * scale_factor;

		// Movement along the object's forward tips it about X in the opposite sense, and movement
		// along its right tips it about Z.
		m_WobbleOffsets.x = Mathf.Clamp(m_WobbleOffsets.x - impulse_y, -m_WobbleMax, m_WobbleMax);
		m_WobbleOffsets.y = Mathf.Clamp(m_WobbleOffsets.y + impulse_x, -m_WobbleMax, m_WobbleMax);

		// spring use frequency and damping!
		m_WobbleOffsets.x = Science.Spring(m_WobbleOffsets.x, 0.0f, ref m_WobbleSpeedX, frequency, damping, delta_seconds);
		m_WobbleOffsets.y = Science.Spring(m_WobbleOffsets.y, 0.0f, ref m_WobbleSpeedY, frequency, damping, delta_seconds);

		// Rotation is rebuilt from the base each frame, so offsets never accumulate into the pose.
		this.transform.localRotation = m_BaseRotation;
		if (m_WobbleOffsets.x != 0.0f)
		{
			this.transform.localRotation *= Quaternion.AngleAxis(m_WobbleOffsets.x, Science.UnitX);
		}
		if (m_WobbleOffsets.y != 0.0f)
		{
			this.transform.localRotation *= Quaternion.AngleAxis(m_WobbleOffsets.y, Science.UnitZ);
		}
	}

	virtual public void Harvest(Job job)
	{
		TweakGroup tweaks = Tweak.GetGroup("WorldObject");
		AudioController.PlayAudio(m_Data.m_AudioHarvested);

		// With m_TempDoFall the object tips by the tweaked Fall Angle about a random horizontal
		// axis before finishing; otherwise resources spawn at once.
		if (m_TempDoFall)
		{
			m_Harvested = true;
			m_HarvestAnimInterp = 0.0f;
			m_HarvestAnimSpeed = (float)tweaks["Fall Speed"];
			m_TempHarvestQuat = Quaternion.AngleAxis((float)tweaks["Fall Angle"], new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f)));
		}
		else
		{
			FinishHarvest();
		}
	}

	public void SpawnResourcesForData(WorldObjectData data, Building owner = null, bool try_to_accumulate = false)
	{
		for (int i = 0, l = data.m_Resources.Length; i < l; ++i)
		{
			// Each entry rolls separately: m_Chance 0.25 spawns in about a quarter of calls, and 1
			// or more always spawns.
			if (Random.Range(0.0f, 1.0f) > data.m_Resources[i].m_Chance)
			{
				continue;
			}
			// Cubes are lifted along up by 0.03 plus 0.01 per entry index (0.03, 0.04, 0.05),
			// jittered by up to 0.01, then pushed 0.03 further out from the origin.
			Vector3 pos = (this.transform.localPosition + this.transform.up * (0.01f * i + 0.03f)) + (Random.onUnitSphere * 0.01f);
			pos += pos.normalized * 0.03f;
			Resource resource = data.m_Resources[i].m_Resource;
			int count = data.m_Resources[i].m_Count;
			ResourceCube.Create(m_Planet, pos, Random.rotation, new ResourceCount(resource, count), try_to_accumulate);
			// Yields count as building output when an owner is given, otherwise as harvest.
			if (owner != null)
			{
				m_Planet.LogYield(resource, count, GlobalYieldTally.Source.BUILDING, owner.m_Data.m_NameHash);
			}
			else
			{
				m_Planet.LogYield(resource, count, GlobalYieldTally.Source.HARVEST);
			}
		}
	}

	virtual public void FinishHarvest()
	{
		SpawnResourcesForData(m_Data);
		GameObject.Destroy(this.gameObject);
	}

	public void SetPlanet(PlanetManager planet)
	{
		m_Planet = planet;
	}

	public void SetSproingFactor(float p, float overshoot, float stiffness)
	{
		p = Mathf.Clamp01(p);
		// Height follows an elastic ease and both horizontal axes an overshoot ease of the clamped
		// progress, each multiplied by m_BaseScale.
		float height_factor = Ease.OutElastic(p, 0.0f, 1.0f, 2.0f, stiffness);
		float width_factor = Ease.OutOvershoot(p, 0.0f, 1.0f, overshoot);
		this.transform.localScale = new Vector3(width_factor, height_factor, width_factor) * m_BaseScale;
	}

	public void SetNeedsHarvesting(bool on)
	{
		// Ignored once a harvest has begun. Turning it on twice keeps one job; turning it off
		// deactivates the job and drops the reference.
		if (m_Harvested) { return; }
		if (on == true && !m_HarvestJob)
		{
			m_HarvestJob = m_Planet.CreateJob(gameObject, Job.Type.HARVEST, m_Data.m_HarvestTime);
			m_HarvestJob.m_OnComplete = Harvest;
		}
		else if (on == false && m_HarvestJob)
		{
			m_HarvestJob.m_Active = false;
			m_HarvestJob = null;
		}
	}

	public void OnClick()
	{
		Debug.Log("Clicked on world object");
	}

	virtual public void Save(SavePropertyBlock pb)
	{
		pb.SaveVector("Position", m_BasePosition);
		pb.SaveQuaternion("Rotation", m_BaseRotation);
		pb.SaveVector("Scale", this.transform.localScale);
		// The data is stored as the hash of its name, which Load resolves through
		// Data.GetWorldObject.
		pb.SaveInt("DataHash", m_Data.m_Name.GetHashCode());
	}

	static public WorldObject Load(PlanetManager pm, SavePropertyBlock pb)
	{
		int wod_hash = pb.LoadInt("DataHash");
		WorldObjectData data = Data.GetWorldObject(wod_hash);
		WorldObject nature = WorldObject.SpawnFromDataType(data);
		nature.transform.parent = pm.transform;
		WorldObject nature_script = nature.GetComponent<WorldObject>();
		nature_script.m_Data = data;
		pm.RegisterWorldObject(nature_script);
		nature_script.m_BasePosition = pb.LoadVector("Position");
		nature_script.m_BaseRotation = pb.LoadQuat("Rotation");
		nature_script.transform.localPosition = nature_script.m_BasePosition;
		nature_script.transform.localRotation = nature_script.m_BaseRotation;
		nature_script.transform.localScale = pb.LoadVector("Scale");
		// m_BaseScale is taken from the saved X scale.
		nature_script.m_BaseScale = nature_script.transform.localScale.x;
		return nature_script;
	}

	virtual public void PostLoadInit(SavePropertyBlock pb)
	{
	}
}
