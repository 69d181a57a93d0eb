/*
 * Marks a shared border between two triangles of one surface. The constructor finds the two
 * vertices that the inner face shares with the outer face. It then derives a unit normal that lies
 * in the inner face's plane, is perpendicular to the border and points toward the inner centroid.
 * That centroid must already be computed by Face.CalcCentroid, since GetCentroid only returns the
 * cached value.
 */
using System;
using System.Linq;
using UnityEngine;

public class Edge
{
	public Surface m_Surface;
    public Face m_InnerFace;
    public Face m_OuterFace;
    public int m_VertexA;
    public int m_VertexB;
    public Vector3 m_Normal;

    public Edge()
    {
    }

    public Edge(Face innerFace, Face outerFace)
    {
        m_Surface = innerFace.m_Surface;
        m_InnerFace = innerFace;
        m_OuterFace = outerFace;

		int i = 0;

		// If vertices 0 and 1 are both shared, the loop ends with i = 2, so vertex 2 is the
		// unshared one and the edge runs from vertex 0 to vertex 1.
		for (; i < 2; ++i)
        {
            if (!m_OuterFace.m_Vertices.Contains(m_InnerFace.m_Vertices[i]))
            {
                break;
            }
        }

        m_VertexA = m_InnerFace.m_Vertices[(i + 1) % 3];
        m_VertexB = m_InnerFace.m_Vertices[(i + 2) % 3];

        Vector3 faceCentroid = innerFace.GetCentroid();
        Vector3 vA = m_Surface.m_Vertices[m_VertexA];
        Vector3 vB = m_Surface.m_Vertices[m_VertexB];
        Vector3 edgeVect = vB - vA;
        Vector3 posDirection = Vector3.Cross(edgeVect, faceCentroid - vA);
        // For example, an edge along +x with the centroid along +y gives +z from the first cross
        // product, then +y from this one, which points toward the centroid.
        m_Normal = Vector3.Cross(posDirection, edgeVect).normalized;
    }

    public Edge Clone()
    {
        return new Edge
        {
			m_Surface = m_Surface, 
            m_InnerFace = m_InnerFace,
            m_OuterFace = m_OuterFace,
            m_VertexA = m_VertexA,
            m_VertexB = m_VertexB,
            m_Normal = m_Normal
        };
    }

    public float DistToPoint(Vector3 pos)
    {
        Vector3 vA = m_Surface.m_Vertices[m_VertexA];
        Vector3 vB = m_Surface.m_Vertices[m_VertexB];
        Vector3 edgeVect = vB - vA;
        Vector3 toPoint = pos - vA;
        float length = edgeVect.magnitude;

        Vector3 closestPoint;

        if (length > 0.0f)
        {
            // For example, A=(0,0,0), B=(2,0,0) and pos=(3,1,0) give t=1.5, which clamps to 1, so
            // the closest point is B and the distance is about 1.41.
            float t = Vector3.Dot(edgeVect, toPoint) / Vector3.Dot(edgeVect, edgeVect);
            t = Mathf.Clamp(t, 0.0f, 1.0f);
            closestPoint = Vector3.Lerp(vA, vB, t);
        }
        else
        {
            closestPoint = vA;
        }

        return Vector3.Distance(closestPoint, pos);
    }

    public void DebugDraw()
    {
        Surface surf = m_InnerFace.m_Surface;
        Vector3 v1 = surf.m_Vertices[m_VertexA];
        Vector3 v2 = surf.m_Vertices[m_VertexB];
        Vector3 midPoint = (v1 + v2) * 0.5f;

        Debug.DrawLine(v1, v2, Color.green);
        Debug.DrawLine(midPoint, midPoint + (m_Normal * 0.1f), Color.red);
    }
}
