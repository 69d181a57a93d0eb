/*
 * Builds a face-border outline for a building being placed and tints it red for an error or white
 * otherwise; it has no per-frame logic, so its look changes only through SetError.
 */
using UnityEngine;

public class ConstructionGuide : MonoBehaviour
{
    public Renderer m_Renderer;
    public float m_IdealAlpha;
    public float m_Alpha;
    public Building m_Building;
    public float m_Radius;

    public ConstructionGuide()
    {
    }

    public static ConstructionGuide Create(Building building, PlanetManager planet, FaceSet faces, bool error=false)
    {
        Material mat = Resources.Load("Materials/White") as Material;
        Vector3 forward = planet.transform.worldToLocalMatrix.MultiplyVector(building.transform.forward);
        GameObject go = planet.GenerateFaceBorder(mat, faces);
        if(go != null)
        {
            ConstructionGuide guide = go.AddComponent<ConstructionGuide>();
            guide.m_Building = building;
            guide.m_Renderer = go.GetComponent<Renderer>();
            guide.SetError(error);
            return guide;
        }

        return null;
    }

    public void SetError(bool v)
    {
        // Reading material gives this renderer its own material instance, so the tint doesn't
        // affect other users of the shared White material.
        m_Renderer.material.color = v ? Color.red : Color.white;
    }
}
