/*
 * Keeps points, colours and radii in its object's local space and redraws each as three axis
 * crosses every frame, because Debug.DrawLine lines last one frame.
 */
using System.Collections.Generic;
using UnityEngine;

// Debug view of points (e.g. spawn points) under a planet: each frame marks them in the scene view
public class DebugDrawSpheres : MonoBehaviour
{
    List<Vector3> m_Positions = new List<Vector3>();
    List<Color> m_Colors = new List<Color>();
    List<float> m_Radii = new List<float>();

    public static DebugDrawSpheres Create(GameObject parent, string name)
    {
        GameObject obj = new GameObject(name);
        // Placed at the parent's origin with no rotation, so added positions are in the parent's
        // local space.
        obj.transform.parent = parent.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
        return obj.AddComponent<DebugDrawSpheres>();
    }

    public void AddSphere(Vector3 pos, Color c, float radius)
    {
        m_Positions.Add(pos);
        m_Colors.Add(c);
        m_Radii.Add(radius);
    }

    void Update()
    {
        // Crosses follow the object's position, rotation and scale; a radius r gives arms 2r long
        // before scaling.
        Matrix4x4 m = transform.localToWorldMatrix;
        for (int i = 0; i < m_Positions.Count; ++i)
        {
            Vector3 p = m_Positions[i];
            float r = m_Radii[i];
            Debug.DrawLine(m.MultiplyPoint(p - Science.UnitX * r), m.MultiplyPoint(p + Science.UnitX * r), m_Colors[i]);
            Debug.DrawLine(m.MultiplyPoint(p - Science.UnitY * r), m.MultiplyPoint(p + Science.UnitY * r), m_Colors[i]);
            Debug.DrawLine(m.MultiplyPoint(p - Science.UnitZ * r), m.MultiplyPoint(p + Science.UnitZ * r), m_Colors[i]);
        }
    }
}
