/*
 * Places the game camera around the active planet from a zoom parameter, a planet-relative offset,
 * an eased shift from a start point, shake, a tap nudge, and a space-map transition that pulls far
 * back. Update reads zoom input only in world view and moves the starfield by each zoom change. It
 * then rebuilds the camera position from scratch in PositionCamera and advances the space
 * transition in unscaled time. Static methods act on the instance stored by the constructor. Menu
 * views switch to NONE when a transition starts and to SPACE or WORLD when it arrives.
 */
using System;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    // Singleton
    private static CameraController s_Shared;

    // Hooks
    public Camera m_Camera;
    public Vector3 m_PlanetOffset;

    /// <summary>
    /// Seconds of unscaled time left to shake. It is only counted down inside PositionCamera.
    /// </summary>
    public float m_ShakeTimer;

    /// <summary>
    /// Set to 1 by Tapped and decayed toward 0 in Update. It scales an upward nudge of the camera.
    /// </summary>
    public float m_TapMagnitude;

    public GameObject m_Atmosphere;

    /// <summary>
    /// Zoom values are offsets along the camera's forward axis, so more negative means farther
    /// back. m_ZoomParam 0..1 maps from m_MinZoom to m_MaxZoom.
    /// </summary>
    public float m_DefaultZoom = -2.5f;
    public float m_MinZoom = -1.9f;
    public float m_MaxZoom = -10.0f;
    public float m_MouseWheelSpeed = 1.0f;
    public float m_KeyboardSpeed = 1.0f;
    public float m_StarSpeed = 1.0f;
    
    public float m_ShiftSpeed = 2.5f;

    public float m_SpaceTransitionDist = -200.0f;
    public float m_SpaceTransSpeed = 4.2f;

    private float m_ZoomParam;
    private PlanetManager m_ExpectedPlanet;

    /// <summary>
    /// A value of 1 means no shift is in progress, so the camera sits at the planet-based position.
    /// </summary>
    private float m_ShiftParam = 1.0f;
    private Vector3 m_ShiftStartPos;

    /// <summary>
    /// 0 is world view and 1 is space view. Update moves the parameter toward the target.
    /// </summary>
    private float m_SpaceTransParam;
    private float m_SpaceTransTarget;

    /// <summary>
    /// Whichever instance is constructed last becomes the shared one.
    /// </summary>
    public CameraController()
    {
        s_Shared = this;
    }

	// Use this for initialization
	void Start ()
    {
        // The default -2.5 maps to (-2.5+1.9)/(-10+1.9) ≈ 0.074.
        m_ZoomParam = Mathf.InverseLerp(m_MinZoom, m_MaxZoom, m_DefaultZoom);
    }

    void Update()
    {
        TweakGroup tweakGroup = Tweak.GetGroup("Camera");

        PlanetManager pm = GameController.GetActivePlanet();

        // Deal with zoom
        if (MenuController.InViewMode(MenuController.View.WORLD))
        {
            // Mouse wheel first
            float mouseWheel = Input.GetAxis("Mouse ScrollWheel")
                * m_MouseWheelSpeed;

            float oldParam = m_ZoomParam;
            // Raising the parameter moves toward m_MaxZoom, farther from the planet. The ZoomIn
            // action raises it and ZoomOut lowers it.
            m_ZoomParam += mouseWheel;

            InputController input = InputController.Shared();
            if (input.IsOn(InputController.c_ActionZoomIn))
            {
                m_ZoomParam += m_KeyboardSpeed;
            }
            else if (input.IsOn(InputController.c_ActionZoomOut))
            {
                m_ZoomParam -= m_KeyboardSpeed;
            }
            m_ZoomParam = Mathf.Clamp(m_ZoomParam, 0.0f, 1.0f);

            // Move the background based on actual change
            float delta = m_ZoomParam - oldParam;
            // Comparing after clamping means input at a limit does not move the stars.
            if (delta != 0.0f)
            {
                // Technically this should be cached in real time 
                BackgroundController.ApplyMovement(
                    Science.UnitZ * (m_StarSpeed * delta));
                MissionController.LogCameraZoom();
            }

            // Detect switches of planet
            if (pm != m_ExpectedPlanet)
            {
                m_ExpectedPlanet = pm;
            }
        }

        // Deal with shift
        m_ShiftParam = Science.Delt(m_ShiftParam, 1.0f, Time.unscaledDeltaTime);

        // Position the camera accordingly
        PositionCamera();

        // Respond to the map transition flag
        if(GameController.GameIsActive() && InputController.Shared().IsJustOn(
            InputController.c_ActionMapTransition))
        {
            ToggleMapView();
        }



        // Arrival shows SPACE at 1 and WORLD at 0. Until then the view set by ToggleMapView or
        // GoToWorldView stays in place.
        if(m_SpaceTransTarget != m_SpaceTransParam)
        {
            TweakGroup group = Tweak.GetGroup("UI Space");
            float old = m_SpaceTransParam;
            m_SpaceTransParam = Science.Delt(m_SpaceTransParam, m_SpaceTransTarget,
                m_SpaceTransSpeed * Time.unscaledDeltaTime);

            // Exert a small star speed to add dynamics
            BackgroundController.ApplyMovement(Science.UnitZ *
                ((m_SpaceTransParam - old) * (float)group["Space Transition Star Motion"]));

            // Determine finalization
            if (m_SpaceTransParam == m_SpaceTransTarget)
            {
                if(m_SpaceTransParam == 1.0f)
                {
                    MenuController.Show(MenuController.View.SPACE);
                }
                else
                {
                    MenuController.Show(MenuController.View.WORLD);
                }
            }
        }

        // The tap nudge fades at the tweaked speed in unscaled time, so it decays even while the
        // game is paused.
        m_TapMagnitude = Science.Delt(m_TapMagnitude, 0.0f, Time.unscaledDeltaTime
            * (float)tweakGroup["Tap Speed"]);
    }

    public static Transform GetCameraTransform()
    {
        return s_Shared.m_Camera.transform;
    }

    /// <summary>
    /// The target is 1 only when the parameter is exactly 0. For example, toggling at 0.4 heads
    /// back to world view.
    /// </summary>
    public static void ToggleMapView()
    {
        s_Shared.m_SpaceTransTarget = s_Shared.m_SpaceTransParam == 0.0f
            ? 1.0f : 0.0f;

        // Play audio
        if (s_Shared.m_SpaceTransTarget == 0.0f)
        {
            AudioController.PlayAudio(AudioController.e_TransitionToPlanet);
        }
        else
        {
            AudioController.PlayAudio(AudioController.e_TransitionToSpace);
        }

        MenuController.Show(MenuController.View.NONE);
    }

    /// <summary>
    /// Sets the parameter and target together, so Update sees no transition and plays no audio.
    /// </summary>
    public static void SnapToWorldView()
    {
        s_Shared.m_SpaceTransTarget = 0.0f;
        s_Shared.m_SpaceTransParam = 0.0f;
        MenuController.Show(MenuController.View.WORLD);
    }

    /// <summary>
    /// Leaves the parameter unchanged so Update animates back to 0 and then shows WORLD.
    /// </summary>
    public static void GoToWorldView()
    {
        AudioController.PlayAudio(AudioController.e_TransitionToPlanet);

        s_Shared.m_SpaceTransTarget = 0.0f;
        MenuController.Show(MenuController.View.NONE);
    }

    /// <summary>
    /// Records the current position in camera-local terms with z dropped. Resetting the parameter
    /// to 0 makes PositionCamera blend from there toward the planet position.
    /// </summary>
    public void StartShift()
    {
        m_ShiftStartPos = m_Camera.transform.worldToLocalMatrix.MultiplyVector(
            m_Camera.transform.position);
        m_ShiftParam = 0.0f;
        m_ShiftStartPos.z = 0.0f;
    }

    public static void SetOffset(Vector3 offset)
    {
        s_Shared.SetOffsetLocal(offset);
    }

    public void SetOffsetLocal(Vector3 offset)
    {
        m_PlanetOffset = offset;
    }

    public static void SnapToOffset(Vector3 offset)
    {
        s_Shared.SnapToOffsetLocal(offset);
    }

    /// <summary>
    /// Unlike SetOffsetLocal, this ends any shift, so the camera jumps straight to the new offset.
    /// </summary>
    public void SnapToOffsetLocal(Vector3 offset)
    {
        m_PlanetOffset = offset;
        this.m_ShiftParam = 1.0f;
    }

    public static void SetRotation(Quaternion q)
    {
        s_Shared.m_Camera.transform.localRotation = q;
        s_Shared.PositionCamera();
        BackgroundController.UpdateRotations();
    }

    /// <summary>
    /// Not clamped here. Update clamps it in world view, and Mathf.Lerp in PositionCamera clamps
    /// otherwise.
    /// </summary>
    public static void SetZoom(float z)
    {
        s_Shared.m_ZoomParam = z;
    }

    /// <summary>
    /// Also shakes the active planet when there is one.
    /// </summary>
    public static void StartShake()
    {
        TweakGroup tweakGroup = Tweak.GetGroup("Camera");
        s_Shared.m_ShakeTimer = (float)tweakGroup["Shake Length"];
        PlanetManager pm = GameController.GetActivePlanet();
        if(pm != null)
        {
            pm.Shake();
        }
    }

    public static void Tapped()
    {
        s_Shared.m_TapMagnitude = 1.0f;
    }

    private void PositionCamera()
    {
        TweakGroup tweakGroup = Tweak.GetGroup("Camera");

        PlanetManager pm = GameController.GetActivePlanet();
        Vector3 pos = Vector3.zero;
        if (pm)
        {
            pos = pm.transform.position;
        }
        pos.z = 0.0f;
        pos += m_Camera.transform.localToWorldMatrix.MultiplyVector(
            m_PlanetOffset);

        float t = Ease.InOutSine(m_ShiftParam, 0.0f, 1.0f);

        Vector3 startPos = m_Camera.transform.localToWorldMatrix.MultiplyVector(
            m_ShiftStartPos);

        Vector3 donePos = Vector3.Lerp(startPos, pos, t);

        // Get the actual zoom parameter
        float zoom = Mathf.Lerp(m_MinZoom, m_MaxZoom, m_ZoomParam);

        // Force push zoom away given planet offset
        float planetDist = m_PlanetOffset.x * m_PlanetOffset.x
            + m_PlanetOffset.y * m_PlanetOffset.y;
        // "Min Radius" is compared against a squared distance. With Min Radius 4 and offset (1,1),
        // minZoom is √2 ≈ 1.41 plus the extra. At an offset of radius 2 or more, only the extra
        // remains.
        float minZoom = Mathf.Sqrt(Mathf.Max(0.0f,
            (float)tweakGroup["Min Radius"] - planetDist))
            + (float)tweakGroup["Min Distance Extra"];

        // Move us in so the radius doesn't collide
        zoom = Mathf.Min(zoom, -minZoom);

        // Handle space transition zoom
        zoom += m_SpaceTransitionDist * m_SpaceTransParam;

        // Push far plane back to see all
        m_Camera.farClipPlane = Mathf.Min(-zoom + 3.0f,
            -m_SpaceTransitionDist - 2.0f);

        // Add a zoom translation to this
        donePos += zoom * m_Camera.transform.forward;

        // Apply shake
        m_Camera.transform.localPosition = donePos;
        if (m_ShakeTimer > 0.0f)
        {
            m_ShakeTimer -= Time.unscaledDeltaTime;
            m_Camera.transform.localPosition += UnityEngine.Random.onUnitSphere
                * (float)tweakGroup["Shake Magnitude"];
        }

        // Apply tap
        if(m_TapMagnitude > 0.0f)
        {
            // Applied after the shaken local position, along the camera's up axis in world space.
            m_Camera.transform.position += m_Camera.transform.up * (m_TapMagnitude
                * (float)tweakGroup["Tap Magnitude"]);
        }

        // Update atmosphere roation
        this.UpdateAtmosphere();
    }

    public void UpdateAtmosphere()
    {
        PlanetManager pm = GameController.GetActivePlanet();

        // Handle atmosphere
        if (pm)
        {
            m_Atmosphere.transform.position = pm.transform.position;
        }
        // Turns the atmosphere so its -Z axis points at the camera.
        m_Atmosphere.transform.rotation = Quaternion.FromToRotation(-Science.UnitZ, (m_Camera.transform.position - m_Atmosphere.transform.position).normalized);

    }
} // End of CameraController

// End of File
