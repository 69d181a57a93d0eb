/*
 * Drives one building object from placement through construction and production to demolition,
 * plus its save and load. A building starts in PLACEMENT, where each Update calls UpdatePlacement
 * to follow the mouse over a planet, pick surface faces and report errors. A click released inside
 * a small deadzone runs FinalizePlacement, which claims faces and either goes straight to ERECT or
 * hands the hidden object to a construction site. While ERECT, Update runs recipe selection,
 * inventory stocking and smoke effects, and the craft jobs it creates call back into
 * OnCompleteRecipe and OnProgressRecipe. The static fields share placement and deadzone state
 * across all buildings. Load spawns and restores a building, and PostLoadInit must run afterwards
 * to rebuild derived state and re-mark occupied faces.
 */
using UnityEngine;
using System.Collections.Generic;

public class Building : MonoBehaviour
{
    /// <summary>
    /// Stored in m_State as an int and saved by that int, so reordering these values changes how
    /// saved State values are read back.
    /// </summary>
    public enum State
    {
        PLACEMENT,
        ERECTING,
        ERECT,
        DESTRUCTING
    }

    public bool m_Active = true;
    public BuildingData m_Data;
    public StateMachine m_State;
    public PlanetManager m_Planet;
    public Inventory m_Inventory;
    public YieldTally m_YieldTally;
    public BoundaryMarker m_PlacementBoundary;
    public ConstructionGuide m_ConstructionGuide;
    public float m_PlacementRotation;
    public float m_PlacementRotationSpeed;
    public float m_CollisionRadius;
    /// <summary>
    /// A non-zero value is copied to each craft job's m_SpecialHeight in UpdateRecipes.
    /// </summary>
    public float m_CustomWorkHeight; // used to force a worker to stand at a certain y (but still walk around the surface)
    public bool m_TreatAsStorage = false;
    /// <summary>
    /// Reset to NONE and a fill of 1 at the start of every Update, so an icon only shows while some
    /// check in that frame requests it.
    /// </summary>
    public UIWorldIcon.Style m_RequestedIcon;
    public float m_RequestedIconFill;
    public float m_Health = 0.5f;
    /// <summary>
    /// Holds up to six surface face indices; unused slots are -1, and FinalizePlacement and
    /// OccupiesAnyFace rely on the used slots coming first.
    /// </summary>
    public int[] m_OccupiedFaceIndices; // the set of faces covered by the art
    public int[] m_WorkedFaceIndices; // the set of faces touched by the building
    /// <summary>
    /// Parallel to m_Data.m_WorkingRecipes index by index; it is created in FinalizePlacement or
    /// restored by Load, and UpdateRecipes and UpdateStockingList index it with the recipe list's
    /// count.
    /// </summary>
    public bool[] m_ActiveRecipes; // b/c we can't count on data.m_WorkingRecipes to never change
    public List<ResourceCount> m_KeepStocked;
    public List<Vector3> m_SmokePoints;
    protected List<ParticleSystem> m_SmokeVFX;
    public Creature.Faction m_Faction = Creature.Faction.PEAB;
    protected List<Job> m_Jobs;
    public List<Peab> m_Workers;
    public int m_DesiredWorkerCnt;
    protected GameObject m_Art;

    /// <summary>
    /// Both wiggle values use -1 as the idle marker; UpdateWiggle only acts on them when they are
    /// zero or more.
    /// </summary>
    protected float m_WiggleDelay = -1.0f;
    protected float m_WiggleParameter = -1.0f;
    protected bool m_ManageStocking = true;
    protected bool m_MouseOver;
    /// <summary>
    /// Set to 3 seconds on each recipe progress callback and counted down in UpdateEffects; smoke
    /// plays while it stays positive.
    /// </summary>
    protected float m_WorkActiveTimer;
    /// <summary>
    /// Set to 0.5 seconds after a placement click so that the same click does not also open the
    /// info panel through OnClick.
    /// </summary>
    protected float m_IgnoreClickTimer;
    /// <summary>
    /// Runs from 1 down to 0 during the pop-in scale animation after construction; 0 means no
    /// animation.
    /// </summary>
    protected float m_AppearParameter;

    public Building()
    {
        // Every new building begins in PLACEMENT, which is what makes a freshly spawned building
        // follow the mouse.
        m_State = new StateMachine((int)State.PLACEMENT);
        m_Inventory = new Inventory();
        m_YieldTally = new YieldTally();
        m_Jobs = new List<Job>();
        m_TreatAsStorage = false;

        m_Workers = new List<Peab>();

        // Six slots matches the fixed loop in UpdatePlacement that resets every slot to -1 and the
        // number of face counts its forward-direction switch handles.
        m_OccupiedFaceIndices = new int[6];
        // Starts empty rather than null so Destruct and WorksFace can loop over it before a work
        // area was ever computed.
        m_WorkedFaceIndices = new int[0];
    }

    /// <summary>
    /// Loads the generic prefab for the data name, then adds a model from data.m_PrefabPaths; a
    /// variant of 0 or one past the array's end falls back to the first path, so variant 5 with
    /// three paths uses path 0.
    /// </summary>
    public static Building SpawnFromDataType(BuildingData data, int art_variant = 0)
    {
        // load the generic thing
        string prefab_path = "Prefabs/Buildings/" + data.m_Name;
        Object prefab = Resources.Load(prefab_path);
        if (!prefab)
        {
            Debug.LogError("Could not load " + prefab_path);
        }
        GameObject obj = GameObject.Instantiate(prefab) as GameObject;
        Building building = obj.GetComponent<Building>();

        // Assigned right after instantiation and before anything reads it, since Update and
        // UpdatePlacement use m_Data on the next frame.
        building.m_Data = data;

        string prefab_name = data.m_PrefabPaths[0];
        if (art_variant > 0 && art_variant < data.m_PrefabPaths.Length)
        {
            prefab_name = data.m_PrefabPaths[art_variant];
        }
        if (!string.IsNullOrEmpty(prefab_name))
        {
            string specific_path = "Models/Buildings/" + prefab_name;
            Object specific_prefab = Resources.Load(specific_path);
            if (!specific_prefab)
            {
                Debug.LogError("Could not load " + specific_path);
            }
            else
            {
                building.m_Art = GameObject.Instantiate(specific_prefab) as GameObject;
                building.m_Art.transform.parent = obj.transform;
                building.m_Art.transform.localPosition = Vector3.zero;

                // Collects mesh filters from the whole hierarchy, including the base prefab's own
                // meshes, not only the model just added.
                MeshFilter[] mesh_filters = building.GetComponentsInChildren<MeshFilter>();
                for (int i = 0; i < mesh_filters.Length; ++i)
                {
                    // Each mesh gets a collider for raycasts and a propagator pointing at the
                    // root, so clicks and hovers on any part of the art reach the Building
                    // component.
                    MeshCollider collider = mesh_filters[i].transform.gameObject.AddComponent<MeshCollider>();
                    collider.sharedMesh = mesh_filters[i].mesh;
                    NguiEventPropagator propagator = mesh_filters[i].transform.gameObject.AddComponent<NguiEventPropagator>();
                    propagator.m_Target = building.gameObject;
                }
            }
        }

        return building;
    }

    /// <summary>
    /// Returns the building currently being placed, or null once a placement click finalizes or
    /// discards it.
    /// </summary>
    public static Building GetPlacementBuilding()
    {
        return s_ActivePlacementBuilding;
    }

    /// <summary>
    /// True while a placement is pending and the mouse has not moved far since the button went
    /// down, which lets other code tell a placement click from a drag.
    /// </summary>
    public static bool PlacementDeadzoneActive()
    {
        return s_ActivePlacementBuilding != null && s_PlacementClickDeadzoneActive;
    }

