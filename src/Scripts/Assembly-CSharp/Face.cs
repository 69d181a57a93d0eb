/*
 * Stores one triangle of a Surface as three indices into its vertex list. It also keeps a cached
 * centroid and bounding radius, neighbor face indices (-1 for none), and placement state such as
 * elevation tier, occupancy and work flags. Geometry helpers read positions through m_Surface, so
 * they reflect later vertex moves, whereas m_Centroid and m_BoundingRadius change only when
 * CalcCentroid runs again. MatchesParams filters faces against a Surface.GetFaceRequestParams
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Face
{
    public Surface m_Surface;
    public Vector3 m_CentroidNormal;
    public Vector3 m_Centroid;
	public float m_BoundingRadius;
	public float m_ElevationTier;
	public List<int> m_Vertices;
    public List<Vector3> m_VertexNormals;
    public List<Vector3> m_VertexTangents;
    public List<Vector2> m_UVs;
    public List<int> m_Neighbors;
    public bool m_Horizontal;
    public bool m_Stitched;
    
    public bool m_Occupied;

    public int m_WorkedFlags;

    public Face(Surface surf, int vA, int vB, int vC)
    {
        m_Surface = surf;
        m_Vertices = new List<int>() { vA, vB, vC };
        m_UVs = new List<Vector2>() { Vector2.zero, Vector2.zero, Vector2.zero };
        m_VertexTangents = new List<Vector3>();
        m_Neighbors = new List<int>() { -1, -1, -1 };
        m_Horizontal = true;
        m_Stitched = false;
        m_Occupied = false;
        m_ElevationTier = 0.0f;
        m_WorkedFlags = 0;
    }

    /// <summary>
    /// Copies geometry and placement state, but resets neighbors to -1 so they must be rebuilt, and
    /// starts tangents empty; m_Stitched and m_WorkedFlags keep their defaults.
    /// </summary>
    public Face(Surface surf, Face other)
    {
        m_Surface = surf;
        m_Horizontal = other.m_Horizontal;
        m_Vertices = new List<int>() { other.m_Vertices[0], other.m_Vertices[1], other.m_Vertices[2] };
        m_UVs = new List<Vector2>() { other.m_UVs[0], other.m_UVs[1], other.m_UVs[2] };
        m_VertexTangents = new List<Vector3>();
        m_Neighbors = new List<int>() { -1, -1, -1 };
        m_Centroid = other.m_Centroid;
        m_BoundingRadius = other.m_BoundingRadius;
		m_ElevationTier = other.m_ElevationTier;
		m_Occupied = other.m_Occupied;
    }

    public void CalcCentroid()
    {
        Vector3 centroid = Vector3.zero;

        for (int i = 0; i < m_Vertices.Count; ++i)
        {
            centroid += m_Surface.m_Vertices[m_Vertices[i]];
        }

        m_Centroid = centroid / (float)(m_Vertices.Count);

        m_BoundingRadius = 0.0f;

        // The bounding radius is the largest centroid-to-vertex distance, so a sphere of that
        // radius around the centroid contains the whole triangle.
        for (int i = 0; i < m_Vertices.Count; ++i)
        {
            float dist = Vector3.Distance(m_Centroid, m_Surface.m_Vertices[m_Vertices[i]]);
            m_BoundingRadius = Mathf.Max(m_BoundingRadius, dist);
        }
    }

    /// <summary>
    /// Returns the cached value from CalcCentroid, which is the zero vector until that method has
    /// run.
    /// </summary>
    public Vector3 GetCentroid()
    {
        return m_Centroid;
    }

    public Face GetNeighbor(int i)
    {
        if (m_Neighbors[i] < 0)
        {
            return null;
        }

        return m_Surface.m_Faces[m_Neighbors[i]];
    }

    public bool IsNeighborOf(Face other)
    {
        int sharedVertices = 0;

        for (int i = 0; i < 3; ++i)
        {
            // Two shared vertices means a shared edge; a face compared with itself also counts.
            if (other.m_Vertices.Contains(m_Vertices[i]))
                ++sharedVertices;
        }

        return sharedVertices >= 2;
    }

    public int VertexNotSharedWithNeighbor(Face n)
    {
        // Returns the first vertex index absent from n, or -1 when all three are shared.
        for (int i = 0; i < 3; ++i)
        {
            if (!n.m_Vertices.Contains(m_Vertices[i]))
            {
                return m_Vertices[i];
            }
        }

        return -1;
    }

    public void ReplaceNeighbor(Face oldNeighbor, int new_neighbor_idx)
    {
        // The old neighbor's index comes from a linear search of its surface's face list, and only
        // the first matching slot is replaced.
        int old_neighbor_idx = oldNeighbor.m_Surface.m_Faces.IndexOf(oldNeighbor);

		for (int i = 0; i < m_Neighbors.Count; ++i)
        {
            if (m_Neighbors[i] == old_neighbor_idx)
            {
				m_Neighbors[i] = new_neighbor_idx;
                break;
            }
        }
    }

	public void AddVertsToUniqueList(List<int> vertList)
	{
		for (int i = 0; i < m_Vertices.Count; ++i)
		{
			if (!vertList.Contains(m_Vertices[i]))
			{
				vertList.Add(m_Vertices[i]);
			}
		}
	}

    public Vector2 GetBarycentricCoords(Vector3 point)
    {
        Vector3 vA = m_Surface.m_Vertices[m_Vertices[0]];
        Vector3 vB = m_Surface.m_Vertices[m_Vertices[1]];
        Vector3 vC = m_Surface.m_Vertices[m_Vertices[2]];

        Vector3 v0 = vB - vA, v1 = vC - vA, v2 = point - vA;

        float d00 = Vector3.Dot(v0, v0);
        float d01 = Vector3.Dot(v0, v1);
        float d11 = Vector3.Dot(v1, v1);
        float d20 = Vector3.Dot(v2, v0);
        float d21 = Vector3.Dot(v2, v1);
        // Solves for the weights of vB (x) and vC (y); the weight of vA is 1 - x - y. For example,
        // point = vB gives (1, 0).
        float denom = d00 * d11 - d01 * d01;
        Vector2 uv;

        uv.x = (d11 * d20 - d01 * d21) / denom;
        uv.y = (d00 * d21 - d01 * d20) / denom;

        return uv;
    }

    public Vector3 GetCenterOfEdgeWith(Face neighbor)
    {
        int vertexA = VertexNotSharedWithNeighbor(neighbor);
        Vector3 result = Vector3.zero;

        // The two vertices other than the unshared one form the common edge, so half their sum is
        // its midpoint.
        for (int i = 0; i < 3; ++i)
        {
            if (m_Vertices[i] == vertexA)
                continue;

            result += m_Surface.m_Vertices[m_Vertices[i]];
        }

        return result * 0.5f;
    }

    public int GetOriginalVertexIndexClosestTo(Vector3 pos)
    {
        float minDist= float.MaxValue;
        int closestIdx = -1;

        // Only faces that the surface reports as original have a counterpart from GetOriginalFace;
        // any other face returns -1.
        if (!m_Surface.IsOriginalFace(this))
        {
            return -1;
        }

        Face originalFace = Surface.GetOriginalFace(m_Surface.GetSubdivisionLevel(), m_Surface.m_Faces.IndexOf(this));

        for (int i = 0; i < 3; ++i)
        {
            // Squared distance gives the same ordering as distance without taking a square root.
            float d = (m_Surface.m_Vertices[originalFace.m_Vertices[i]] - pos).sqrMagnitude;

            if (d < minDist)
            {
                minDist = d;
                // The result is an index into the surface's vertex list, not a position 0..2
                // within the face.
                closestIdx = originalFace.m_Vertices[i];
            }
        }

        return closestIdx;
    }

    public bool MatchesParams(Surface.GetFaceRequestParams options)
    {
        if (m_Horizontal && !options.m_HorizontalFaces)
        {
            return false;
        }

        if (!m_Horizontal && !options.m_VerticalFaces)
        {
            return false;
        }

        if (options.m_OriginalFacesOnly && !m_Surface.IsOriginalFace(this))
        {
            return false;
        }

        // Both height bounds are inclusive, so a tier equal to either limit passes.
        if (options.m_ExcludeAboveHeight < m_ElevationTier)
        {
            return false;
        }

        if (options.m_ExcludeBelowHeight > m_ElevationTier)
        {
            return false;
        }

        if (!options.m_AllowOccupied && m_Occupied)
        {
            return false;
        }

		// Any shared bit rejects the face; for example, excluded 0b0101 and worked 0b0100 fail.
		if ((options.m_ExcludedWorkFlags & m_WorkedFlags) != 0)
		{
			return false;
		}

        return true;
    }

    public bool IsOccupied()
    {
        return m_Occupied;
    }
}
