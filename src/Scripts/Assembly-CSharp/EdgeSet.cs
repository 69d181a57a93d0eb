/*
 * Treats a loop of border edges as the outline of an inset. BuildInsetData gathers data for each
 * distinct vertex, in first-seen order: an averaged edge normal flattened against the vertex's
 * radial direction, and the corner angle between its first two edges. InsetVertices uses that data
 * to move surface vertices inward in place. GenerateBorderVertices leaves the surface untouched
 * and instead emits original and inset positions with triangle indices for a strip. All three read
 * the surface through the first edge's inner face, so the set must not be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EdgeSet : List<Edge>
{
    public EdgeSet()
    {
    }

    /// <summary>
    /// Each edge is copied, but the copies still reference the same Surface and Face objects.
    /// </summary>
    public EdgeSet Clone()
    {
        EdgeSet newList = new EdgeSet();

        foreach (Edge e in this)
        {
            newList.Add(e.Clone());
        }

        return newList;
    }

    /// <summary>
    /// First-appearance order matters, because later methods use the position in this list as the
    /// slot index for per-vertex data.
    /// </summary>
    public List<int> GetUniqueVertices()
    {
        List<int> uniqueVertices = new List<int>();

        foreach (Edge e in this)
        {
            if (!uniqueVertices.Contains(e.m_VertexA))
            {
                uniqueVertices.Add(e.m_VertexA);
            }

            if (!uniqueVertices.Contains(e.m_VertexB))
            {
                uniqueVertices.Add(e.m_VertexB);
            }
        }

        return uniqueVertices;
    }

    private void AccrueEdgeData(int index, Vector3 edgeNormal, List<int> numContributors, List<Vector3> averageNormals, List<float> assAngle)
    {
        // The angle is captured only when the second edge arrives, while averageNormals still
        // holds just the first normal; later edges change the sum but not the angle. Both branches
        // store pi minus the angle between the two normals: asin yields at most pi/2, and the dot
        // test detects the obtuse case. Equal normals (a straight border) store pi, and
        // perpendicular normals store pi/2.
        if (numContributors[index] == 1)
        {
            // cache the angle between the first edge normal and vertex normal
            float sinAngle = Vector3.Cross(averageNormals[index], edgeNormal).magnitude;
            float angle = Mathf.Asin(sinAngle);
            if (Vector3.Dot(averageNormals[index], edgeNormal) < 0.0f)
            {
                assAngle[index] = angle;
            }
            else
            {
                assAngle[index] = Mathf.PI - angle;
            }
        }

        averageNormals[index] += edgeNormal;
        numContributors[index]++;
    }

    public void BuildInsetData(List<int> unique_vertices, ref List<Vector3> vertex_normals, ref List<float> ass_angles)
    {
        Surface surf = this[0].m_InnerFace.m_Surface;
        // The list is rebuilt from the same edge order, so it matches the caller's own
        // GetUniqueVertices result index for index.
        unique_vertices = GetUniqueVertices();
        int numVerts = unique_vertices.Count;
        List<int> numContributors = new List<int>(numVerts);
        vertex_normals = new List<Vector3>(numVerts);
        ass_angles = new List<float>(numVerts);

        for (int i = 0; i < unique_vertices.Count; ++i)
        {
            vertex_normals.Add(Vector3.zero);
            numContributors.Add(0);
            // A default near pi gives an inset scale of about 1 for vertices touched by fewer than
            // two edges.
            ass_angles.Add(3.14159f);
        }

        for (int edgeIndex = 0; edgeIndex < this.Count; ++edgeIndex)
        {
            Edge e = this[edgeIndex];
            int vert_a_idx = unique_vertices.IndexOf(e.m_VertexA);
            int vert_b_idx = unique_vertices.IndexOf(e.m_VertexB);

            AccrueEdgeData(vert_a_idx, e.m_Normal, numContributors, vertex_normals, ass_angles);
            AccrueEdgeData(vert_b_idx, e.m_Normal, numContributors, vertex_normals, ass_angles);
        }

        for (int i = 0; i < vertex_normals.Count; ++i)
        {
            // A vertex with a single contributor keeps that edge's normal, neither averaged nor
            // flattened.
            if (numContributors[i] <= 1)
                continue;

            vertex_normals[i] /= (float)(numContributors[i]);

            
            // tangentify
            Vector3 objVert = surf.m_Vertices[unique_vertices[i]];
            // The normalized position serves as the surface normal, measured from the origin, so
            // removing that component leaves a tangent direction.
            Vector3 normal = objVert.normalized;
            float dot = Vector3.Dot(vertex_normals[i], normal);
            vertex_normals[i] -= dot * normal;
            vertex_normals[i] = vertex_normals[i].normalized;
        }
    }

    public void InsetVertices(float distance)
    {
        Surface surf = this[0].m_InnerFace.m_Surface;
        List<int> unique_vertices = GetUniqueVertices();
        List<Vector3> vertex_normals = null;
        List<float> ass_angles = null;
        BuildInsetData(unique_vertices, ref vertex_normals, ref ass_angles);

        for (int i = 0; i < vertex_normals.Count; ++i)
        {
            // Sin of half the angle is at most 1, so the clamp keeps it within 0.25..1 and the
            // move within 1..4 times distance. A straight border (pi) moves by exactly distance,
            // while a right-angle corner (pi/2) moves by about 1.41 times distance, which keeps
            // both offset edges at distance.
            float scaleFactor = Mathf.Clamp(Mathf.Sin(ass_angles[i] * 0.5f), 0.25f, 4.0f);
            float moveDist = distance / scaleFactor;

            Vector3 objVert = surf.m_Vertices[unique_vertices[i]];
            float magnitude = objVert.magnitude;
            objVert += vertex_normals[i] * moveDist;
            // Restoring the original length keeps the vertex at the same distance from the origin.
            objVert = objVert.normalized * magnitude;
            surf.m_Vertices[unique_vertices[i]] = objVert;
        }
    }

    public void GenerateBorderVertices(float inset_distance, ref List<Vector3> border_vertices, ref List<int> border_indices)
    {
        Surface surf = this[0].m_InnerFace.m_Surface;
        List<int> unique_vertices = GetUniqueVertices();
        List<Vector3> vertex_normals = null;
        List<float> ass_angles = null;
        BuildInsetData(unique_vertices, ref vertex_normals, ref ass_angles);

        border_vertices = new List<Vector3>(unique_vertices.Count * 2);
        border_indices = new List<int>(this.Count * 6);

        for (int i = 0; i < vertex_normals.Count; ++i)
        {
            float scaleFactor = Mathf.Clamp(Mathf.Sin(ass_angles[i] * 0.5f), 0.25f, 4.0f);
            float moveDist = inset_distance / scaleFactor;

            Vector3 objVert = surf.m_Vertices[unique_vertices[i]];
            // Even slots hold the original position and odd slots the inset one, both scaled by
            // 1.001 to sit just above the surface.
            border_vertices.Add(objVert * 1.001f);
            float magnitude = objVert.magnitude;
            objVert += vertex_normals[i] * moveDist;
            objVert = objVert.normalized * magnitude;
            border_vertices.Add(objVert * 1.001f);
        }

        for (int edge_index = 0; edge_index < this.Count; ++edge_index)
        {
            Edge e = this[edge_index];
            int vert_a_idx = unique_vertices.IndexOf(e.m_VertexA);
            int vert_b_idx = unique_vertices.IndexOf(e.m_VertexB);

            // Each edge adds two triangles that form a quad: (A, B, A inset) and (A inset, B, B
            // inset).
            border_indices.Add(vert_a_idx * 2);
            border_indices.Add(vert_b_idx * 2);
            border_indices.Add(vert_a_idx * 2 + 1);
            border_indices.Add(vert_a_idx * 2 + 1);
            border_indices.Add(vert_b_idx * 2);
            border_indices.Add(vert_b_idx * 2 + 1);
        }
    }

    public List<Face> GetUniqueFaces()
    {
        List<Face> facesList = new List<Face>();

        // Inner and outer faces are each added once, in first-seen order.
        foreach (Edge e in this)
        {
            if(!facesList.Contains(e.m_InnerFace))
            {
                facesList.Add(e.m_InnerFace);
            }

            if (!facesList.Contains(e.m_OuterFace))
            {
                facesList.Add(e.m_OuterFace);
            }
        }

        return facesList;
    }

    public float DistToPoint(Vector3 pos)
    {
        // An empty set returns positive infinity.
        float dist = float.PositiveInfinity;

        for (int i = 0; i < this.Count; ++i)
        {
            dist = Mathf.Min(dist, this[i].DistToPoint(pos));
        }

        return dist;
    }

    public void DebugDraw()
    {
        foreach (Edge e in this)
        {
            e.DebugDraw();
        }
    }
}