    public virtual void Update()
    {
        m_RequestedIcon = UIWorldIcon.Style.NONE;
        m_RequestedIconFill = 1.0f;

        switch ((State)m_State.Index)
        {
            case State.PLACEMENT:
                {
                    // UpdatePlacement creates a fresh boundary marker and construction guide each
                    // frame, so last frame's ones are destroyed first to avoid piling up.
                    if (m_PlacementBoundary)
                    {
                        Destroy(m_PlacementBoundary.gameObject);
                    }
                    if (m_ConstructionGuide)
                    {
                        Destroy(m_ConstructionGuide.gameObject);
                    }

                    // hide while placement is updating
                    transform.localScale = Vector3.zero;

                    List<Vector3> error_positions = new List<Vector3>();
                    string main_error_reason;
                    // A failed position can still set an error reason, so the error display below
                    // depends on the reason and the parent reset depends on the result.
                    bool valid_pos = UpdatePlacement(out main_error_reason, ref error_positions);
                    if (main_error_reason != null)
                    {
                        PropertyMarker marker = MenuController.GetPropertyMarker();
                        for (int i = 0; i < error_positions.Count; ++i)
                        {
                            marker.ShowErrorAtPos(error_positions[i]);
                        }
                        marker.SetText(Localize.Text(main_error_reason), Color.red);
                    }
                    else
                    {
                        PropertyMarker marker = MenuController.GetPropertyMarker();
                        marker.SetText(Localize.Text(m_Data.m_PropertyMarkerTag), Color.white);
                    }

                    // Clearing m_Planet here is what makes a release on an invalid spot destroy
                    // the object instead of finalizing it.
                    if (!valid_pos)
                    {
                        transform.parent = null;
                        m_Planet = null;
                    }

                    // Recording the press position starts the deadzone; the release only counts as
                    // a placement if the mouse stayed close.
                    if (Input.GetMouseButtonDown(0))
                    {
                        s_PlacementClickDeadzoneActive = true;
                        s_PlacementClickDeadzoneCenter = Input.mousePosition;
                    }

                    if (s_PlacementClickDeadzoneActive)
                    {
                        float dist = Vector3.Distance(s_PlacementClickDeadzoneCenter, Input.mousePosition);
                        // The allowed drift is a fraction of screen width: with s_DeadzoneFactor
                        // at 200, a 1920-pixel-wide screen allows 9.6 pixels before the press
                        // becomes a camera drag.
                        if (dist > (Screen.width / s_DeadzoneFactor))
                        {
                            s_PlacementClickDeadzoneActive = false;
                        }
                    }

                    // Runs once per confirmed click; s_ActivePlacementBuilding is cleared first so
                    // nothing treats this object as still being placed after it finalizes or is
                    // destroyed.
                    if (Input.GetMouseButtonUp(0) && s_PlacementClickDeadzoneActive)
                    {
                        s_ActivePlacementBuilding = null;

                        PropertyMarker marker = MenuController.GetPropertyMarker();
                        marker.gameObject.SetActive(false);

                        if (m_Planet)
                        {
                            FinalizePlacement();
                        }
                        else
                        {
                            Destroy(gameObject);
                        }

                        // Holding shift spawns another building of the same type, which starts in
                        // PLACEMENT and so keeps placement mode going for repeated building.
                        if( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
                        {
                            SpawnFromDataType( m_Data );
                        }

                        // Blocks OnClick for half a second so the same release does not open this
                        // building's info.
                        m_IgnoreClickTimer = 0.5f;

                        // FinalizePlacement hands the guide to a construction site and nulls the
                        // field when one is made, so this only destroys a guide that was not
                        // handed on.
                        if( m_ConstructionGuide )
                        {
                            Destroy(m_ConstructionGuide.gameObject);
                        }
                    }
                }
                break;

            case State.ERECT:
                {
                    if (m_Active)
                    {
                        UpdateRecipes();

                        // ManageStockingInventory returning false sends control to the
                        // per-resource check below, which picks the warning icon.
                        if (ManageStockingInventory(m_KeepStocked))
                        {
                            // all good
                        }
                        else if (m_KeepStocked != null)
                        {
                            switch (m_Data.m_InfoDisplayType)
                            {
                                case BuildingData.InfoDisplayType.PRODUCTION:
                                    {
                                        // The check uses the planet-wide total, not this
                                        // building's own inventory, so the icon shows only when
                                        // the whole planet lacks a resource.
                                        Inventory inv = m_Planet.GetTotalInventory();
                                        for (int i = 0; i < m_KeepStocked.Count; ++i)
                                        {
                                            ResourceCount required_rc = m_KeepStocked[i];
                                            // Requirements with zero or negative counts are
                                            // ignored; with a requirement of 4 ENERGY and 2 on the
                                            // planet, the icon becomes MISSING_POWER.
                                            if (required_rc.m_Count <= 0)
                                            {
                                                continue;
                                            }
                                            int have = inv.GetCountForType(required_rc.m_Resource);
                                            if (have < required_rc.m_Count)
                                            {
                                                if (required_rc.m_Resource == Resource.ENERGY)
                                                {
                                                    m_RequestedIcon = UIWorldIcon.Style.MISSING_POWER;
                                                }
                                                else
                                                {
                                                    m_RequestedIcon = UIWorldIcon.Style.MISSING_INGREDIENTS;
                                                }
                                                m_RequestedIconFill = 1.0f;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // An inactive building still runs stocking with no requirements, so its
                        // existing stocking jobs are managed rather than left unchecked.
                        ManageStockingInventory(null);
                    }

                    UpdateEffects();
                }
                break;
        }

        UpdateWiggle();

        // Uses unscaled time so the click lock lasts half a real second even when the game is
        // paused or sped up.
        m_IgnoreClickTimer -= Time.unscaledDeltaTime;

        // Drops jobs that test false through their bool conversion, so the list only holds jobs
        // still alive; other methods also guard against dead entries.
        m_Jobs.RemoveAll(x => !x);
    }

    /// <summary>
    /// The offline path runs exactly the same logic as a normal frame.
    /// </summary>
    public virtual void OfflineUpdate()
    {
        Update();
    }

    /// <summary>
    /// Returns true only when the building may be placed at the spot under the mouse;
    /// main_error_reason is set for the rules that block it, and error_positions is filled by the
    /// boundary check for markers.
    /// </summary>
    private bool UpdatePlacement(out string main_error_reason, ref List<Vector3> error_positions)
    {
        main_error_reason = null;

        PropertyMarker marker = MenuController.GetPropertyMarker();
        marker.gameObject.SetActive(true);
        marker.SetText(null, Color.white);
        marker.ClearErrorIndicators();

        // Set every placement frame so GetPlacementBuilding reports this building while it is
        // being moved.
        s_ActivePlacementBuilding = this;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        bool is_valid_pos = true;

        RaycastHit hit_info;
        // A miss within 100 units, or a hit on an object that is not part of a planet, returns
        // false with no error reason, so the marker shows no text.
        if (!Physics.Raycast(ray, out hit_info, 100.0f, 2560))
        {
            return false;
        }

        PlanetManager pm = hit_info.collider.gameObject.GetComponentInParent<PlanetManager>();
        if (!pm)
        {
            return false;
        }

        // The collider's layer decides water versus land, which picks both the surface to search
        // and the face request parameters.
        bool isWater = hit_info.collider.gameObject.layer == 11;
        bool isLand = !isWater;
        // Face lookups work in the planet's local space, so the world hit point is converted with
        // the planet's inverse transform first.
        Vector3 hit_point_in_planet_space = pm.transform.worldToLocalMatrix.MultiplyPoint(hit_info.point);

        // find the initial center face
        Face center_face;
        int center_face_index;
        Surface.GetFaceRequestParams rp;
        if (isLand)
        {
            rp = Surface.c_GetFacesForLandBuilding;
            center_face = pm.m_SurfaceGround.GetFaceForPoint(hit_point_in_planet_space, rp);
        }
        else
        {
            rp = Surface.c_GetFacesForWaterBuilding;
            center_face = pm.m_SurfaceOcean.GetFaceForPoint(hit_point_in_planet_space, rp);
        }
        if (center_face == null)
        {
            return false; // nothing under the mouse (or no hit above water for some reason)
        }

        // The index within the surface's face list is what later code stores and compares, rather
        // than the face object.
        center_face_index = center_face.m_Surface.m_Faces.IndexOf(center_face);

        // The excluded flags depend on the building's collision layer, so buildings on different
        // layers can share faces; the flags are cleared again before the work area is grown.
        switch (m_Data.m_CollLayer)
        {
            case BuildingCollisionLayer.OCEAN:
                rp.m_ExcludedWorkFlags = 2;
                break;
            case BuildingCollisionLayer.SURFACE:
                rp.m_ExcludedWorkFlags = 1;
                break;
            case BuildingCollisionLayer.SUBTERRANEAN:
                rp.m_ExcludedWorkFlags = 4;
                break;
            default:
                break;
        }

        // attempt to grab the immediate faces under the building, but this may fail
        Vector3 attempted_pos = hit_point_in_planet_space;
        FaceSet attempted_occupied_faces = null;
        if (m_Data.m_TriangleSize > 0)
        {
            // This first pass uses decal parameters only to get a footprint for the construction
            // guide, so the wrong-terrain errors below can still draw it.
            pm.CollectBuildableFaces(center_face, hit_point_in_planet_space, m_Data.m_TriangleSize, ref attempted_occupied_faces, ref attempted_pos, Surface.c_GetFacesForAnywhereDecal);
        }

        // The two terrain checks return at once with the guide in its error state, before any room
        // or boundary checks run.
        if (isWater && !m_Data.m_CanBuildOnWater)
        {
            main_error_reason = "Must be built on land";
            m_ConstructionGuide = ConstructionGuide.Create(this, pm, attempted_occupied_faces, true);
            return false;
        }
        if (isLand && !m_Data.m_CanBuildOnLand)
        {
            main_error_reason = "Must be built on water";
            m_ConstructionGuide = ConstructionGuide.Create(this, pm, attempted_occupied_faces, true);
            return false;
        }

        // final_pos starts at the hit point and CollectBuildableFaces may move it so the footprint
        // avoids faces that can't be built on.
        Vector3 final_pos = hit_point_in_planet_space;
        FaceSet final_occupied_faces = null;
        if (m_Data.m_TriangleSize > 0)
        {
            // pull the building away from the faces we can't build on
            bool found_nearby = pm.CollectBuildableFaces(center_face, hit_point_in_planet_space, m_Data.m_TriangleSize, ref final_occupied_faces, ref final_pos, rp);

            // When no fitting spot exists nearby, the message depends on whether any collected
            // face is already occupied; if none is, the blocking faces are taken to be worked by
            // another building.
            if (!found_nearby)
            {
                // there was no nearby spot that would keep us within the same type of faces

                bool any_occupied = false;
                foreach (Face face in final_occupied_faces)
                {
                    if (face.m_Occupied)
                    {
                        any_occupied = true;
                        break;
                    }
                }

                if (any_occupied)
                {
                    main_error_reason = "Not enough room";
                }
                else
                {
                    main_error_reason = "Another building is working this area";
                }
                m_ConstructionGuide = ConstructionGuide.Create(this, pm, final_occupied_faces, true);
                return false;
            }

            // A valid footprint with at least one face gets a guide in its normal, non-error
            // state.
            if (final_occupied_faces.Count > 0)
            {
                m_ConstructionGuide = ConstructionGuide.Create(this, pm, final_occupied_faces, false);
            }
        }

        // handle boundary conditions
        string boundary_error = null;
        // Boundary failure marks the spot invalid but keeps going, so the building is still
        // positioned, rotated and shown with error markers.
        if (!pm.PositionRespectsBoundaries(this, final_pos, error_positions, ref boundary_error))
        {
            is_valid_pos = false;
            // An earlier error takes priority; the boundary message only fills an empty reason,
            // and only then is the guide switched to its error look.
            if (string.IsNullOrEmpty(main_error_reason))
            {
                main_error_reason = boundary_error;
                if (m_ConstructionGuide)
                {
                    m_ConstructionGuide.SetError(true);
                }
            }
        }

        // create regions around this building (mostly for farms)
        if (m_Data.m_WorkNeighborCnt > 0 && m_Data.m_ZoneType != BuildingZoneType.ANYWHERE)
        {
            // This radius is only computed here and not passed on; the work area size comes from
            // the neighbor ring count below.
            float r = Mathf.Max(m_Data.m_CollisionRadius, m_Data.m_WorkingRadius);
            FaceSet final_work_faces = new FaceSet();
            if (final_occupied_faces != null && final_occupied_faces.Count > 0)
            {
                final_work_faces.AddRange(final_occupied_faces);
            }
            else
            {
                final_work_faces.Add(center_face);
            }

            // The ring growth itself uses rp with no excluded flags, so the grown area is not
            // limited by the layer flags set earlier.
            rp.m_ExcludedWorkFlags = 0; // changing focus from covers to workers
            // Each pass adds one ring of neighbors, so a count of 2 grows the footprint by two
            // rings.
            for (int i = 0; i < m_Data.m_WorkNeighborCnt; ++i)
            {
                final_work_faces.GrowWithOriginalNeighbors(rp);
            }

            m_PlacementBoundary = BoundaryMarker.Create(this, pm, final_work_faces);
            if (m_PlacementBoundary)
            {
                m_PlacementBoundary.SetAsPlacementMarker();
            }

            // Worked indices are rebuilt even for an invalid spot, so they always reflect the
            // latest preview area.
            m_WorkedFaceIndices = new int[final_work_faces.Count];
            for (int i = 0; i < final_work_faces.Count; ++i)
            {
                m_WorkedFaceIndices[i] = final_work_faces[i].m_Surface.m_Faces.IndexOf(final_work_faces[i]);
            }
        }

        // rotation
        TweakGroup misc_tweaks = Tweak.GetGroup("Misc");
        // Rotation speed and acceleration come from tweakable settings, and all time steps use
        // unscaled time so rotating works while the game is paused.
        InputController ic = InputController.Shared();
        float target_speed = (float)misc_tweaks["Building Rotation Speed"];
        float accel = (float)misc_tweaks["Building Rotation Accel"];
        if (ic.IsOn(InputController.c_ActionRotateClockwise))
        {
            // Clamping to zero or more means turning clockwise never keeps a leftover
            // counter-clockwise speed, and the next line applies the speed over the frame.
            m_PlacementRotationSpeed = Mathf.Max(0.0f, Science.Delt(m_PlacementRotationSpeed, target_speed, accel * Time.unscaledDeltaTime));
            m_PlacementRotation += m_PlacementRotationSpeed * Time.unscaledDeltaTime;
        }
        else if (ic.IsOn(InputController.c_ActionRotateCounterClockwise))
        {
            m_PlacementRotationSpeed = Mathf.Min(0.0f, Science.Delt(m_PlacementRotationSpeed, -target_speed, accel * Time.unscaledDeltaTime));
            m_PlacementRotation += m_PlacementRotationSpeed * Time.unscaledDeltaTime;
        }
        else
        {
            // Releasing both rotate inputs stops rotation at once; the angle itself is kept for
            // the next frame.
            m_PlacementRotationSpeed = 0.0f;
        }
        // The accumulated angle is wrapped with Science.WrapAngle on every frame.
        m_PlacementRotation = Science.WrapAngle(m_PlacementRotation);

        // interface back to the planet and physical location tx
        m_Planet = pm;
        // Parenting to the planet makes final_pos, a planet-space point, the building's local
        // position.
        transform.parent = pm.transform;
        transform.localPosition = final_pos;

        // compute forward direction
        Vector3 compute_forward = Science.UnitX;
        // The starting forward depends on footprint size: toward a vertex for one or four faces,
        // along the two outer vertices for two, perpendicular to the outer edge for three, and
        // toward the first face's centroid for five or six.
        if (final_occupied_faces != null)
        {
            switch (final_occupied_faces.Count)
            {
                case 1:
                case 4:
                    {
                        Face a = final_occupied_faces[0];
                        compute_forward = a.m_Surface.m_Vertices[a.m_Vertices[0]] - final_pos;
                        compute_forward.Normalize();
                    }
                    break;
                // For two faces, forward runs from the second face's outer vertex to the first
                // face's outer vertex, which aligns the building with the pair.
                case 2:
                    {
                        Face first = final_occupied_faces[0];
                        int vert_not_shared = first.VertexNotSharedWithNeighbor(final_occupied_faces[1]);
                        int other_vert_not_shared = final_occupied_faces[1].VertexNotSharedWithNeighbor(first);
                        compute_forward = first.m_Surface.m_Vertices[vert_not_shared] - first.m_Surface.m_Vertices[other_vert_not_shared];
                        compute_forward.Normalize();
                    }
                    break;
                // Removing the component along the line across the two outer vertices leaves only
                // the part pointing from the first face's centroid toward that edge.
                case 3:
                    {
                        Surface s = final_occupied_faces[0].m_Surface;
                        int vert_not_shared = final_occupied_faces[1].VertexNotSharedWithNeighbor(final_occupied_faces[0]);
                        int other_vert_not_shared = final_occupied_faces[2].VertexNotSharedWithNeighbor(final_occupied_faces[0]);
                        Vector3 line_across = s.m_Vertices[vert_not_shared] - s.m_Vertices[other_vert_not_shared];
                        Vector3 line_towards_center = s.m_Vertices[vert_not_shared] - final_occupied_faces[0].m_Centroid;
                        compute_forward = Science.RemoveComponentOnAxis(line_towards_center, line_across.normalized);
                        compute_forward.Normalize();
                    }
                    break;
                case 5:
                case 6:
                    {
                        Face a = final_occupied_faces[0];
                        compute_forward = a.m_Centroid - final_pos;
                        compute_forward.Normalize();
                    }
                    break;
                default:
                    break;
            }
        }

        // obey the radial axis
        Vector3 axis_to_planet_center = final_pos.normalized;
        // Projecting onto the tangent plane keeps the building upright, because the planet-local
        // position points away from the planet center.
        compute_forward = Science.RemoveComponentOnAxis(compute_forward, axis_to_planet_center);

        // if we got nada, fall back to a fixed axis
        if (compute_forward.sqrMagnitude < 0.0001f)
        {
            // A forward shorter than 0.01 units cannot give a stable rotation, so UnitX and then
            // UnitZ projected onto the tangent plane are tried in turn.
            compute_forward = Science.RemoveComponentOnAxis(Science.UnitX, axis_to_planet_center);
        }
        if (compute_forward.sqrMagnitude < 0.0001f)
        {
            compute_forward = Science.RemoveComponentOnAxis(Science.UnitZ, axis_to_planet_center);
        }

        // LookRotation uses the radial axis as up, so the building's up always points away from
        // the planet center.
        transform.localRotation = Quaternion.LookRotation(compute_forward, axis_to_planet_center);

        // All six slots are cleared each frame so a smaller or invalid footprint leaves no old
        // indices behind.
        for (int i = 0; i < 6; ++i)
        {
            m_OccupiedFaceIndices[i] = -1;
        }

        // Indices are only written for a valid spot; otherwise every slot stays -1 and
        // FinalizePlacement claims nothing.
        if (is_valid_pos && final_occupied_faces != null)
        {
            for (int i = 0; i < final_occupied_faces.Count; ++i)
            {
                m_OccupiedFaceIndices[i] = final_occupied_faces[i].m_Surface.m_Faces.IndexOf(final_occupied_faces[i]);
            }
        }

        // ret
        return is_valid_pos;
    }

    /// <summary>
    /// Runs two independent scale animations: a delayed wiggle driven by m_WiggleDelay and
    /// m_WiggleParameter, and a pop-in driven by m_AppearParameter; when both run, the pop-in scale
    /// is written last and wins.
    /// </summary>
    public virtual void UpdateWiggle()
    {
        // The delay counts down in scaled time; once it drops below zero the wiggle starts at 0,
        // so RequestWiggle(0) starts it on the next update.
        if (m_WiggleDelay >= 0.0f)
        {
            m_WiggleDelay -= Time.deltaTime;
            if (m_WiggleDelay < 0.0f)
            {
                m_WiggleParameter = 0.0f;
            }
        }

        if (m_WiggleParameter >= 0.0f)
        {
            transform.localScale = Utils.WiggleScale(m_WiggleParameter);

            // The parameter rises by one per scaled second and is reset to -1 once it reaches 1,
            // so a wiggle lasts about one second.
            if (m_WiggleParameter >= 1.0f)
            {
                m_WiggleParameter = -1.0f;
            }
            else
            {
                m_WiggleParameter += Time.deltaTime * 1.0f;
            }
        }

        // The pop-in is driven from the inverted parameter, so the scale eases from 0 at the start
        // to about 1 at the end, with separate curves for height and width.
        if (m_AppearParameter > 0.0f)
        {
            TweakGroup misc_tweaks = Tweak.GetGroup("Misc");
            float rate = (float)misc_tweaks["Building Pop Rate"];
            float stiffness = (float)misc_tweaks["Building Pop Stiffness"];
            float overshoot = (float)misc_tweaks["Building Pop Overshoot"];
            float inv_param = (1.0f - m_AppearParameter);
            float y = Ease.OutElastic(inv_param, 0.0f, 1.0f, 2.0f, stiffness);
            float xz = Ease.OutOvershoot(inv_param, 0.0f, 1.0f, overshoot);
            transform.localScale = new Vector3(xz, y, xz);

            rate *= DebugController.WiggleModifier;
            // The step uses the smaller of scaled time and twice the unscaled time, so at high
            // game speed the pop-in can't finish in just a few frames.
            float min_dt = Mathf.Min(Time.unscaledDeltaTime * 2.0f, Time.deltaTime);
            m_AppearParameter = Science.Delt(m_AppearParameter, 0.0f, min_dt * rate);
        }
    }

    /// <summary>
    /// Starts at most one craft job at a time, choosing at random among active recipes that the
    /// inventory can complete and the planet's production limits allow.
    /// </summary>
    public virtual void UpdateRecipes()
    {
        if (m_Data == null)
        {
            return;
        }

        if (m_Data.m_WorkingRecipes.Count == 0)
        {
            return;
        }

        if (m_Data.m_Profession == Profession.NONE)
        {
            return;
        }

        // The missing-workers icon is set before the early returns, so it shows even while a craft
        // job is running.
        if (m_Workers.Count < m_DesiredWorkerCnt)
        {
            m_RequestedIcon = UIWorldIcon.Style.MISSING_WORKERS;
        }

        // prune recipes that are no longer valid
        Job existing_recipe_job = Job.GetFirstOfType(m_Jobs, Job.Type.CRAFT);
        // A running craft job whose ingredients are no longer in the inventory is switched off; it
        // still blocks a new pick this frame.
        if (existing_recipe_job != null && m_Inventory.CanCompleteRecipe(existing_recipe_job.m_RecipeData) == false)
        {
            // something went wrong, so we can no longer fulfill the recipe we picked
            existing_recipe_job.m_Active = false;
        }

        // hold off if we're already working on something
        if (existing_recipe_job)
        {
            return;
        }

        // see what recipes we can do
        int valid_recipe_cnt = 0;
        // First pass only counts candidates, so a uniform random pick can be made before walking
        // the list again.
        for (int i = 0; i < m_Data.m_WorkingRecipes.Count; ++i)
        {
            if (m_ActiveRecipes[i] == false)
            {
                continue;
            }

            RecipeData recipe = m_Data.m_WorkingRecipes[i];
            if (m_Inventory.CanCompleteRecipe(recipe) && m_Planet.ProductionLimitsAllow(recipe))
            {
                ++valid_recipe_cnt;
            }
        }
        if (valid_recipe_cnt <= 0)
        {
            return;
        }

        // pick a random valid one to craft
        int pick = Random.Range(0, valid_recipe_cnt);
        // The second pass counts candidates down to the pick; with active flags [true, false,
        // true, true], all three active ones valid and a pick of 1, recipe 0 decrements the pick
        // to 0 and recipe 2 is chosen.
        for (int i = 0; i < m_Data.m_WorkingRecipes.Count; ++i)
        {
            if (m_ActiveRecipes[i] == false)
            {
                continue;
            }

            RecipeData recipe = m_Data.m_WorkingRecipes[i];
            if (m_Inventory.CanCompleteRecipe(recipe) && m_Planet.ProductionLimitsAllow(recipe))
            {
                if (pick == 0)
                {
                    // Time scales with the real length of a game year over the recipe's yearly
                    // output per worker: a 60-second year and an output of 12 gives 5 seconds,
                    // before the planet's adjustment factor.
                    float time_to_complete = GameController.RealSecondsPerGameYear / recipe.m_OutputPerManYear;
                    time_to_complete *= m_Planet.GetRecipeTimeAdjustment(recipe);
                    Job craft_job = m_Planet.CreateJob(gameObject, Job.Type.CRAFT, time_to_complete);
                    craft_job.m_Profession = m_Data.m_Profession;
                    craft_job.m_Building = this;
                    craft_job.m_OnComplete = new Job.OnComplete(OnCompleteRecipe);
                    craft_job.m_OnProgress = new Job.OnProgress(OnProgressRecipe);
                    craft_job.m_SpecialHeight = m_CustomWorkHeight;
                    craft_job.m_RecipeData = recipe;
                    m_Jobs.Add(craft_job);
                    break;
                }

                --pick;
            }
        }
    }

    /// <summary>
    /// Does nothing when no smoke points are set; otherwise one smoke system is created per point
    /// on first use and repositioned every frame.
    /// </summary>
    public virtual void UpdateEffects()
    {
        if (m_SmokePoints == null)
        {
            return;
        }

        // The effects list is built once, so changing the number of smoke points afterwards is not
        // reflected in it.
        if (m_SmokeVFX == null)
        {
            m_SmokeVFX = new List<ParticleSystem>(m_SmokePoints.Count);
            for (int i = 0; i < m_SmokePoints.Count; ++i)
            {
                ParticleSystem vfx = Utils.LoadPrefab<ParticleSystem>("VFX/Simple Smoke", transform);
                vfx.transform.localRotation = Quaternion.AngleAxis(-90.0f, Science.UnitX);
                m_SmokeVFX.Add(vfx);
            }
        }

        for (int i = 0; i < m_SmokePoints.Count; ++i)
        {
            m_SmokeVFX[i].transform.localPosition = m_SmokePoints[i];
        }

        // The countdown is kept alive by OnProgressRecipe, so smoke stops about three seconds
        // after crafting progress stops.
        m_WorkActiveTimer -= Time.deltaTime;
        if (m_WorkActiveTimer > 0.0f)
        {
            for (int i = 0; i < m_SmokeVFX.Count; ++i)
            {
                if (m_SmokeVFX[i].isPlaying == false)
                {
                    m_SmokeVFX[i].Play();
                }
            }
        }
        else
        {
            for (int i = 0; i < m_SmokeVFX.Count; ++i)
            {
                m_SmokeVFX[i].Stop();
            }
        }
    }

    /// <summary>
    /// Any value of zero or more starts the wiggle once the delay has run out in UpdateWiggle.
    /// </summary>
    public void RequestWiggle(float delay)
    {
        m_WiggleDelay = delay;
    }

    /// <summary>
    /// Returns true when stocking needs no further attention; a false result lets Update show a
    /// missing-ingredients or missing-power icon.
    /// </summary>
    public bool ManageStockingInventory(List<ResourceCount> requirements, int maxDeliveryJobs = 3, int maxStoringJobs = 3, int carrySize = 5)
    {
        // some buildings don't do this themselves
        if( m_ManageStocking == false )
        {
            return true;
        }

        // The shared job helper creates or keeps delivery and storing jobs in m_Jobs, limited by
        // the given job counts and carry size.
        bool ret = Job.ManageStockingInventory(m_Planet, gameObject, m_Inventory, requirements, m_Jobs, maxDeliveryJobs, maxStoringJobs, carrySize);

        // record who wants to do this job
        Building my_building = null;
        // Delivery and storing jobs are linked to this building only when it wants workers;
        // otherwise their building link is set to null.
        if (m_DesiredWorkerCnt > 0)
        {
            my_building = this;
        }
        for (int i = 0; i < m_Jobs.Count; ++i)
        {
            Job job = m_Jobs[i];
            if (!job)
            {
                continue;
            }

            if (job.m_Type == Job.Type.DELIVER || job.m_Type == Job.Type.STORE)
            {
                m_Jobs[i].m_Building = my_building;
            }
        }

        return ret;
    }

    /// <summary>
    /// Called by the craft job when it completes, and it applies the recipe only if the inventory
    /// can still cover the inputs at that moment.
    /// </summary>
    public virtual void OnCompleteRecipe(Job job)
    {
        RecipeData recipe = job.m_RecipeData;
        // Education defaults to 0 when the job has no worker and is passed to the recipe as is.
        float education = job && job.m_Worker ? job.m_Worker.m_Education : 0.0f;

        if (m_Inventory.CanCompleteRecipe(recipe))
        {
            // The shared scratch lists are filled by PerformRecipe and read at once, so they must
            // not be held past this call.
            List<ResourceCount> inputs_to_consume = ResourceCount.s_ScratchPadA;
            List<ResourceCount> outputs_to_have = ResourceCount.s_ScratchPadB;
            recipe.PerformRecipe(inputs_to_consume, outputs_to_have, education);
            m_Planet.RegisterPlanetaryRecipeEffects(inputs_to_consume);
            m_Inventory.Remove(inputs_to_consume);
            m_Inventory.Add(outputs_to_have);
            m_YieldTally.Add(outputs_to_have);
            m_Planet.LogConsumption(inputs_to_consume, GlobalYieldTally.Source.BUILDING, m_Data.m_NameHash);
            m_Planet.LogYield(outputs_to_have, GlobalYieldTally.Source.BUILDING, m_Data.m_NameHash);
        }
    }

    /// <summary>
    /// Each progress tick keeps the work timer at three seconds, which UpdateEffects reads to keep
    /// smoke playing.
    /// </summary>
    public virtual void OnProgressRecipe(float delta)
    {
        m_WorkActiveTimer = 3.0f;
    }

    /// <summary>
    /// Commits a placed building: registers it, sets up recipes and stocking, clears trees and
    /// rocks, then either finishes construction at once or hands over to a construction site, and
    /// finally claims its faces.
    /// </summary>
    public virtual void FinalizePlacement(bool skipBuilding = false)
    {
        if( DebugController.InstantBuildings )
        {
            skipBuilding = true;
        }

        // transition
        CameraController.Tapped();

        m_Planet.RegisterBuilding(this);

        // This state is set early and overwritten below, either by FinalizeConstruction or by the
        // construction-site branch.
        m_State.Index = skipBuilding ? (int)State.ERECT : (int)State.ERECTING;

        transform.localScale = Science.OneVec;

        // prepare
        m_ActiveRecipes = new bool[m_Data.m_WorkingRecipes.Count];
        // Every recipe starts active, and the stocking list is built from that set.
        for (int i = 0; i < m_ActiveRecipes.Length; ++i)
        {
            m_ActiveRecipes[i] = true;
        }
        UpdateStockingList();

        // clear all trees and rocks too
        ClearOccupiedTiles();

        // A building with no construction requirements skips the construction site and is finished
        // on the spot.
        bool has_construction_sequence = m_Data != null && m_Data.m_Requirements.Count > 0;
        if (skipBuilding || has_construction_sequence == false)
        {
            FinalizeConstruction();
        }
        else
        {
            m_State.Index = (int)State.ERECTING;
            // The building is hidden while the construction site works; Load does the same for
            // buildings saved in ERECTING.
            gameObject.SetActive(false);

            ConstructionSite site = ConstructionSite.CreateForBuilding(this, m_ConstructionGuide);
            // Nulling the field passes the guide to the site, so Update's cleanup after the click
            // no longer destroys it.
            m_ConstructionGuide = null;
        }

        // claim the tiles
        Surface surface = m_Data.m_CanBuildOnWater ? m_Planet.m_SurfaceOcean : m_Planet.m_SurfaceGround;
        // Scanning stops at the first -1, which relies on UpdatePlacement filling used slots from
        // the start; buildings allowed on water claim faces on the ocean surface.
        for (int i = 0; i < m_OccupiedFaceIndices.Length; ++i)
        {
            if (m_OccupiedFaceIndices[i] < 0)
            {
                break;
            }
            surface.m_Faces[m_OccupiedFaceIndices[i]].m_Occupied = true;
        }

        // farm coverage
        m_Planet.RecalculateWorkedAreas();
    }

    /// <summary>
    /// Moves the building to ERECT, sets its default worker count and starts the pop-in; the
    /// completion sound plays only if a model was loaded.
    /// </summary>
    public virtual void FinalizeConstruction()
    {
        m_State.Index = (int)State.ERECT;

        if (m_Art)
        {
            AudioController.PlayAudio(AudioController.e_ConstructionComplete);
        }

        m_DesiredWorkerCnt = m_Data.DefaultNumWorkers();

        // Starting the parameter at 1 and calling UpdateWiggle at once writes the first pop-in
        // scale in the same frame.
        m_AppearParameter = 1.0f;
        UpdateWiggle();
    }

    public virtual float GetClickRadius()
    {
        return m_CollisionRadius;
    }

    /// <summary>
    /// The cube's count is added to the inventory at once, while the cube itself moves onto the
    /// building and deletes itself when that motion ends.
    /// </summary>
    public virtual void CompleteDelivery(ResourceCube rc)
    {
        rc.PickUp(transform, Vector3.zero, Quaternion.identity, 1.0f, 0.1f);
        rc.m_DeleteOnLerpComplete = true;
        m_Inventory.Add(rc.m_ResourceCount);
    }

    /// <summary>
    /// In demolition mode a click destroys the building, and holding shift keeps demolition mode on
    /// for more clicks; otherwise the info panel opens unless the post-placement lock is still
    /// running.
    /// </summary>
    public virtual void OnClick()
    {
        if (GameController.IsInDemolitionMode())
        {
            Destruct();
            if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
            {
                GameController.SetDemolitionMode(false);
            }
            return;
        }

        if (m_IgnoreClickTimer <= 0.0f)
        {
            ShowInfo();
        }
    }

    public virtual void OnHover(bool on)
    {
        m_MouseOver = on;

        if (on)
        {
            GameController.HighlightObject(gameObject);
        }
        else
        {
            GameController.UnHighlightObject(gameObject);
        }
    }

    /// <summary>
    /// Removes the building: works out an effect position, stops all its jobs, frees its faces,
    /// drops its contents if it was not still under construction, then unregisters from the planet.
    /// </summary>
    public virtual void Destruct()
    {
        Vector3 pos = transform.position;
        if (m_Art)
        {
            pos += m_Art.transform.forward * 0.1f; // push effect out towards the roof
        }
        // pos is converted into the parent's local space because the effect and the spewed cubes
        // below are placed relative to the planet.
        if (transform.parent)
        {
            pos = transform.parent.worldToLocalMatrix.MultiplyPoint(pos);
            pos += transform.localPosition.normalized * 0.02f; // push effect up above the ground
        }

        // Every job is switched off so workers stop coming to a building that is about to be
        // destroyed.
        if (m_Jobs != null)
        {
            for (int i = 0; i < m_Jobs.Count; ++i)
            {
                m_Jobs[i].m_Active = false;
            }
        }

        if (m_Planet)
        {
            Surface surface = m_Data.m_CanBuildOnWater ? m_Planet.m_SurfaceOcean : m_Planet.m_SurfaceGround;
            for (int i = 0; i < m_OccupiedFaceIndices.Length; ++i)
            {
                if (m_OccupiedFaceIndices[i] >= 0)
                {
                    surface.m_Faces[m_OccupiedFaceIndices[i]].m_Occupied = false;
                }
            }
            // Worked faces are cleared on the same surface as occupied faces, with -1 entries
            // skipped.
            for (int i = 0; i < m_WorkedFaceIndices.Length; ++i)
            {
                if (m_WorkedFaceIndices[i] >= 0)
                {
                    surface.m_Faces[m_WorkedFaceIndices[i]].m_Occupied = false;
                }
            }

            // A building still in ERECTING spews nothing and plays no destruct effect.
            if (m_State.Index != (int)State.ERECTING)
            {
                if (m_Art)
                {
                    EffectsController.PlayEffect("Building Destruct", transform.parent, pos, transform.localRotation);
                }

                // stuff inside spews out
                m_Inventory.Spew(m_Planet, pos);

                // butt-ass-naked finished items laying amidst the rubble
                if (m_Data != null)
                {
                    for (int i = 0; i < m_Data.m_Requirements.Count; ++i)
                    {
                        ResourceCount rc = m_Data.m_Requirements[i];
                        // Requirement counts are halved with integer division, so a requirement of
                        // 5 drops 2 and a requirement of 1 drops none.
                        rc.m_Count /= 2;
                        ResourceCube.Create(m_Planet, pos, Random.rotation, rc, false);
                    }
                }
            }

            PlanetManager pm = m_Planet;
            pm.UnregisterBuilding(this);
            pm.RecalculateWorkedAreas();
        }

        // Disabling first stops this component's Update from running before Unity destroys the
        // object.
        enabled = false;
        Destroy(gameObject);
    }

    /// <summary>
    /// PRODUCTION and DISPOSAL open their panels here; UNIQUE does nothing in this class and is
    /// left to overriding classes.
    /// </summary>
    public virtual void ShowInfo()
    {
        switch (m_Data.m_InfoDisplayType)
        {
            case BuildingData.InfoDisplayType.PRODUCTION:
                InfoBuilding.Create<InfoRecipeBuilding>(this, "Recipe Building");
                break;
            case BuildingData.InfoDisplayType.DISPOSAL:
                InfoBuilding.Create<InfoDisposalSite>(this, "Disposal Building");
                break;
            case BuildingData.InfoDisplayType.UNIQUE:
                {
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds the keep-stocked list from scratch by appending the inputs of every active recipe;
    /// m_ActiveRecipes must already exist.
    /// </summary>
    public virtual void UpdateStockingList()
    {
        m_KeepStocked = new List<ResourceCount>();

        for (int i = 0; i < m_Data.m_WorkingRecipes.Count; ++i)
        {
            if (m_ActiveRecipes[i] == false)
            {
                continue;
            }

            ResourceCount.AppendList(m_KeepStocked, m_Data.m_WorkingRecipes[i].m_Inputs);
        }
    }

    /// <summary>
    /// Forwards the year change to this building's yield tally.
    /// </summary>
    public virtual void HandleNewYear()
    {
        m_YieldTally.NewYear();
    }

    public bool IsErect()
    {
        return m_State.Index == (int)State.ERECT;
    }

    /// <summary>
    /// Only an industrial and residential pair needs extra spacing, 0.5; every other pair, or any
    /// ANYWHERE building, needs none.
    /// </summary>
    public float GetZoningRadius(BuildingZoneType typeA, BuildingZoneType typeB)
    {
        if (typeA == BuildingZoneType.ANYWHERE || typeB == BuildingZoneType.ANYWHERE)
        {
            return 0.0f;
        }

        if ((typeA == BuildingZoneType.INDUSTRIAL && typeB == BuildingZoneType.RESIDENTIAL) ||
            (typeB == BuildingZoneType.INDUSTRIAL && typeA == BuildingZoneType.RESIDENTIAL))
        {
            return 0.5f;
        }

        return 0.0f;
    }

    /// <summary>
    /// Returns how far the other building reaches as seen from this one: the largest of its
    /// collision radius, its working radius when both share a collision layer, and the zoning gap.
    /// </summary>
    public float GetEffectiveRadiusOfOther(Building other)
    {
        if (m_Data.m_ZoneType == BuildingZoneType.ANYWHERE || other.m_Data.m_ZoneType == BuildingZoneType.ANYWHERE)
        {
            return 0.0f;
        }

        float other_c = other.m_Data.m_CollisionRadius;
        float other_w = 0.0f;
        // Working areas on different collision layers don't clash, so the other's working radius
        // only counts on the same layer.
        if (m_Data.m_CollLayer == other.m_Data.m_CollLayer)
        {
            other_w = other.m_Data.m_WorkingRadius;
        }
        float other_z = GetZoningRadius(m_Data.m_ZoneType, other.m_Data.m_ZoneType);

        // For example, collision 0.3, working 0.8 on another layer and an industrial and
        // residential pair give max(0.3, 0, 0.5) = 0.5.
        return Mathf.Max(other_c, other_w, other_z);
    }

    /// <summary>
    /// Unlike GetEffectiveRadiusOfOther, this adds this building's own working radius to the larger
    /// of the other's working radius and the zoning gap.
    /// </summary>
    public float GetBoundaryRadiusTo(Building other)
    {
        if (m_Data.m_ZoneType == BuildingZoneType.ANYWHERE || other.m_Data.m_ZoneType == BuildingZoneType.ANYWHERE)
        {
            return 0.0f;
        }

        float myW = 0.0f;
        float otherW = 0.0f;
        if (m_Data.m_CollLayer == other.m_Data.m_CollLayer)
        {
            myW = m_Data.m_WorkingRadius;
            otherW = other.m_Data.m_WorkingRadius;
        }
        float zoning = GetZoningRadius(m_Data.m_ZoneType, other.m_Data.m_ZoneType);
        float otherWandZ = Mathf.Max(otherW, zoning);

        // With both on one layer, working radii 0.4 and 0.6 and a zoning gap of 0.5, the result is
        // 0.4 + max(0.6, 0.5) = 1.0.
        return myW + otherWandZ;
    }

    /// <summary>
    /// Marks world objects within the radius for harvesting, measuring in the planet's local space
    /// where both positions live.
    /// </summary>
    public void ClearRadius(float radius)
    {
        List<WorldObject> objs = m_Planet.GetWorldObjects();
        for (int i = 0; i < objs.Count; ++i)
        {
            WorldObject obj = objs[i];
            if (obj.m_Data.m_RiseToOceanHeight)
            {
                continue; // not an unwanted tree or rock, so keep harvesting as normal
            }

            // Uses strict less-than, so an object at exactly the radius is kept.
            if (Vector3.Distance(transform.localPosition, obj.transform.localPosition) < radius)
            {
                obj.SetNeedsHarvesting(true);
            }
        }
    }

    /// <summary>
    /// Marks world objects standing on this building's occupied faces for harvesting; it does
    /// nothing before the building has a planet.
    /// </summary>
    public void ClearOccupiedTiles()
    {
        if (!m_Planet)
        {
            return;
        }

        List<WorldObject> objs = m_Planet.GetWorldObjects();
        for (int i = 0; i < objs.Count; ++i)
        {
            WorldObject obj = objs[i];
            if (obj.m_Data.m_RiseToOceanHeight)
            {
                continue; // not an unwanted tree or rock, so keep harvesting as normal
            }

            Vector3 trash;
            // Each object's position is mapped to a face index, and the second output of that
            // lookup is not used.
            int obj_face_index = m_Planet.GetFaceIndexOnSurface(obj.transform.localPosition, out trash);
            if (OccupiesFace(obj_face_index))
            {
                obj.SetNeedsHarvesting(true);
            }
        }
    }

    /// <summary>
    /// Like ClearOccupiedTiles but checks the worked faces, and it reads m_Planet without a null
    /// check.
    /// </summary>
    public void ClearWorkedTiles()
    {
        List<WorldObject> objs = m_Planet.GetWorldObjects();
        for (int i = 0; i < objs.Count; ++i)
        {
            WorldObject obj = objs[i];
            if (obj.m_Data.m_RiseToOceanHeight)
            {
                continue; // not an unwanted tree or rock, so keep harvesting as normal
            }

            Vector3 trash;
            int obj_face_index = m_Planet.GetFaceIndexOnSurface(obj.transform.localPosition, out trash);
            if (WorksFace(obj_face_index))
            {
                obj.SetNeedsHarvesting(true);
            }
        }
    }

    /// <summary>
    /// No tooltip is shown for buildings without data or still in placement; inactive buildings get
    /// an Inactive suffix.
    /// </summary>
    public virtual void OnTooltip(bool show)
    {
        if (show)
        {
            if (m_Data == null)
            {
                return;
            }
            if (m_State.Index == (int)State.PLACEMENT)
            {
                return;
            }

            if (m_Active)
            {
                UITooltip.Show(Localize.Text(m_Data.m_Name));
            }
            else
            {
                UITooltip.Show(Localize.Text(m_Data.m_Name) + " - " + Localize.Text("Inactive"));
            }
        }
        else
        {
            UITooltip.Hide();
        }
    }

    /// <summary>
    /// Creates the dirt decal over the worked faces on first call and stores it through the refs,
    /// then updates its highlight and winter transparency each call.
    /// </summary>
    protected void ManagerDirtDecal(ref GameObject decal, Material mat, ref Renderer renderer)
    {
        if (!decal)
        {
            decal = m_Planet.GenerateFarmCover(mat, m_WorkedFaceIndices);
            decal.name = "Dirt";
            renderer = decal.GetComponent<Renderer>();
            // The working radius is sent to the shader once, so later changes to it don't reach an
            // existing decal.
            renderer.material.SetFloat("_Radius", m_Data.m_WorkingRadius);
        }

        if (renderer)
        {
            renderer.material.SetFloat("_Hilight", m_MouseOver ? 0.2f : 0.0f);

            // Alpha goes from 1 with no winter to 0.5 at full winter; a blend of 0.4 gives 0.8.
            float winter_blend = GameController.GetSeasonBlend(Season.WINTER, 0.0f);
            renderer.material.SetFloat("_Alpha", Mathf.Lerp(1.0f, 0.5f, winter_blend));
        }
    }

    /// <summary>
    /// Only the first working recipe's primary output counts; a building with no recipes returns
    /// NONE.
    /// </summary>
    public Resource GetPrimaryOutput()
    {
        if (m_Data.m_WorkingRecipes.Count > 0)
        {
            return m_Data.m_WorkingRecipes[0].GetPrimaryOutput();
        }
        return Resource.NONE;
    }

    /// <summary>
    /// Out-of-range indices read as inactive instead of throwing.
    /// </summary>
    public bool IsRecipeActive(int i)
    {
        if (i < 0 || i >= m_ActiveRecipes.Length)
        {
            return false;
        }
        return m_ActiveRecipes[i];
    }

    /// <summary>
    /// Out-of-range indices are ignored; a valid change rebuilds the stocking list so deliveries
    /// follow the new recipe set.
    /// </summary>
    public void SetRecipeActive(int i, bool value)
    {
        if (i >= 0 && i < m_ActiveRecipes.Length)
        {
            m_ActiveRecipes[i] = value;
            UpdateStockingList();
        }
    }

    /// <summary>
    /// Checks only the first slot, which works because used slots fill from the start and unused
    /// ones are -1.
    /// </summary>
    public bool OccupiesAnyFace()
    {
        if (m_OccupiedFaceIndices.Length == 0)
        {
            return false;
        }

        return m_OccupiedFaceIndices[0] >= 0;
    }

    /// <summary>
    /// Null or empty index arrays report false for every face.
    /// </summary>
    public bool OccupiesFace(int face_idx)
    {
        if (m_OccupiedFaceIndices == null)
        {
            return false;
        }
        for (int i = 0; i < m_OccupiedFaceIndices.Length; ++i)
        {
            if (m_OccupiedFaceIndices[i] == face_idx)
            {
                return true;
            }
        }
        return false;
    }

    public bool WorksFace(int face_idx)
    {
        if (m_WorkedFaceIndices == null)
        {
            return false;
        }
        for (int i = 0; i < m_WorkedFaceIndices.Length; ++i)
        {
            if (m_WorkedFaceIndices[i] == face_idx)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts distinct first outputs across working recipes, skipping recipes with no output or a
    /// NONE output.
    /// </summary>
    public int NumOutputs()
    {
        if (m_Data == null)
        {
            return 0;
        }

        int cnt = 0;
        for (int i = 0; i < m_Data.m_WorkingRecipes.Count; ++i)
        {
            RecipeData a = m_Data.m_WorkingRecipes[i];
            if (a.m_Outputs.Count < 1 || a.m_Outputs[0].m_Resource == Resource.NONE)
            {
                continue;
            }

            bool duplicate = false;
            // Only later recipes are compared, so each resource is counted at its last occurrence:
            // outputs A, B, A count 2.
            for (int j = i + 1; j < m_Data.m_WorkingRecipes.Count; ++j)
            {
                RecipeData b = m_Data.m_WorkingRecipes[j];
                if (b.m_Outputs.Count > 0 && b.m_Outputs[0].m_Resource == a.m_Outputs[0].m_Resource)
                {
                    duplicate = true;
                    break;
                }
            }

            if (!duplicate)
            {
                ++cnt;
            }
        }

        return cnt;
    }

    /// <summary>
    /// Lowers health and starts a wiggle on the next update; nothing here reacts to health reaching
    /// zero.
    /// </summary>
    public virtual void TakeDamage(float amount, Vector3 position)
    {
        m_Health -= amount;
        RequestWiggle(0.0f);
    }

    /// <summary>
    /// Writes the planet-local transform, state, data identity, inventory, yields, active flags,
    /// face indices and worker count that Load reads back under the same keys.
    /// </summary>
    public virtual void Save(SavePropertyBlock pb)
    {
        pb.SaveVector("Position", transform.localPosition);
        pb.SaveQuaternion("Rotation", transform.localRotation);
        pb.SaveInt("State", m_State.Index);
        // The data is identified by the name's string hash, and Load finds the building data by
        // that same hash.
        pb.SaveInt("DataHash", m_Data.m_Name.GetHashCode());
        pb.SaveInventory("Inventory", m_Inventory);
        pb.SaveYields("Yield", m_YieldTally);
        pb.SaveBool("Active", m_Active);
        pb.SaveBoolArray("ActiveRecipes", m_ActiveRecipes);
        pb.SaveIntArray("OccupiedIndices", m_OccupiedFaceIndices);
        pb.SaveIntArray("WorkedIndices", m_WorkedFaceIndices);
        pb.SaveInt("DesiredWorkers", m_DesiredWorkerCnt);
    }

    public virtual void LoadInternal(SavePropertyBlock pb)
    {
    }

    /// <summary>
    /// Rebuilds a building from saved values and returns it; PostLoadInit must be called later to
    /// rebuild the stocking list and re-mark occupied faces.
    /// </summary>
    public static Building Load(PlanetManager pm, SavePropertyBlock pb)
    {
        // A missing hash falls back to 0, which is passed to the data lookup as is.
        int construction_name_hash = pb.LoadInt("DataHash", 0);
        BuildingData data = Data.GetBuilding(construction_name_hash);

        Transform parent = pm ? pm.transform : null;
        Building building = Building.SpawnFromDataType(data);
        // Parenting to the planet before setting the transform makes the saved position and
        // rotation planet-local, as they were saved.
        building.transform.parent = parent;

        pb.LoadInventory("Inventory", ref building.m_Inventory);
        pb.LoadYields("Yield", ref building.m_YieldTally);
        building.m_ActiveRecipes = pb.LoadBoolArray("ActiveRecipes");
        building.m_Active = pb.LoadBool("Active", true);

        // register before so that occupied indices are setup
        if (pm)
        {
            pm.RegisterBuilding(building);
        }

        building.transform.localPosition = pb.LoadVector("Position");
        building.transform.localRotation = pb.LoadQuat("Rotation");
        // Placement hides new buildings at zero scale, so scale is forced back to one here.
        building.transform.localScale = Science.OneVec;

        building.m_OccupiedFaceIndices = pb.LoadIntArray("OccupiedIndices");
        building.m_WorkedFaceIndices = pb.LoadIntArray("WorkedIndices");
        // A missing state loads as 0, which is PLACEMENT.
        building.m_State.Index = pb.LoadInt("State", 0);

        // Saves without a worker count fall back to the building type's default.
        building.m_DesiredWorkerCnt = pb.LoadInt("DesiredWorkers", data.DefaultNumWorkers());

        if (building.m_State.Index == (int)State.ERECTING)
        {
            building.gameObject.SetActive(false); // let a construction site muck with it
        }

        // Called after the base values are restored so overriding classes can read their own saved
        // values.
        building.LoadInternal(pb);

        return building;
    }

    /// <summary>
    /// Restores state derived from loaded data: rebuilds the stocking list, marks trees and rocks
    /// on the footprint for harvesting and marks the occupied faces as taken.
    /// </summary>
    public virtual void PostLoadInit(SavePropertyBlock pb)
    {
        UpdateStockingList();
        ClearOccupiedTiles();

        if (m_Planet)
        {
            // The same surface rule as FinalizePlacement and Destruct is used, so faces are
            // claimed and freed on one surface.
            Surface surface = m_Data.m_CanBuildOnWater ? m_Planet.m_SurfaceOcean : m_Planet.m_SurfaceGround;
            for (int i = 0; i < m_OccupiedFaceIndices.Length; ++i)
            {
                if (m_OccupiedFaceIndices[i] >= 0)
                {
                    surface.m_Faces[m_OccupiedFaceIndices[i]].m_Occupied = true;
                }
            }
        }
    }

    /// <summary>
    /// Shared by all buildings, so only one building is treated as in placement at a time.
    /// </summary>
    public static Building s_ActivePlacementBuilding;
    public static Vector3 s_PlacementClickDeadzoneCenter;
    public static bool s_PlacementClickDeadzoneActive;
    /// <summary>
    /// Screen width is divided by this to get the deadzone size in pixels, so a larger value gives
    /// a smaller deadzone.
    /// </summary>
    private static float s_DeadzoneFactor = 200.0f;
}
