/*
 * A loose resource pickup on the planet. Create either adds the amount to a nearby cube that
 * accepts it or spawns and registers a new one. While free, FixedUpdate pushes the cube along the
 * line from the planet centre, reverses that push around the ocean surface so it floats, and posts
 * a collect job when storage exists. PickUp turns physics off and moves the cube along an arc into
 * a holder, after which it may destroy itself. Drop hands it back to physics.
 */
using UnityEngine;

public class ResourceCube : MonoBehaviour
{
    public PlanetManager m_Planet;

    public Rigidbody m_Rigidbody;
    public Renderer m_Renderer;

    float m_Gravity = 0.5f;

    float m_BouyancyRange = 0.01f;
    float m_BouyancyDrag = 0.01f;

    public Peab m_JobOwner;
    private Job m_CollectJob;
    
    public bool m_Held;
    Vector3 m_LerpVec0;
    Vector3 m_LerpVec1;
    Quaternion m_LerpQuat0;
    Quaternion m_LerpQuat1;
    
    float m_LerpParabolaHeight;
    float m_LerpParam = 1.0f;
    float m_LerpSpeed = 1.0f;

    public bool m_DeleteOnLerpComplete;

    public ResourceCount m_ResourceCount;


    public static ResourceCube Create(PlanetManager planet, Vector3 position, Quaternion quat, ResourceCount rc, bool try_to_accumulate=false)
    {
        // If one already exists with enough space, add to that
        if(try_to_accumulate)
        {
            // Looks for a cube of the same resource within 0.1, passing three times the incoming
            // count; on a match the amount is merged and no new cube is created.
            ResourceCube existing_rc = planet.FindFreeResourceCubeNearby(position, 0.1f, rc.m_Resource, rc.m_Count * 3);
            if(existing_rc)
            {
                existing_rc.m_ResourceCount.m_Count += rc.m_Count;
                return existing_rc;            
            }
        }

        // Otherwise, create a new cube
        ResourceCube new_rc = Utils.LoadPrefab<ResourceCube>("WorldObjects/ResourceCube", planet.transform);
        new_rc.transform.parent = planet.transform;      
        new_rc.transform.localPosition = position;
        new_rc.transform.localRotation = quat;
        new_rc.m_ResourceCount = rc;
        new_rc.SetColorForResource(rc.m_Resource);

        planet.RegisterResourceCube(new_rc);

        return new_rc;
    }

    void Start()
    {
        OnTweaked();
    }

    void FixedUpdate() 
    {
        if (!m_Rigidbody)
        {
            return;
        }

        if(!m_Held)
        {
            // If no one is already taking care of it, create a collection job
            if(!m_CollectJob && !m_Held && m_Planet.AnyStorageAvailable(m_ResourceCount))
            {
                m_CollectJob = m_Planet.CreateJob(gameObject, Job.Type.COLLECT, 1);
                m_CollectJob.m_AllowChildLabor = true;
            }

            // Gravity towards surface
            Vector3 force = (transform.position - transform.parent.position).normalized * m_Gravity;

            float ocean_height = m_Planet.m_OceanHeight;
            float cur_height = transform.localPosition.magnitude;

            // True when the cube moves along the force direction or is at rest.
            bool downward = Vector3.Dot(m_Rigidbody.velocity, force) >= 0.0f;


            // Dampen downward force if at edge of ocean
            if ((cur_height < ocean_height && !downward) || (cur_height <= ocean_height - m_BouyancyRange && downward))
            {
                force *= -0.5f;
            }

            // Tiny ocean drag
            if (cur_height < ocean_height)
            {
                force -= m_Rigidbody.velocity * m_BouyancyDrag;
            }

            // Apply the force
            m_Rigidbody.AddForce(force);
        }
        else 
        {
            // If held and lerping, do the lerp
            if(m_LerpParam < 1.0f)
            {
                // Inside FixedUpdate, Time.deltaTime reports the fixed step, so the arc advances
                // once per physics step.
                m_LerpParam = Science.Delt(m_LerpParam, 1.0f, m_LerpSpeed * Time.deltaTime);
                transform.localPosition = Vector3.Lerp(m_LerpVec0, m_LerpVec1, m_LerpParam);
                transform.localRotation = Quaternion.Lerp(m_LerpQuat0, m_LerpQuat1, m_LerpParam);
                // 4t(1-t) is 0 at both ends and 1 at t = 0.5, so the cube reaches
                // m_LerpParabolaHeight halfway through.
                transform.localPosition += Science.UnitY * (m_LerpParabolaHeight * (m_LerpParam * (1.0f - m_LerpParam) * 4.0f));
            }

            // If held and done lerping, maybe delete
            if(m_LerpParam >= 1.0f)
            {
                // If being recycled, on full lerp -> destroy
                if(m_DeleteOnLerpComplete)
                {
                    Destroy(gameObject);
                    return;
                }
            }
        }
           
    }

    void OnTweaked()
    {
        TweakGroup group = Tweak.GetGroup("Resource Cubes");
        // Registers this object for the tweak group's "OnTweaked" callback, so the values below
        // are read again when they change.
        group.Listen(gameObject, "OnTweaked");

        m_Gravity           = group["Gravity"];

        m_BouyancyRange         = group["Bouyancy Range"];
        m_BouyancyDrag          = group["Bouyancy Drag"];
    }

    public void PickUp(Transform newParent, Vector3 holdPos, Quaternion holdQuat, float lerpTime=1.0f, float parabolaHeight=0.0f)
    {
        m_Held = true;
        m_CollectJob = null;

        // Disable physical forces
        SetPhysics(false);

        // We're just being held, don't worry about rotation or anything
        transform.parent = newParent;

        // The start pose is read after reparenting, so both ends of the lerp are in the new
        // parent's local space.
        m_LerpQuat0 = transform.localRotation;
        m_LerpVec0 = transform.localPosition;

        m_LerpQuat1 = holdQuat;
        m_LerpVec1 = holdPos;
        m_LerpParam = 0.0f;
        m_LerpSpeed = 1.0f / lerpTime;

        m_LerpParabolaHeight = parabolaHeight;
    }

    public void Drop(Transform new_parent)
    {
        transform.parent = new_parent;

        m_Held = false;
        SetPhysics(true);
    }

    public void SetPhysics(bool on)
    {
        // Kinematic with collisions off, so the cube follows its parent without physics pushing
        // it.
        m_Rigidbody.isKinematic = !on;
        m_Rigidbody.detectCollisions = on;
    }

    public Color color
    {
        get
        {
            return m_Renderer.material.color;
        }
        set
        {
            m_Renderer.material.color = value;
        }
    }

    public void SetColorForResource(Resource r)
    {
        if(r == Resource.NONE)
        {
            color = Color.gray;
            return;
        }

        ResourceData rd = Data.GetResourceData(r);

        // A coin flip between the two colours varies cubes of the same resource.
        color = Utils.Chance(0.5f) ? rd.m_CubeColorA : rd.m_CubeColorB;
    }
}
