/*
 * Builds and animates a starfield and a radial gradient backdrop through one shared instance.
 * Start spawns star objects at random points in the cube from -1 to 1, then runs the position,
 * rotation and color passes once. Each frame, Update counter-rotates the whole field against the
 * camera and re-flickers star alpha. Other code drives it through the static methods.
 * ApplyMovement accumulates a wrapped offset and repositions stars with per-star parallax.
 * ApplyRotation and FreezeRotation change the rotation offset that Update applies. The static
 * methods read s_Shared and m_Stars, so they need Awake and Start to have run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundController : MonoBehaviour
{
    private static BackgroundController s_Shared;

    /// <summary>
    /// This is a struct, so a copy read from m_Stars must be written back after any edit.
    /// </summary>
    public struct StarData
    {
        public GameObject m_GO;
        public Material m_Material;
        public Vector3 m_Center;
        public Vector2 m_FlickerRange;
        public float m_BaseAlpha;
        public float m_BaseScale;
        public float m_Parallax;
    }

    public float m_MaxScale = 0.6f;
    public float m_MinScale = 0.3f;
    public int m_StarCnt = 1000;

    private List<StarData> m_Stars;
    /// <summary>
    /// Accumulated movement in this object's local space, kept per axis within 0..120 by
    /// ApplyMovement.
    /// </summary>
    private Vector3 m_Offset;

    [Range(0.0f, 1.0f)]
    public float m_GradientInterp;
    public Renderer m_GradientRender;

    /// <summary>
    /// Update combines this with the inverse camera rotation to set the background's rotation each
    /// frame.
    /// </summary>
    private Quaternion m_RotationOffset = Quaternion.identity;

    void Awake()
    {
        if(s_Shared != null)
        {
            Destroy(this);
            return;
        }
        s_Shared = this;
    }

    void Start()
    {
        // Create the star entries (not the actual game objects, those are
        // created when the system is active).
        m_Stars = new List<StarData>(m_StarCnt);

        // Load the star resource
        UnityEngine.Object resource = Resources.Load("Background/Star");
        // On failure, m_Stars stays empty, so every later pass loops over nothing.
        if (resource == null)
        {
            Debug.LogError("Could not load the star resource for BackgroundController.cpp!");
            return;
        }

        for (int i = 0; i < m_StarCnt; i++)
        {
            // Create a new star.
            StarData td = new StarData();
            td.m_GO = Instantiate(resource) as GameObject;
            td.m_Material = td.m_GO.GetComponent<Renderer>().material; 
            // Queue 4000 draws the stars after Unity's standard geometry and transparent queues.
            td.m_Material.renderQueue = 4000;
            td.m_GO.transform.parent = transform;
            
            // Get it a center around the origin
            td.m_Center = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f),
                UnityEngine.Random.Range(-1.0f, 1.0f),
                UnityEngine.Random.Range(-1.0f, 1.0f));

            // Cubing keeps z within -1..1 but clusters it toward 0. For example, 0.5 becomes
            // 0.125.
            td.m_Center.z = Mathf.Pow(td.m_Center.z, 3.0f);

            // And a flicker range
            td.m_FlickerRange = new Vector2(UnityEngine.Random.Range(0.25f, 1.0f),
                UnityEngine.Random.Range(2.0f, 5.0f));

            // Produce a few moving objects
            bool isMoving = UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f
                && Mathf.Abs(td.m_Center.z) < 0.1f;
            // Only stars near the z=0 plane can be picked, with even odds. Picked stars get 30x
            // scale and zero parallax, and UpdatePositions leaves them at their centre.
            td.m_BaseScale = isMoving ? 30.0f : 1.0f;
            // Random.Range(1, 5) yields 1 to 4, so parallax is 1, 1/2, 1/3 or 1/4.
            td.m_Parallax = isMoving ? 0.0f : 1.0f / UnityEngine.Random.Range(1, 5);

            // Push into bag
            m_Stars.Add(td);
        }

        // Positions must run first because they set the base alpha that UpdateColors reads.
        UpdatePositions();
        UpdateRotations();
        UpdateColors();
    }

    /// <summary>
    /// Stores camera rotation times the current background rotation. Update multiplies the inverse
    /// of the then-current camera rotation by this value, so it reproduces the present orientation
    /// and cancels later camera turns.
    /// </summary>
    public static void FreezeRotation()
    {
        s_Shared.m_RotationOffset = CameraController.GetCameraTransform().localRotation
            * s_Shared.transform.localRotation;
    }

    void Update()
    {
        transform.localRotation = Quaternion.Inverse(
            CameraController.GetCameraTransform().localRotation) * m_RotationOffset;

        UpdateColors();
    }

    private void UpdatePositions()
    {
        for (int i = 0; i < m_Stars.Count; i++)
        {
            StarData td = m_Stars[i];

            // For smaller stars let them shift around
            if (td.m_BaseScale <= 1.0f)
            {
                // Reposition a star (or add to immediate mode)
                Vector3 newPos = td.m_Center + m_Offset * td.m_Parallax;

                // Ensure star bounds
                newPos = ModVec(newPos);

                td.m_GO.transform.localPosition = newPos;
            }
            // Larger stars do not move
            else
            {
                // Reposition a star (or add to immediate mode)
                Vector3 newPos = td.m_Center;

                // Ensure star bounds
                newPos = ModVec(newPos);

                td.m_GO.transform.localPosition = newPos;
            }

            // Compute a radial based scale
            float mag = td.m_GO.transform.localPosition.magnitude;
            float alpha = Mathf.InverseLerp(0.5f, 1.0f, mag);
            float scale = Mathf.Lerp(m_MaxScale, m_MinScale, alpha * alpha);

            // Compute a radial based opacity
            float tOp = alpha * (1.0f - alpha) * 4.0f;
            // Alpha runs from 0 at radius 0.5 or less to 1 at radius 1 or more. Opacity 4a(1-a)
            // peaks at 1 at radius 0.75 and is 0 at either end, so those stars are deactivated. At
            // radius 0.75: a=0.5, scale=lerp(0.6,0.3,0.25)=0.525.
            td.m_GO.SetActive(tOp > 0);

            // Update GO scale
            td.m_GO.transform.localScale = Science.OneVec * scale
                * td.m_BaseScale;

            // Store base alpha
            td.m_BaseAlpha = tOp / td.m_BaseScale; 
            // Writes the modified copy back, since StarData is a value type.
            m_Stars[i] = td;
        }
    }

    /// <summary>
    /// A local rotation equal to the inverse of the parent's world rotation gives each star an
    /// identity world rotation, whatever the background's orientation.
    /// </summary>
    public static void UpdateRotations()
    {
        Quaternion worldToLocal = Quaternion.Inverse(s_Shared.transform.rotation);
        for (int i = 0; i < s_Shared.m_Stars.Count; i++)
        {
            // Update the star rotation
            s_Shared.m_Stars[i].m_GO.transform.localRotation = worldToLocal;
        }
    }

    void UpdateColors()
    {
        // Prepare base color
        Color c = Color.white;
        for (int i = 0; i < m_Stars.Count; i++)
        {
            // Get star data
            StarData td = m_Stars[i];

            // Compute flicker value
            float flicker = Time.deltaTime > 0.0f
                ? UnityEngine.Random.Range(td.m_FlickerRange.x, td.m_FlickerRange.y)
                : (td.m_FlickerRange.x + td.m_FlickerRange.y) * 0.5f;
            // Flicker ranges span 0.25–1 up to 2–5, so many samples clamp to full saturation. When
            // deltaTime is zero the midpoint is used, which is at least 1.125, so paused stars
            // hold their base alpha steadily.
            float sat = Mathf.Min(1.0f, flicker);


            // Apply to material
            c.a = td.m_BaseAlpha * sat;
            td.m_Material.color = c;
        }

        /// Background Gradient
        TweakGroup tGroup = Tweak.GetGroup("Background");
        // The inner and outer colours and radii each blend between two tweak values by
        // m_GradientInterp.
        Color c0 = Color.Lerp((Color)tGroup["Inner Color 1"],
            (Color)tGroup["Inner Color 2"], m_GradientInterp);
        Color c1 = Color.Lerp((Color)tGroup["Outer Color 1"],
            (Color)tGroup["Outer Color 2"], m_GradientInterp);

        float r0 = Mathf.Lerp((float)tGroup["Inner Radius 1"],
            (float)tGroup["Inner Radius 2"], m_GradientInterp);
        float r1 = Mathf.Lerp((float)tGroup["Outer Radius 1"],
            (float)tGroup["Outer Radius 2"], m_GradientInterp);

        m_GradientRender.material.SetColor("_Color1", c0);
        m_GradientRender.material.SetColor("_Color2", c1);
        m_GradientRender.material.SetFloat("_Radius1", r0);
        m_GradientRender.material.SetFloat("_Radius2", r1);
    }

    /// <summary>
    /// The offset change is what persists, because Update overwrites the local rotation from
    /// m_RotationOffset every frame.
    /// </summary>
    public static void ApplyRotation(Quaternion rotation)
    {
        // Rotate the background and shift the stars therein accordingly
        s_Shared.transform.rotation = s_Shared.transform.rotation * rotation;
        s_Shared.m_RotationOffset = s_Shared.m_RotationOffset * rotation;
        UpdateRotations();
    }

    public static void ApplyMovement(Vector3 v)
    {
        // Move the offset
        Vector3 localMove = s_Shared.transform.worldToLocalMatrix.MultiplyVector(v);
        s_Shared.m_Offset += localMove;

        Vector3 newOffset = s_Shared.m_Offset;
        // Reset the offset and reposition the stars accordingly
        for (int i = 0; i < 3; i++)
        {
            // Wraps once per call, so a single step beyond 120 on an axis stays out of range. For
            // example, an offset of -5 becomes 115.
            if (newOffset[i] < 0)
            {
                newOffset[i] += 120.0f;
            }
            else if (newOffset[i] > 120.0f)
            {
                newOffset[i] -= 120.0f;
            }
        }
        // 120 times each parallax (1, 1/2, 1/3, 1/4) gives 120, 60, 40 or 30, all even. Wrapping
        // the offset therefore shifts every star by a whole period of ModVec and causes no visible
        // jump.
        s_Shared.m_Offset = newOffset;
        s_Shared.UpdatePositions();
    }

    /// <summary>
    /// Wraps each component into [-1, 1). For example, 1.3 gives 2.3, then 4.3 % 2 = 0.3, then
    /// -0.7. C# % keeps the sign of the dividend, so this holds only for components above -3.
    /// </summary>
    public Vector3 ModVec(Vector3 input)
    {
        input += Science.OneVec;
        input.x = (input.x + 2.0f) % 2.0f;
        input.y = (input.y + 2.0f) % 2.0f;
        input.z = (input.z + 2.0f) % 2.0f;
        input -= Science.OneVec;
        return input;
    }
}
