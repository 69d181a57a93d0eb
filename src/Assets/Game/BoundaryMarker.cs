/*
 * Shows a fading outline around a set of planet faces for a building. Create builds the border
 * mesh and attaches the component. Each frame, Update eases the shader alpha toward a target and
 * then zeroes that target, so the marker stays visible only while something keeps raising
 * m_IdealAlpha. It destroys itself once both values reach zero.
 */
using UnityEngine;

public class BoundaryMarker : MonoBehaviour
{
    public Renderer m_Renderer;
    public float m_IdealAlpha;
    public float m_Alpha;
    public Building m_Building;
    public float m_Radius;


    public BoundaryMarker()
    {
    }

    /// <summary>
    /// Returns null when the planet produces no border object, so callers must check the result.
    /// </summary>
    public static BoundaryMarker Create(Building building, PlanetManager planet, FaceSet faces)
    {
        Material mat = Resources.Load("Materials/White") as Material;
        GameObject go = planet.GenerateFaceBorder(mat, faces);
        if(go)
        {
            BoundaryMarker marker = go.AddComponent<BoundaryMarker>();
            marker.m_Building = building;
            marker.m_Renderer = go.GetComponent<Renderer>();
            marker.SetColors();
            return marker;
        }

        return null;
    }

    public void Update()
    {
        SetColors();
        if(m_Alpha == 0 && m_IdealAlpha == 0)
        {
            Destroy(gameObject);
        }

        // Make non-placement markers disappear until set each frame
        m_IdealAlpha = 0;
    }

    public void SetColors()
    {
        TweakGroup markerTweaks = Tweak.GetGroup("UI Boundary Marker");

        float dampTime = 5.0f;
        // Uses unscaled time so the fade keeps running while game time is slowed or paused.
        m_Alpha = Science.Delt(m_Alpha, m_IdealAlpha, Time.unscaledDeltaTime * dampTime);
        // The tweak colour is reapplied every frame, overriding any colour set earlier on the
        // material.
        m_Renderer.material.color = markerTweaks["Color"];
        m_Renderer.material.SetFloat("_Radius", m_Radius);
        m_Renderer.material.SetFloat("_Alpha", m_Alpha);
    }

    public void SetAsPlacementMarker()
    {
        m_Alpha = m_IdealAlpha = 1.0f;
        m_Renderer.material.SetFloat("_Radius", m_Radius);
        m_Renderer.material.SetFloat("_Alpha", m_Alpha);
        m_Renderer.material.SetVector("_RingColor", new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
        m_Renderer.material.SetVector("_FillColor", new Vector4(0.0f, 0.0f, 0.0f, 0.1f));
    }
}
