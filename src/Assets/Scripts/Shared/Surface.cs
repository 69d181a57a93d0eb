/*
 * Builds a triangulated sphere from a subdivided icosahedron, edits it by stitching, extruding,
 * insetting and exploding faces, answers face queries, and turns it into Unity meshes or a binary
 * stream. EnsureLoaded fills a static cache with subdivision levels 0 to 4, either read from
 * binary resources or generated and written to disk, and CreateFromIcosohedron hands out clones of
 * those entries. Faces refer to vertices and to neighboring faces by list index. A clone keeps the
 * face order of its cache entry, so methods such as GetOriginalVersionOfFace and FindFlatVertex
 * pair a face with the cached face at the same index. Most edits append new vertices and faces
 * after the base ones, which is why the first faces of a list are treated as the originals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

public class Surface
{
	/// <summary>
	/// Filter passed to GetFacesInSphere, GetFaces and GetFaceForPoint. The two orientation flags
	/// select faces by m_Horizontal, m_OriginalFacesOnly limits the scan to the first 1280 faces,
	/// and the two heights bound m_ElevationTier.
	/// </summary>
	public struct GetFaceRequestParams
	{
		public bool m_HorizontalFaces;
		public bool m_VerticalFaces;
		public bool m_OriginalFacesOnly;
		public bool m_AllowOccupied;
		/// <summary>
		/// A face is kept only when m_ExcludeBelowHeight &lt;= m_ElevationTier &lt;=
		/// m_ExcludeAboveHeight; both ends are inclusive, so a tier equal to a bound passes.
		/// </summary>
		public float m_ExcludeAboveHeight;
		public float m_ExcludeBelowHeight;
		public int m_ExcludedWorkFlags;
	}

    /// <summary>
    /// Cache of the base surfaces, indexed by subdivision level 0 to 4. It is null until
    /// EnsureLoaded runs, and the static accessors and CreateFromIcosohedron index into it without
    /// a check.
    /// </summary>
    private static Surface[] s_Surfaces;

	public List<Face> m_Faces;
	public List<Vector3> m_Vertices;

	public bool m_DoProfiling;

	/// <summary>
	/// For each vertex, up to six indices of the faces that use it, with -1 in unused slots. It is
	/// filled by CalculateOriginalNeighbors or read from the stream, and it is stored as short, so
	/// face indices must fit in 16 bits.
	/// </summary>
	public short[][] m_OriginalVertexNeighbors;

	public Surface ()
	{
	}

	/// <summary>
	/// The null check makes later calls return at once. This must run before CreateFromIcosohedron,
	/// GetOriginalFace, GetOriginalVertexNeighbors or FindFlatVertex, since those index s_Surfaces
	/// directly.
	/// </summary>
	public static void EnsureLoaded()
	{
        if(s_Surfaces != null)
        {
            return;
        }

        //Load surfaces of all predefined subdivision levels
        s_Surfaces = new Surface[5];
        for (int i = 0; i < 5; ++i)
        {
            // Level i is looked up as the resource Data/Icosahedron{i}, the same name
            // CreateAsIcosohedron writes under Assets/Resources, so a generated level is found as
            // a resource on a later load.
            TextAsset textAsset = Resources.Load("Data/Icosahedron" + i) as TextAsset;
            //If it exsists, fetch it from resources, otherwise generate it
            bool force_generate = false;

            if (!Application.isEditor)
                force_generate = false;

            if (textAsset && !force_generate)
            {
                Stream ms = new MemoryStream(textAsset.bytes);
                BinaryReader reader = new BinaryReader(ms);

                // The full reader also restores m_OriginalVertexNeighbors, which the static
                // lookups need.
                Surface surface = Surface.ReadFromStreamFull(reader);
                reader.Close();
                ms.Close();
                s_Surfaces[i] = surface;            
            }
            else
            {
                // Without a resource the level is built in code, and CreateAsIcosohedron also
                // writes the .bytes file as a side effect.
                Surface surface = new Surface();
                surface.CreateAsIcosohedron(i);
                s_Surfaces[i] = surface;
            }
        }
	}

	/// <summary>
	/// Returns a copy so callers can edit vertices and faces without touching the shared cache.
	/// recursions must be 0 to 4, and EnsureLoaded must have run.
	/// </summary>
	public static Surface CreateFromIcosohedron (int recursions)
	{
        return s_Surfaces[recursions].Clone();
    }

	/// <summary>
	/// Builds a unit-radius sphere. Each pass splits every triangle into four, so the face count is
	/// 20 × 4^recursions (20, 80, 320, 1280, 5120). The vertex count goes 12, 42, 162, 642, 2562,
	/// because a midpoint on a shared edge is created only once.
	/// </summary>
	public void CreateAsIcosohedron (int recursions)
	{
		BeginSample("Create As Icosohedron");
		//Verts are shared between faces
		//while vertex normals are separate for each face
		//Triangle vert winding is counterclockwise
        m_Faces = new List<Face>();
        m_Vertices = new List<Vector3>();

		// t is the golden ratio, about 1.618. The twelve points (±1, ±t, 0) and their cyclic
		// permutations are the icosahedron corners, and normalizing puts each one on the unit
		// sphere.
		float t = (1f + Mathf.Sqrt(5f)) / 2f;

		m_Vertices.Add(new Vector3 (-1f, t, 0f).normalized);
		m_Vertices.Add(new Vector3 (1f, t, 0f).normalized);
		m_Vertices.Add(new Vector3 (-1f, -t, 0f).normalized);
		m_Vertices.Add(new Vector3 (1f, -t, 0f).normalized);

		m_Vertices.Add(new Vector3 (0f, -1f, t).normalized);
		m_Vertices.Add(new Vector3 (0f, 1f, t).normalized);
		m_Vertices.Add(new Vector3 (0f, -1f, -t).normalized);
		m_Vertices.Add(new Vector3 (0f, 1f, -t).normalized);

		m_Vertices.Add(new Vector3 (t, 0f, -1f).normalized);
		m_Vertices.Add(new Vector3 (t, 0f, 1f).normalized);
		m_Vertices.Add(new Vector3 (-t, 0f, -1f).normalized);
		m_Vertices.Add(new Vector3 (-t, 0f, 1f).normalized);

		m_Faces = new List<Face> ();

		//Faces around vertex 0
		m_Faces.Add(new Face (this, 0, 11, 5));
		m_Faces.Add(new Face (this, 0, 5, 1));
		m_Faces.Add(new Face (this, 0, 1, 7));
		m_Faces.Add(new Face (this, 0, 7, 10));
		m_Faces.Add(new Face (this, 0, 10, 11));

		//Faces around 5, 11, 7, 1, 10
		m_Faces.Add(new Face (this, 1, 5, 9));
		m_Faces.Add(new Face (this, 5, 11, 4));
		m_Faces.Add(new Face (this, 11, 10, 2));
		m_Faces.Add(new Face (this, 10, 7, 6));
		m_Faces.Add(new Face (this, 7, 1, 8));

		//Faces around 3 and 9 that lead to 3
		m_Faces.Add(new Face (this, 3, 9, 4));
		m_Faces.Add(new Face (this, 3, 4, 2));
		m_Faces.Add(new Face (this, 3, 2, 6));
		m_Faces.Add(new Face (this, 3, 6, 8));
		m_Faces.Add(new Face (this, 3, 8, 9));

		//Faces around 9 that are missing some 4 and 5
		m_Faces.Add(new Face (this, 4, 9, 5));
		m_Faces.Add(new Face (this, 2, 4, 11));
		m_Faces.Add(new Face (this, 6, 2, 10));
        m_Faces.Add(new Face (this, 8, 6, 7));
		m_Faces.Add(new Face (this, 9, 8, 1));


		//Recursively subdivide
		Dictionary<int, int> midPointCache = new Dictionary<int, int> ();
		// The midpoint cache lives across all passes. Every edge in a later pass touches a vertex
		// created in the previous pass, so keys from earlier passes are never matched again.
		for (int i = 0; i < recursions; ++i)
		{
			List<Face> newFaces = new List<Face> ();

			foreach (Face f in m_Faces)
			{
				//binary triforce subdivision

				int vertex0 = f.m_Vertices [0];
				int vertex1 = f.m_Vertices [1];
				int vertex2 = f.m_Vertices [2];

				// Each edge is shared by two faces, and GetMidPointIndex returns the same index
				// for both, which keeps the mesh connected without duplicate vertices.
				int vertex01 = GetMidPointIndex (midPointCache, vertex0, vertex1);
				int vertex12 = GetMidPointIndex (midPointCache, vertex1, vertex2);
				int vertex20 = GetMidPointIndex (midPointCache, vertex2, vertex0);

				// The three corner triangles keep the parent's winding order, and the fourth is
				// the centre triangle made of the three midpoints.
				newFaces.Add (new Face (this, vertex0, vertex01, vertex20));
				newFaces.Add (new Face (this, vertex1, vertex12, vertex01));
				newFaces.Add (new Face (this, vertex2, vertex20, vertex12));
				newFaces.Add (new Face (this, vertex01, vertex12, vertex20));
			}

			// Replacing the list drops the parent faces, so after the loop m_Faces holds only the
			// finest level.
			m_Faces = newFaces;

		}

		// Neighbors are found by brute force over all face pairs, and then the per-vertex face
		// table is built; centroids are computed after both.
		CalculateNeighbors (m_Faces);
		CalculateOriginalNeighbors ();

		for (int i = 0; i < m_Faces.Count; ++i)
		{
			m_Faces[i].CalcCentroid();
		}

        // Writes the result into the project's Resources folder under the name EnsureLoaded loads.
        // FileMode.Create overwrites any existing file.
        string path = System.IO.Path.Combine(Application.dataPath, "Resources/Data/Icosahedron" + recursions + ".bytes");
        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            BinaryWriter writer = new BinaryWriter(stream);
            WriteToStreamFull(writer);
        }

		EndSample();
	}

	//This function is used to find the midpoint of two vertices, but also to make sure that midpoints don't get 'created' twice (That's why we provide a shared Vertex pool/list).
	public int GetMidPointIndex(Dictionary<int, int> cache, int indexA, int indexB)
	{
		// The key puts the smaller index in the high 16 bits, so (a, b) and (b, a) map to one
		// entry; e.g. indices 7 and 3 give (3 << 16) + 7 = 196615. Keys stay distinct only while
		// indices are below 65536.
		int lesserIndex = Mathf.Min (indexA, indexB);
		int greaterIndex = Mathf.Max (indexA, indexB);
		int key = (lesserIndex << 16) + (greaterIndex);

		int ret;
		if (cache.TryGetValue (key, out ret))
		{
			return ret;
		}
		Vector3 v1 = m_Vertices[indexA];
		Vector3 v2 = m_Vertices[indexB];
		//Normalize to project to sphere surface
		Vector3 mid = Vector3.Lerp (v1, v2, 0.5f).normalized;

		// Keep track of indices...
		ret = m_Vertices.Count;

		// The new vertex's index is the list length before the add. It is recorded in the cache so
		// the other face sharing this edge gets the same vertex.
		m_Vertices.Add (mid);

		cache.Add (key, ret);
		return ret;
	}

	/// <summary>
	/// Returns the six-slot face table of a vertex in the cached surface for that level. The row is
	/// the cached array itself, so writing to it alters the cache.
	/// </summary>
	public static short[] GetOriginalVertexNeighbors(int subdivision_level, int vertex_idx)
	{
		return s_Surfaces[subdivision_level].m_OriginalVertexNeighbors[vertex_idx];
	}

	/// <summary>
	/// Returns the cached face object itself, so any change a caller makes to it alters the cache.
	/// </summary>
	public static Face GetOriginalFace(int subdivision_level, int face_idx)
	{
		return s_Surfaces[subdivision_level].m_Faces[face_idx];
	}

    /// <summary>
    /// Copies vertex positions into a new list, builds each face with Face's copying constructor,
    /// then copies neighbor indices slot by slot. The indices stay valid because faces keep their
    /// positions in the list. m_OriginalVertexNeighbors is not copied, so a clone relies on the
    /// static cache for vertex-face lookups.
    /// </summary>
    public Surface Clone()
    {
        BeginSample("Clone");
        Surface surface = new Surface();

        surface.m_Vertices = new List<Vector3>(m_Vertices.Count);
        foreach(Vector3 v in m_Vertices)
        {
            surface.m_Vertices.Add(v);
        }

        //Create faces
        surface.m_Faces = new List<Face>(m_Faces.Count);
        for (int i = 0; i < m_Faces.Count; ++i)
        {
            Face oldFace = m_Faces[i];
            Face newFace = new Face(surface, oldFace);
            surface.m_Faces.Add(newFace);
        }

        //Set neighbors
        for (int i = 0; i < m_Faces.Count; ++i)
        {
            Face oldFace = m_Faces[i];
            Face newFace = surface.m_Faces[i];

            for(int j = 0; j < 3; ++j)
            {
                // Assigned by index, so the new face's neighbor list must already hold three
                // entries; only the first three neighbors are copied.
                newFace.m_Neighbors[j] = oldFace.m_Neighbors[j];
            }
        }

        EndSample();
        return surface;
    }

	/// <summary>
	/// Scales about the origin; nothing else is recomputed here.
	/// </summary>
	public void ScaleVertices(float scale)
	{
		for(int i = 0; i < m_Vertices.Count; ++i)
		{
			m_Vertices[i] = m_Vertices[i] * scale;
		}
	}

	/// <summary>
	/// Maps faces of another surface to the faces at the same indices in this one, which is correct
	/// only when both lists share an order, as clones of one cache entry do. Each lookup is a
	/// linear IndexOf, so cost grows with the set size times the face count.
	/// </summary>
	public FaceSet RemapFaceSet(FaceSet otherSet)
	{
		BeginSample("Remap Faceset");
		//Find the matching faces in this surface
		FaceSet remappedSet = new FaceSet();

		foreach(Face f in otherSet)
		{
			int idx = f.m_Surface.m_Faces.IndexOf(f); //Assumes ordering wont change
			remappedSet.Add(m_Faces[idx]);
		}

		EndSample();
		return remappedSet;

	}

	/// <summary>
	/// For each face in the argument, scans every face of m_Faces and writes the index of each face
	/// that passes IsNeighborOf into the neighbor slots in scan order. Existing slots are
	/// overwritten first, and entries are appended when the list is shorter. Cost is the argument
	/// size times m_Faces.Count, which is quadratic when called with m_Faces itself.
	/// </summary>
	public void CalculateNeighbors(List<Face> faces)
	{
		//Links up all neighbors
		BeginSample("Calculate Neighbors");
		foreach(Face f in faces)
		{
			int currentNeighbor = 0;

			for(int k = 0; k < m_Faces.Count; ++k)
			{
				Face currentFace = m_Faces[k];

				if(f == currentFace)
				{
					continue;
				}

				//if not already have neighbor, try to find one
				if(f.IsNeighborOf(currentFace))
				{
					if(f.m_Neighbors.Count <= currentNeighbor)
					{
						f.m_Neighbors.Add(k);
					}
					else
					{
						f.m_Neighbors[currentNeighbor] = k;
					}
					currentNeighbor++;
				}
			}
		}

		EndSample();
	}

	/// <summary>
	/// Builds the vertex-to-face table that WriteToStreamFull stores. On the sphere built here each
	/// vertex touches five or six faces, so six slots are enough.
	/// </summary>
	public void CalculateOriginalNeighbors()
	{
		//find the faces around each vertex (up to 6, unused slots stay -1)

		m_OriginalVertexNeighbors = new short[m_Vertices.Count][];

		//Initialize all to -1
		for(int i = 0; i < m_Vertices.Count; ++i)
		{
			short[] neighbors = m_OriginalVertexNeighbors[i] = new short[6];
			for(int k = 0; k < 6; ++k)
			{
				neighbors[k] = -1;
			}
		}

		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face face = m_Faces[i];

			for(int j = 0; j < 3; ++j)
			{
				int v_idx = face.m_Vertices[j];

				short[] neighbors = m_OriginalVertexNeighbors[v_idx];
				for(int k = 0; k < 6; ++k)
				{
					// The first empty slot takes the face, and the duplicate check stops a face
					// that lists a vertex twice from filling two slots. Slots fill in ascending
					// face order, and a seventh face for a vertex would be dropped.
					if(neighbors[k] == -1)
					{
						//Empty, this is our face
						neighbors[k] = (short)i;
						break;
					}
					else if(neighbors[k] == i)
					{
						//Already have this one...
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Finds this face's index here and returns the cached face at that index, for the level
	/// GetSubdivisionLevel infers from the face count. Returns null when the face is not in this
	/// surface.
	/// </summary>
	public Face GetOriginalVersionOfFace(Face f)
	{
		int idx = m_Faces.IndexOf(f);

		if(idx < 0)
		{
			return null;
		}

		int recursions = GetSubdivisionLevel();
		return GetOriginalFace(recursions, idx);	
	}

	/// <summary>
	/// Depends on m_Horizontal, which CalculateNormals sets, so the result reflects the normals
	/// last computed.
	/// </summary>
	public FaceSet GetAllHorizontalFaces()
	{
		FaceSet ret = new FaceSet();

		foreach(Face f in m_Faces)
		{
			if(f.m_Horizontal)
			{
				ret.Add(f);
			}
		}

		return ret;
	}

	/// <summary>
	/// Returns the faces that pass the filters and whose bounding sphere meets the query sphere.
	/// </summary>
	public FaceSet GetFacesInSphere(Vector3 origin, float radius, GetFaceRequestParams options)
	{
		FaceSet facesInRange = new FaceSet();
		// 1280 is the face count GetNumOriginalFaces gives for level 3 (20 × 4³). The
		// original-only option therefore limits the scan to the first 1280 faces at any level, and
		// the list must hold at least that many faces.
		int totalFaces = (options.m_OriginalFacesOnly ? 1280 : m_Faces.Count);

		for (int i = 0; i < totalFaces; ++i)
		{
			Face f = m_Faces[i];

			if (f.m_Horizontal && !options.m_HorizontalFaces)
				continue;
			
			if (!f.m_Horizontal && !options.m_VerticalFaces)
				continue;
			
			if (f.m_ElevationTier > options.m_ExcludeAboveHeight)
				continue;
			
			if (f.m_ElevationTier < options.m_ExcludeBelowHeight)
				continue;

			// Comparing squared lengths avoids a square root. With radius 2 and bounding radius
			// 0.5 the threshold is 2.5, so a centroid 2.4 away (5.76 < 6.25) is kept and one 2.6
			// away (6.76) is not.
			float dist = (f.m_Centroid - origin).sqrMagnitude;
			float thresh = radius + f.m_BoundingRadius;
			//Make sure we are within centroid + bounding radius of query object
			if (dist < thresh * thresh)
			{
				facesInRange.Add(f);
			}
		}

		return facesInRange;
	}

	//Fetch faces similarly to above but do not pay any heed to the origin, just return all faces in game depending on settings
	public FaceSet GetFaces(GetFaceRequestParams options)
	{
		FaceSet facesInRange = new FaceSet();

		// Uses the same filters as GetFacesInSphere without the distance test, and the same 1280
		// limit applies.
		int totalFaces = (options.m_OriginalFacesOnly ? 1280 : m_Faces.Count);

		for (int i = 0; i < totalFaces; ++i)
		{
			Face f = m_Faces[i];

			if (f.m_Horizontal && !options.m_HorizontalFaces)
				continue;
			
			if (!f.m_Horizontal && !options.m_VerticalFaces)
				continue;
			
			if (f.m_ElevationTier > options.m_ExcludeAboveHeight)
				continue;
			
			if (f.m_ElevationTier < options.m_ExcludeBelowHeight)
				continue;

			facesInRange.Add(f);

		}

		return facesInRange;
	}

	/// <summary>
	/// Returns the first face in list order that passes the filters and contains the point, or null
	/// if none does.
	/// </summary>
	public Face GetFaceForPoint(Vector3 point, GetFaceRequestParams options)
	{
		int totalFaces = (options.m_OriginalFacesOnly ? 1280 : m_Faces.Count);
		
		for (int i = 0; i < totalFaces; ++i)
		{
			Face f = m_Faces[i];
			
			if (f.m_Horizontal && !options.m_HorizontalFaces)
				continue;

			if (!f.m_Horizontal && !options.m_VerticalFaces)
				continue;
			
			if (f.m_ElevationTier > options.m_ExcludeAboveHeight)
				continue;
			
			if (f.m_ElevationTier < options.m_ExcludeBelowHeight)
				continue;
		
			// The centroid and bounding-radius check is a cheap rejection before the barycentric
			// test.
			float dist = (f.m_Centroid - point).sqrMagnitude;
			float thresh = f.m_BoundingRadius;
			if (dist > thresh * thresh)
				continue;

			// Both coordinates must be above 0 and sum to at most 1. A point exactly on an edge
			// where either coordinate is 0 is not matched, while a point on the edge where the sum
			// equals 1 is.
			Vector2 bary = f.GetBarycentricCoords(point);

			//Is P within the bounds?
			if (bary.x > 0f && bary.x <= 1f &&
			    bary.y > 0f && bary.y <= 1f &&
			    (bary.x + bary.y) <= 1f)
			{
				return f;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Builds a map from every vertex index to the faces that use it, with an empty list for
	/// vertices no face uses. Contains stops a face from being listed twice, at the cost of a
	/// linear search per add.
	/// </summary>
	public Dictionary<int, List<Face>> GetVertexNeighboringFaceDictionary()
	{
		BeginSample("Get Vertex Neighboring Face Dictionary");
		Dictionary<int, List<Face>> dictionary = new Dictionary<int, List<Face>>();

		for (int i = 0; i < m_Vertices.Count; ++i)
		{
			List<Face> facesContainingVert = new List<Face>();
			dictionary.Add(i, facesContainingVert);
		}

		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];

			for (int k = 0; k < 3; ++k)
			{
				int vertIdx = f.m_Vertices[k];
				List<Face> fList = dictionary[vertIdx];

				if (!fList.Contains(f))
				{
					fList.Add(f);
				}
			}
		}

		EndSample();
		return dictionary;
	}

	/// <summary>
	/// Appends a copy of each listed vertex and returns the new indices in the same order; e.g.
	/// with 100 vertices, input [4, 9] appends copies of 4 and 9 and returns [100, 101].
	/// </summary>
	public List<int> CloneVertices(List<int> originalVertices)
	{
		BeginSample("Clone Vertices");
		List<int> newVertices = new List<int>();

		for (int i = 0; i < originalVertices.Count; ++i)
		{
			Vector3 originalVert = m_Vertices[originalVertices[i]];

			newVertices.Add(m_Vertices.Count);
			m_Vertices.Add(originalVert);
		}
		EndSample();

		return newVertices;
	}

	/// <summary>
	/// Detaches innerFaces from the rest of the mesh along originalEdgeSet. Every edge vertex is
	/// duplicated, the inner faces are moved onto the duplicates, and each edge gets two wall
	/// triangles joining the old vertex pair to the new pair. The copies start at the same
	/// positions, so the walls have zero area until the returned edge set, which refers to the new
	/// vertices, is moved. The wall faces also go into stitchedFaces so callers can refresh their
	/// centroids.
	/// </summary>
	public EdgeSet StitchEdges(FaceSet innerFaces, EdgeSet originalEdgeSet, float paletteY, FaceSet stitchedFaces, bool reverseAO = false)
	{
		BeginSample("Stitch Edges");
		List<Face> faces = originalEdgeSet.GetUniqueFaces();
		List<int> oldVertices = originalEdgeSet.GetUniqueVertices();
		//map from old verts to new verts
		//save list of new verts
		List<int> newVertices = CloneVertices(oldVertices);
		//map from old edges to new verts
		EdgeSet newEdgeSet = originalEdgeSet.Clone();

		// UV x acts as a 0-to-1 ramp across the wall, on palette row paletteY, and reverseAO swaps
		// which side gets 1.
		Vector2 innerUV = new Vector2(1f, paletteY);
		Vector2 outerUV = new Vector2(0f, paletteY);

		if (reverseAO)
		{
			outerUV.x = 1f;
			innerUV.x = 0f;
		}

		for (int i = 0; i < originalEdgeSet.Count; ++i)
		{
			Edge originalEdge = originalEdgeSet[i];
			Edge newEdge = newEdgeSet[i];

			// oldVertices and newVertices are parallel lists, so the position of an old index in
			// the first list gives its copy in the second.
			newEdge.m_VertexA = newVertices[oldVertices.IndexOf(originalEdge.m_VertexA)];
			newEdge.m_VertexB = newVertices[oldVertices.IndexOf(originalEdge.m_VertexB)];

			// facea uses old A, old B and new A, and faceb uses old B, new B and new A. Together
			// they form the quad between the two copies of the edge, split along the line from old
			// B to new A.
			Face facea = new Face(this, originalEdge.m_VertexA, originalEdge.m_VertexB, newEdge.m_VertexA);
			Face faceb = new Face(this, originalEdge.m_VertexB, newEdge.m_VertexB, newEdge.m_VertexA);

			// The indices are taken before the adds, so they are the positions at which the two
			// faces land.
			int idxa = m_Faces.Count;
			int idxb = m_Faces.Count + 1;

			m_Faces.Add(facea);
			m_Faces.Add(faceb);

			//replace neighbor indices

			originalEdge.m_OuterFace.ReplaceNeighbor(originalEdge.m_InnerFace, idxa);
			// The outer face now borders facea and the inner face borders faceb in place of each
			// other, so neighbor walks cross the wall.
			originalEdge.m_InnerFace.ReplaceNeighbor(originalEdge.m_OuterFace, idxb);

			//Stitch faces will always use Y on palete
			facea.m_ElevationTier = paletteY;
			faceb.m_ElevationTier = paletteY;

			// facea has two outer corners (old A, old B) and one inner corner (new A), while faceb
			// has one outer corner and two inner ones, matching the vertices each face uses.
			facea.m_UVs[2] = innerUV;

			facea.m_UVs[0] = facea.m_UVs[1] = outerUV;

			faceb.m_UVs[0] = outerUV;
			faceb.m_UVs[1] = faceb.m_UVs[2] = innerUV;

			facea.m_Stitched = true;
			faceb.m_Stitched = true;

			faces.Add(facea);
			faces.Add(faceb);
			stitchedFaces.Add(facea);
			stitchedFaces.Add(faceb);
		}

		//replace all inner face vertices with new vertices

		for (int i = 0; i < innerFaces.Count; ++i)
		{
			Face f = innerFaces[i];
			for (int j = 0; j < 3; ++j)
			{
				// Only vertices on the stitched edge are swapped for their copies; interior
				// vertices are not in oldVertices and keep their indices. This runs after the wall
				// faces are built, since those still need the old indices.
				int vertIdx = oldVertices.IndexOf(f.m_Vertices[j]);

				if (vertIdx < 0)
				{
					//Vertex is not in old list we don't want to
					//move it
					continue;
				}

				f.m_Vertices[j] = newVertices[vertIdx];
			}

		}

		EndSample();
		return newEdgeSet;
	}

	/// <summary>
	/// Moves the faces radially, outward for a positive distance. StitchEdges first splits the
	/// region off with wall faces, then every vertex the faces use is moved. A positive distance
	/// reverses the UV ramp, and an empty set returns at once.
	/// </summary>
	public void ExtrudeFaces(FaceSet faces, float distance, float paletteY, EdgeSet precomputedEdge = null)
	{
		BeginSample("Extrude Faces");
		if (faces.Count == 0)
		{
			EndSample();
			return;
		}

		if (precomputedEdge == null)
			precomputedEdge = faces.CreateEdgeSet();

		FaceSet stitchedFaces = new FaceSet();
		//compute sew edges
		StitchEdges(faces, precomputedEdge, paletteY, stitchedFaces, distance > 0.0f);

		//Extrude faces
		List<int> verticesFirst = faces.GetUniqueVertList();

		for (int i = 0; i < verticesFirst.Count; ++i)
		{
			int vertIdx = verticesFirst[i];

			//Just expand along the normal
			Vector3 vert = m_Vertices[vertIdx];
			// The move is along the vertex's direction from the origin, so a vertex at radius 10
			// with distance 2 ends at radius 12. Because StitchEdges put the faces' border corners
			// on fresh copies, the outer ring stays put and only the walls stretch.
			vert = vert + vert.normalized * distance;

			m_Vertices[vertIdx] = vert;
		}

		//recompute centroids for extruded faces
		stitchedFaces.CalcCentroids();
		faces.CalcCentroids();

		EndSample();
	}

	/// <summary>
	/// Gives faces their own vertex copies, joins each pair of neighboring faces with two
	/// triangles, and then pushes each pre-existing face to a random radius between min_height and
	/// max_height. The surface becomes columns with side walls. Neighbor lists must be set before
	/// calling.
	/// </summary>
	public void Explode(float min_height, float max_height)
	{
		// Face count before any walls are appended. Only these faces are moved, and only faces
		// after them are winding-checked.
		int top_faces_count = m_Faces.Count;

		//Create extra set of vertices
		for (int j = 1; j < m_Faces.Count; ++j) //DONT DO SHIT TO FACE ZERO
		{
			Face f = m_Faces[j];
			for (int i = 0; i < 3; ++i)
			{
				int vertIdx = f.m_Vertices[i];
				//Now write the index into the face vert to a new index
				
				m_Vertices.Add(m_Vertices[vertIdx]);
				// The slot is repointed at a fresh copy, so afterwards no two faces share a vertex
				// index (face 0 keeps its original indices). Later, shared corners are matched by
				// position.
				f.m_Vertices[i] = m_Vertices.Count - 1;
				
			}
		}

		//Create new triangles such that each previous neighbor
		//gets two half quad triangles
		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];

			for (int k = 0; k < f.m_Neighbors.Count; ++k)
			{
				Face neighbor = f.GetNeighbor(k);

				// Each neighboring pair is handled once, from the face with the lower index.
				if (m_Faces.IndexOf(neighbor) < i) //only consider new faces
					continue;

				//So now we have a neighboring tri, find the shared verts
				int v00 = 0;
				int v01 = 0;
				int v10 = 0;
				int v11 = 0;
				bool first = true;

				for (int x = 0; x < 3; ++x)
				{
					for (int y = 0; y < 3; ++y)
					{
						// Shared corners are found by comparing positions, because the indices now
						// differ. The first match sets v00 and v10 and the second sets v01 and
						// v11; the break only leaves the inner loop.
						if (m_Vertices[f.m_Vertices[x]] == m_Vertices[neighbor.m_Vertices[y]])
						{
							if (!first)
							{
								v01 = f.m_Vertices[x];
								v11 = neighbor.m_Vertices[y];
								break;
							}
							else
							{
								//first
								first = false;
								v00 = f.m_Vertices[x];
								v10 = neighbor.m_Vertices[y];
							} 
						}
					}					
				}

				//Now Create the two faces
				Face fa = new Face(this, v00, v01, v11);
				// fa and fb split the quad between the two copies of the shared edge, one copy
				// from each face, along the diagonal from v00 to v11.
				Face fb = new Face(this, v11, v10, v00);

				// Both wall triangles share one neighbor list object holding the two faces they
				// join. The winding pass reads these as GetNeighbor(0) and GetNeighbor(1).
				fa.m_Neighbors = new List<int> { i, f.m_Neighbors[k] };
				fb.m_Neighbors = fa.m_Neighbors;

				//add faces
				m_Faces.Add(fa);
				m_Faces.Add(fb);
			}				
		}
		//Translate original faces
		
		for (int i = 0; i < top_faces_count; ++i)
		{
			Face f = m_Faces[i];
			// One random radius is used for all three corners, so the face stays flat and the
			// walls take up the difference.
			float dist = UnityEngine.Random.Range(min_height, max_height);
			for (int j = 0; j < 3; ++j)
			{
				Vector3 vert = m_Vertices[f.m_Vertices[j]];
				vert = vert.normalized * dist;

				m_Vertices[f.m_Vertices[j]] = vert;
			}

			f.CalcCentroid();
		}
		

		// Normals are computed after the move because the wall orientation is decided from them.
		CalculateNormals();

		for (int j = top_faces_count; j < m_Faces.Count; ++j)
		{
			//Fix winding
			Face f = m_Faces[j];
			Face n1 = f.GetNeighbor(0);
			Face n2 = f.GetNeighbor(1);

			//Choose the one with the smaller distance to the center
			Face o1 = (n2.GetCentroid().magnitude > n1.GetCentroid().magnitude ? n1 : n2);
			// The neighbor whose centroid is nearer the origin is the lower column. The vector
			// from it to the wall shows which way the wall should face.
			Vector3 fromThis = f.GetCentroid() - o1.GetCentroid();

			//make sure the first one points away from this
			if (Vector3.Dot(fromThis, f.m_VertexNormals[0]) > 0.0f)
			{
				// Swapping two indices reverses the triangle's winding, and the normals are
				// negated to match.
				int tmp = f.m_Vertices [1];
				f.m_Vertices [1] = f.m_Vertices [0];
				f.m_Vertices [0] = tmp;

				for(int k = 0; k < 3; ++k)
				{
					f.m_VertexNormals[k] *= -1;
				}
			}
		}
	}

	/// <summary>
	/// Shrinks a face region inside its border. StitchEdges splits the border vertices into copies,
	/// InsetVertices moves those copies by distance, and SmoothInnerVertices relaxes the interior
	/// toward them. Centroids are refreshed last because every earlier step moves vertices.
	/// </summary>
	public void InsetFaces(FaceSet faces, float distance, int smoothingIterations, float paletteY, EdgeSet precomputedEdge = null, bool reverseAO = false)
	{

		BeginSample("Inset Faces");
		if (faces.Count == 0)
		{
			EndSample();
			return;
		}

		if (precomputedEdge == null)
		{
			BeginSample("Create Edge Set");
			precomputedEdge = faces.CreateEdgeSet();
			EndSample();
		}
		FaceSet stitchedFaces = new FaceSet();

		//compute sew edges
		EdgeSet newEdgeSet = StitchEdges(faces, precomputedEdge, paletteY, stitchedFaces, reverseAO);

		BeginSample("Inset Vertices");
		newEdgeSet.InsetVertices(distance);
		EndSample();

		// Passing newEdgeSet pins the moved border copies, so only interior vertices are smoothed.
		SmoothInnerVertices(faces, smoothingIterations, newEdgeSet);

		BeginSample("Calculate Centroids");
		stitchedFaces.CalcCentroids();
		faces.CalcCentroids();
		EndSample();

		EndSample();
	}

	/// <summary>
	/// Laplacian-style smoothing: each interior vertex moves to the average of its neighbors and is
	/// then pushed back to its own distance from the origin. Vertices on the edge set are left out,
	/// which holds the border fixed.
	/// </summary>
	public void SmoothInnerVertices(FaceSet faces, int repetitions, EdgeSet precomputedEdge = null)
	{
		BeginSample("Smooth Inner Vertices");
		if (precomputedEdge == null)
			precomputedEdge = faces.CreateEdgeSet();

		//get list of vertices for destination faces
		List<int> verticesDestinationFaces = faces.GetUniqueVertList();
		//exclude all mapped list of vertices
		List<int> mappedVertices = precomputedEdge.GetUniqueVertices();

		// Edge vertices are removed from the working list so they are never moved.
		foreach (int vertex in mappedVertices)
		{
			if (verticesDestinationFaces.Contains(vertex))
			{
				verticesDestinationFaces.Remove(vertex);
			}
		}

		//Contruct dictionary for vertex neighbors <vert, List<neighbors>>
		Dictionary<int, List<int>> neighboringVertexDictionary = new Dictionary<int, List<int>>();

		// A vertex's neighbors are the other two corners of each face it belongs to, collected
		// without duplicates.
		foreach (int paletteVert in verticesDestinationFaces)
		{
			List<int> neighbors = new List<int>();
			neighboringVertexDictionary.Add(paletteVert, neighbors);
		}

		foreach (Face f in faces)
		{
			for (int i = 0; i < 3; ++i)
			{
				int vert = f.m_Vertices[i];
				if (!verticesDestinationFaces.Contains(vert))
					continue;

				List<int> neighborList = neighboringVertexDictionary[vert];

				//Exclude self because vertex is in same face as itself

				for (int j = 1; j < 3; ++j)
				{
					if (!neighborList.Contains(f.m_Vertices[(i+j) % 3]))
					{
						neighborList.Add(f.m_Vertices[(i + j) % 3]);
					}
				}

			}
		}

		// Averages go into this buffer and are copied back only after all of them are computed.
		// Every vertex in a pass therefore reads positions from the previous pass, and the result
		// does not depend on list order.
		List<Vector3> temporaryInsetVertices = new List<Vector3>();
		for (int i = 0; i < verticesDestinationFaces.Count; ++i)
		{
			temporaryInsetVertices.Add(Vector3.zero);
		}

		//Average
		for (int n = 0; n < repetitions; ++n)
		{
			for (int i = 0; i < verticesDestinationFaces.Count; ++i)
			{
				int vert = verticesDestinationFaces[i];
				List<int> neighbors = neighboringVertexDictionary[vert];

				if(neighbors.Count < 1)
				{
					//no neighbors, nothing to average
					continue;
				}

				// Keeping the old radius keeps a flat patch on its shell; e.g. a vertex at radius
				// 10 whose neighbors average to radius 9.8 is rescaled back to 10 along the
				// averaged direction.
				float height = m_Vertices[vert].magnitude;
				//Fetch local center
				Vector3 avg = Vector3.zero;
				int count = 0;
				for (int j = 0; j < neighbors.Count; ++j)
				{
					avg += m_Vertices[neighbors[j]];
					count++;
				}
				avg = avg / count;

				//Restore the height attribute this keeps the plane flat
				avg = avg.normalized * height;

				temporaryInsetVertices[i] = avg;
			}

			//Make sure we copy all averages to vertices once at the same time
			for (int i = 0; i < verticesDestinationFaces.Count; ++i)
			{
				int vert = verticesDestinationFaces[i];
				m_Vertices[vert] = temporaryInsetVertices[i];
			}
		}
		EndSample();
	}

	/// <summary>
	/// Sets each face's normal, its horizontal flag and its three vertex normals from the current
	/// vertex positions and centroids, so centroids must be up to date first.
	/// </summary>
	public void CalculateNormals(float mergeThreshold = 0.3f)
	{
		BeginSample("Calculate Normals");

		//Calculate face normals
		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];

			Vector3 v0 = m_Vertices[f.m_Vertices[0]];
			Vector3 v1 = m_Vertices[f.m_Vertices[1]];
			Vector3 v2 = m_Vertices[f.m_Vertices[2]];

			// The cross product of the two edges from v0 gives the face normal, and its sign
			// follows the vertex winding.
			f.m_CentroidNormal = Vector3.Cross(v0 - v1, v0 - v2).normalized;

			//Cos(45)
			f.m_Horizontal = (Vector3.Dot(f.m_CentroidNormal, f.m_Centroid.normalized) > 0.7071f);
		}

		//Calculate vertex normals
		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];

			List<Vector3> normals = new List<Vector3>();
			f.m_VertexNormals = normals;
			// Faces tilted less than about 37 degrees from the radial direction (dot at least 0.8)
			// get smooth per-vertex radial normals. Steeper faces get the flat face normal at all
			// three corners.
			if (Vector3.Dot(f.GetCentroid().normalized, f.m_CentroidNormal) >= 0.8f)
			{
				for (int j = 0; j < 3; ++j)
				{
					normals.Add(m_Vertices[f.m_Vertices[j]].normalized);
				}
			}
			else
			{
				for (int j = 0; j < 3; ++j)
				{
					normals.Add(f.m_CentroidNormal);
				}
			}
		}

		EndSample();
	}

	/// <summary>
	/// Snapshot for SproingVerts, which rebuilds positions from it on each call so repeated calls
	/// do not compound.
	/// </summary>
	public List<Vector3> SaveVerts()
	{
		return new List<Vector3>(m_Vertices);
	}

	/// <summary>
	/// Rebuilds every vertex from the snapshot: positions are clamped to maxRadius, then the part
	/// above minRadius is multiplied. Returns without any change when the counts differ, e.g. after
	/// an edit has added vertices.
	/// </summary>
	public void SproingVerts(List<Vector3> sourceVerts, float maxRadius, float minRadius, float multiplier)
	{
		//Assume same sized list
		if (sourceVerts.Count != m_Vertices.Count)
			return;

		for (int i = 0; i < sourceVerts.Count; ++i)
		{
			//Clamp verts to a set of max magnitude, then scale everything
			//above minRadius linearly by the multiplier

			Vector3 v = sourceVerts[i];
			v = Vector3.ClampMagnitude(v, maxRadius);
			
			float mag = v.magnitude;
			if (mag > minRadius)
			{
				// With minRadius 10, maxRadius 12 and multiplier 2, a vertex at 11 goes to (1 × 2)
				// + 10 = 12. One at 15 is clamped to 12 and then goes to 14, and one at 9 is left
				// alone.
				float d = (mag - minRadius)*multiplier + minRadius;
				//new magnitude is d/mag
				//so scale by this amount...
				v *= (d / mag);
			}

			m_Vertices[i] = v;
		}
	}
	/// <summary>
	/// Gives every face planar UVs and a per-corner tangent by projecting onto the axis plane that
	/// most faces the face normal. m_UVs is overwritten, so any palette UVs set earlier are
	/// replaced.
	/// </summary>
	public void ApplyPlanarMapping()
	{
		foreach(Face f in m_Faces)
		{
			f.m_VertexTangents.Clear();

			// 1. Find plane to project to (determined by largest axis of the normal)
			float ax = Mathf.Abs(f.m_CentroidNormal.x);
			float ay = Mathf.Abs(f.m_CentroidNormal.y);
			float az = Mathf.Abs(f.m_CentroidNormal.z);
			Vector3 local_a;
			Vector3 local_b;

			// A normal of (0.2, 0.9, 0.3) has y largest and maps onto X and Z. When x equals y the
			// first test fails, and the y branch is taken if y > z.
			if (ax > ay && ax > az)
			{
				local_a = Science.UnitY;
				local_b = Science.UnitZ;
			}
			else if (ay > az)
			{
				local_a = Science.UnitX;
				local_b = Science.UnitZ;
			}
			else
			{
				local_a = Science.UnitX;
				local_b = Science.UnitY;
			}
			
			for (int i = 0; i < 3; ++i)
			{
				Vector3 point = m_Vertices[f.m_Vertices[i]];

				// The UVs are the vertex's coordinates on the two chosen axes, so texture scale
				// follows world units.
				float x = Vector3.Dot(local_a, point);
				float y = Vector3.Dot(local_b, point);

				Vector2 uv = new Vector2(x, y);

				//Tangent: subtract from local_a a vector colinear with the centroid,
				//a multiple of the dot product of the centroid and local_a
				Vector3 tan = local_a - f.m_Centroid * Vector3.Dot(f.m_Centroid, local_a);
				tan.Normalize();
				f.m_UVs[i] = uv;
				f.m_VertexTangents.Add(tan);
			}
		}
	}



	/// <summary>
	/// Removes faces whose centroid lies at or within radius h, leaving their vertices in the list.
	/// Decrementing i after RemoveAt makes the loop check the face that slid into the removed slot.
	/// </summary>
	public void RemoveFacesBelowHeight(float h)
	{
		//Sweep all faces and if centroid magnitude is below h
		//cull the face
		float h_squared = h * h;
		for(int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];
			float mag = f.m_Centroid.sqrMagnitude;

			if(mag <= h_squared)
			{
				m_Faces.RemoveAt(i);
				i--;
			}
		}
	}

	public void CreateBackfacesAtHeight(float h, float paletteY)
	{
		//For each horizontal face we create a backface
		//resting at height h.

		for (int i = m_Faces.Count, j = 0; j < i; ++j)
		{
			// The loop is bounded by the count taken on entry, so the back faces added here are
			// not visited.
			Face face = m_Faces[j];

			if (!face.m_Horizontal)
				continue;

			//Create temporary vertices
			for (int k = 0; k < 3; ++k)
			{
				// Each corner is projected along its direction to radius h; e.g. a corner at
				// radius 12 with h = 5 lands at radius 5 in the same direction.
				Vector3 tempVert = m_Vertices[face.m_Vertices[k]].normalized * h;
				m_Vertices.Add(tempVert);
			}
			
			//Three indices required
			Face backFace = new Face(this, m_Vertices.Count - 1, m_Vertices.Count - 2, m_Vertices.Count - 3);
			//add vert normals
			backFace.m_VertexNormals = new List<Vector3>();
			// The three copies were appended in corner order, so Count-1 is corner 2 and Count-3
			// is corner 0. Listing them last-first flips the winding relative to the source face.
			m_Faces.Add(backFace);

			Vector2 uv = new Vector2(0f, paletteY);

			//Assume last vertices
			for (int k = 0; k < 3; ++k)
			{
				int idx = m_Vertices.Count - 3 + k;

				Vector3 tempVert = m_Vertices[idx];
				backFace.m_Vertices.Add(idx);
				// The normals point toward the origin, opposite to the outward direction of the
				// source face.
				backFace.m_VertexNormals.Add(tempVert.normalized * -1.0f);
				backFace.m_UVs[k] = uv;
			}
		}
	}

	/// <summary>
	/// Creates a GameObject on the given layer whose filter and collider use one shared Mesh built
	/// from m_Faces.
	/// </summary>
	public GameObject GenerateMeshes(string name, Material material, int layer = 8)
	{
		GameObject g = new GameObject(name);
		g.transform.localPosition = Vector3.zero;
		g.transform.localScale = Science.OneVec;
		g.layer = layer;
		MeshRenderer m = g.AddComponent<MeshRenderer>();
		m.material = material;

		Mesh mesh = GenerateMeshForFaces(m_Faces);

		MeshFilter mf = g.AddComponent<MeshFilter>();
		mf.mesh = mesh;

		MeshCollider mc = g.AddComponent<MeshCollider>();
		mc.sharedMesh = mesh;

		return g;
	}

	/// <summary>
	/// Builds an unindexed mesh: each face gets its own three vertices, so per-face UVs and normals
	/// are not blended, and the triangle list is simply 0, 1, 2, 3 and so on. Each face needs three
	/// vertex normals, which CalculateNormals provides.
	/// </summary>
	public Mesh GenerateMeshForFaces(List<Face> faces)
	{
		Mesh mesh = new Mesh();

		int[] tris = new int[faces.Count * 3];
		Vector3[] verts = new Vector3[faces.Count * 3];
		Vector3[] normals = new Vector3[faces.Count * 3];
		Vector2[] uvs = new Vector2[faces.Count * 3];

		for (int j = 0; j < faces.Count; ++j)
		{
			Face f = faces[j];
			// Face j owns mesh vertices 3j to 3j+2; e.g. face 4 uses 12, 13 and 14.
			tris[j * 3 + 0] = j * 3 + 0;
			tris[j * 3 + 1] = j * 3 + 1;
			tris[j * 3 + 2] = j * 3 + 2;

			verts[j * 3 + 0] = m_Vertices[f.m_Vertices[0]];
			verts[j * 3 + 1] = m_Vertices[f.m_Vertices[1]];
			verts[j * 3 + 2] = m_Vertices[f.m_Vertices[2]];


			uvs[j * 3 + 0] = f.m_UVs[0];
			uvs[j * 3 + 1] = f.m_UVs[1];
			uvs[j * 3 + 2] = f.m_UVs[2];

			normals[j * 3 + 0] = f.m_VertexNormals[0];
			normals[j * 3 + 1] = f.m_VertexNormals[1];
			normals[j * 3 + 2] = f.m_VertexNormals[2];
		}

		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.SetTriangles(tris, 0);

		return mesh;
	}

	/// <summary>
	/// Builds a separate mesh for the given faces whose UVs come from projecting each vertex's
	/// offset from source onto two axes perpendicular to source.
	/// </summary>
	public GameObject GenerateProjection(FaceSet faces, Material material, Vector3 source, Vector3 forward, float radius, float minHeight)
	{
		GameObject g = new GameObject("Shadow");
		Mesh mesh = new Mesh();

		//Create mapping axis
		Vector3 x = Vector3.Cross(source, forward).normalized;
		// x and y are unit vectors perpendicular to source and to each other, and forward fixes
		// their rotation. forward must not be parallel to source, or the cross products are zero.
		Vector3 y = Vector3.Cross(source, x).normalized;

		int[] tris = new int[faces.Count * 3];
		Vector3[] verts = new Vector3[faces.Count * 3];
		Vector3[] normals = new Vector3[faces.Count * 3];
		Vector2[] uvs = new Vector2[faces.Count * 3];

		for (int j = 0; j < faces.Count; ++j)
		{
			Face f = faces[j];
			tris[j * 3 + 0] = j * 3 + 0;
			tris[j * 3 + 1] = j * 3 + 1;
			tris[j * 3 + 2] = j * 3 + 2;

			verts[j * 3 + 0] = m_Vertices[f.m_Vertices[0]];
			verts[j * 3 + 1] = m_Vertices[f.m_Vertices[1]];
			verts[j * 3 + 2] = m_Vertices[f.m_Vertices[2]];

			Vector3 d0 = verts[j * 3 + 0] - source;
			Vector3 d1 = verts[j * 3 + 1] - source;
			Vector3 d2 = verts[j * 3 + 2] - source;

			// Offsets from -1 to 1 along an axis map to 0 to 1; e.g. an offset of 0.4 along y
			// gives u = 0.4 × 0.5 + 0.5 = 0.7, and source itself lands at (0.5, 0.5).
			uvs[j * 3 + 0].x = (Vector3.Dot(d0, y) * 0.5f) + 0.5f;
			uvs[j * 3 + 0].y = (Vector3.Dot(d0, x) * 0.5f) + 0.5f;

			uvs[j * 3 + 1].x = (Vector3.Dot(d1, y) * 0.5f) + 0.5f;
			uvs[j * 3 + 1].y = (Vector3.Dot(d1, x) * 0.5f) + 0.5f;

			uvs[j * 3 + 2].x = (Vector3.Dot(d2, y) * 0.5f) + 0.5f;
			uvs[j * 3 + 2].y = (Vector3.Dot(d2, x) * 0.5f) + 0.5f;

			normals[j * 3 + 0] = f.m_VertexNormals[0];
			normals[j * 3 + 1] = f.m_VertexNormals[1];
			normals[j * 3 + 2] = f.m_VertexNormals[2];
		}

		// The clamp runs after the UVs are computed, so raised vertices keep the UVs of their
		// unclamped positions.
		if (minHeight > 0.0f)
		{
			float min_height_sqr = minHeight * minHeight;
			for (int i = 0; i < faces.Count * 3; ++i)
			{
				Vector3 vert = verts[i];
				if (vert.sqrMagnitude < min_height_sqr)
				{
					vert = vert.normalized * minHeight;
					verts[i] = vert;
				}
			}


		}

		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.SetTriangles(tris, 0);

		MeshRenderer m = g.AddComponent<MeshRenderer>();
		m.material = material;

		// Renderer.material returns this renderer's own material instance, so the vector is set on
		// that instance rather than on the shared material asset.
		Vector4 source_pos = source;
		source_pos.w = 1.0f;
		m.material.SetVector("_LocalCenter", source_pos);

		MeshFilter mf = g.AddComponent<MeshFilter>();
		mf.mesh = mesh;

		return g;
	}

	/// <summary>
	/// Returns true when the face's index is below the original face count for this surface's
	/// level. A face not in the list gives -1 and therefore also returns true.
	/// </summary>
	public bool IsOriginalFace(Face face)
	{
		int idx = m_Faces.IndexOf(face);
		return idx < GetNumOriginalFaces();
	}

	/// <summary>
	/// 20 faces times 4 per subdivision level; e.g. level 2 gives 20 × 16 = 320.
	/// </summary>
	public int GetNumOriginalFaces()
	{
		int recursions = GetSubdivisionLevel();
		int fAmp = (int)Mathf.Pow(4, recursions); //2^(2*recursions)
		return 20 * fAmp;
	}

	/// <summary>
	/// Returns the smallest level whose threshold 80 × 4^level exceeds the face count, so counts
	/// from 20 × 4^level up to just under four times that map to that level. E.g. 1280 faces fail
	/// the 80, 320 and 1280 tests and return 3, and so do 1280 faces plus 2000 appended ones (3280
	/// &lt; 5120).
	/// </summary>
	public int GetSubdivisionLevel()
	{
		int n_faces = m_Faces.Count;

		int test = 80;
		int lvl = 0;
		while(true)
		{
			if(n_faces < test)
				return lvl;
			lvl++;
			test *= 4;
		}
	}

	/// <summary>
	/// Reads the cached vertex-to-face table for this level and looks up those face indices in this
	/// surface. Returns the first vertex whose listed faces all share one elevation tier of at
	/// least 6, or -1 if there is none.
	/// </summary>
	public int FindFlatVertex()
	{
		int original_surface_level = GetSubdivisionLevel();

		short[][] faceVertNeighbors = s_Surfaces[original_surface_level].m_OriginalVertexNeighbors;
		for(int i = 0; i < faceVertNeighbors.Length; ++i)
		{
			short[] row = faceVertNeighbors[i];
			bool all_the_same = false;
			float elevation = -1.0f;
			for(int j = 0; j < 6; ++j)
			{
				if(row[j] < 0)
					continue;

				Face f = m_Faces[row[j]];
				// Elevation starts at -1 as an unset marker and is set by the first listed face;
				// all_the_same stays false for a vertex with no listed faces.
				if(elevation < 0.0f)
				{
					//Init to this guy
					elevation = f.m_ElevationTier;
					all_the_same = true;
				}

				//Rule out faces below elevation 6
				if(f.m_ElevationTier < 6.0f)
				{
					all_the_same = false;
					break;
				}

				if(f.m_ElevationTier != elevation)
				{
					all_the_same = false;
					break;
				}
			}

			if(all_the_same)
			{
				//We find such a vertex, this can be used to start off the fill algorithm
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Tests a line from the origin to the point at length 2 in the query direction against
	/// horizontal faces, and reports the first hit in list order. surface_point starts at zero.
	/// </summary>
	public bool FindPointOnSurface(Vector3 query, out Vector3 surface_point)
	{
		Vector3 normalized = query.normalized;

		//Ray is so far away we only need it to go through
		Vector3 far_pos = normalized * 2.0f;


		surface_point = Vector3.zero;
		for (int i = 0; i < m_Faces.Count; ++i)
		{
			//Go through cheapest check first
			Face f = m_Faces[i];

			if (!f.m_Horizontal)
				continue;

			// A dot below 0.9 means the face normal is more than about 26 degrees from the query
			// direction, so the face is skipped before the costlier triangle test.
			if (Vector3.Dot(f.m_CentroidNormal, normalized) < 0.9f)
				continue;

			//Do raycast from origin and find intersection if any
			if (Science.RayVersusTriangle(Vector3.zero, far_pos, 
				m_Vertices[f.m_Vertices[0]], m_Vertices[f.m_Vertices[1]], m_Vertices[f.m_Vertices[2]],
				ref surface_point))
			{
				return true;
			}

		}

		return false;
	}

	/// <summary>
	/// Same search as FindPointOnSurface, but returns the face index, or -1 when no face is hit.
	/// </summary>
	public int FindFaceIndexOnSurface(Vector3 query, out Vector3 position)
	{
		Vector3 normalized = query.normalized;

		//Ray is so far away we only need it to go through
		Vector3 far_pos = normalized * 2.0f;
		position = Vector3.zero;

		for (int i = 0; i < m_Faces.Count; ++i)
		{
			//Go through cheapest check first
			Face f = m_Faces[i];

			if (!f.m_Horizontal)
				continue;

			if (Vector3.Dot(f.m_CentroidNormal, normalized) < 0.9f)
				continue;

			//Do raycast from origin and find intersection if any
			if (Science.RayVersusTriangle(Vector3.zero, far_pos, 
				m_Vertices[f.m_Vertices[0]], m_Vertices[f.m_Vertices[1]], m_Vertices[f.m_Vertices[2]],
				ref position))
			{
				return i;
			}

		}

		return -1;
	}

	/// <summary>
	/// Layout: vertex count (int), then x, y, z floats per vertex; face count (int), then per face
	/// the elevation (float), three vertex indices (int) and three UV pairs (floats); then per face
	/// a short neighbor count followed by that many short indices. Normals and centroids are not
	/// stored and are recomputed on read.
	/// </summary>
	public void WriteToStreamBasic(BinaryWriter writer)
	{	
		//Surface object

		//Vert count
		//Vertices raw (x,y,z)
		writer.Write(m_Vertices.Count);
		for (int i = 0; i < m_Vertices.Count; ++i)
		{
			Vector3 v = m_Vertices[i];
			writer.Write(v.x);
			writer.Write(v.y);
			writer.Write(v.z);
		}

		//Face Count
		//For each face
			//Elevation tier
			//Face idx0
			//Face idx1
			//Face idx2
			//UV0
			//UV1
			//UV2
		writer.Write(m_Faces.Count);
		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];
			writer.Write(f.m_ElevationTier);

			writer.Write(f.m_Vertices [0]);
			writer.Write(f.m_Vertices [1]);
			writer.Write(f.m_Vertices [2]);

			for (int j = 0; j < 3; ++j)
			{
				writer.Write(f.m_UVs[j].x);
				writer.Write(f.m_UVs[j].y);
			}
		}

		//Write neighbors

		for (int i = 0; i < m_Faces.Count; ++i)
		{
			Face f = m_Faces[i];

			//Face Neighbor Count
			//for each neighbor
				//face idx
			
			writer.Write((short) f.m_Neighbors.Count);
			for (int j = 0; j < f.m_Neighbors.Count; ++j)
			{
				// Neighbor indices are cast to short, so only indices up to 32767 survive the
				// round trip.
				short idx = (short) f.m_Neighbors[j];
				writer.Write(idx);
			}
		}
	}

	/// <summary>
	/// Appends six shorts per vertex from m_OriginalVertexNeighbors, which must be built first;
	/// ReadFromStreamFull reads them back in the same order.
	/// </summary>
	public void WriteToStreamFull(BinaryWriter writer)
	{
		WriteToStreamBasic(writer);

		//Write original vertex neighbors
		for(int i = 0; i < m_Vertices.Count; ++i)
		{
			for(int j = 0; j < 6; ++j)
			{
				writer.Write(m_OriginalVertexNeighbors[i][j]);
			}
		}
	}
	/// <summary>
	/// Reads WriteToStreamBasic's layout in the same order, so a change to either side must be made
	/// to both.
	/// </summary>
	public static Surface ReadFromStreamBasic(BinaryReader reader)
	{
		Surface surface = new Surface();
		int num_vertices = reader.ReadInt32();
		surface.m_Vertices = new List<Vector3>(num_vertices);

		for(int i = 0; i < num_vertices; ++i)
		{
			Vector3 v = Vector3.zero;
			v.x = reader.ReadSingle();
			v.y = reader.ReadSingle();
			v.z = reader.ReadSingle();
			surface.m_Vertices.Add(v);
		}

		int num_faces = reader.ReadInt32();
		surface.m_Faces = new List<Face>(num_faces);
		for(int i = 0; i < num_faces; ++i)
		{
			float elevation = reader.ReadSingle();
			int idx0 = reader.ReadInt32();
			int idx1 = reader.ReadInt32();
			int idx2 = reader.ReadInt32();

			Face f = new Face(surface, idx0, idx1, idx2);
			f.m_ElevationTier = elevation;

			for(int j = 0; j < 3; ++j)
			{
				Vector2 uv;
				uv.x = reader.ReadSingle();
				uv.y = reader.ReadSingle();
				f.m_UVs[j] = uv;
			}

			// Centroids are computed as each face is read, because CalculateNormals below uses
			// them.
			f.CalcCentroid();
			surface.m_Faces.Add(f);
		}

		//Just calculate normal straight up in code...
		surface.CalculateNormals();

		//Now deal with neighbors

		for (int i = 0; i < surface.m_Faces.Count; ++i)
		{
			Face face = surface.m_Faces[i];
			// Neighbor entries are assigned by index, so each face's neighbor list must already
			// have room for num_neighbors entries.
			short num_neighbors = reader.ReadInt16();

			for(int j = 0; j < num_neighbors; ++j)
			{
				short neigh = reader.ReadInt16();
				face.m_Neighbors[j] = neigh;
			}
		}

		return surface;
	}

	public static Surface ReadFromStreamFull(BinaryReader reader)
	{
		Surface surface = ReadFromStreamBasic(reader);

		// One six-entry row per vertex, in vertex order, matching WriteToStreamFull.
		surface.m_OriginalVertexNeighbors = new short[surface.m_Vertices.Count][];
		//Read in neighbors
		for(int i = 0; i < surface.m_Vertices.Count; ++i)
		{
			short[] v_neighs = new short[6];
			for(int j = 0; j < 6; ++j)
			{
				v_neighs[j] = reader.ReadInt16();
			}
			surface.m_OriginalVertexNeighbors[i] = v_neighs;
		}

		return surface;
	}

    public void BeginSample(string s)
    {
		if (m_DoProfiling)
		{
		}
    }

    public void EndSample()
    {
		if (m_DoProfiling)
		{
		}
    }

	/// <summary>
	/// Preset filters. Surface decals take horizontal faces at tier 6 or higher, farm decals at
	/// tier 8 or higher, and anywhere decals use the widest height bounds among the presets.
	/// </summary>
	public static readonly GetFaceRequestParams c_GetFacesForSurfaceDecal = new GetFaceRequestParams()
	{ 
		m_HorizontalFaces = true, 
		m_VerticalFaces = false, 
		m_OriginalFacesOnly = false,
		m_AllowOccupied = true, 
		m_ExcludeAboveHeight = 9001f, 
		m_ExcludeBelowHeight = 6f,
		m_ExcludedWorkFlags = 0
	};

	public static readonly GetFaceRequestParams c_GetFacesForFarmDecal = new GetFaceRequestParams()
	{ 
		m_HorizontalFaces = true, 
		m_VerticalFaces = false, 
		m_OriginalFacesOnly = false,
		m_AllowOccupied = true, 
		m_ExcludeAboveHeight = 9001f,
		m_ExcludeBelowHeight = 8f,
		m_ExcludedWorkFlags = 0
	};

	public static readonly GetFaceRequestParams c_GetFacesForAnywhereDecal = new GetFaceRequestParams() 
	{ 
		m_HorizontalFaces = true, 
		m_VerticalFaces = false, 
		m_OriginalFacesOnly = false,
		m_AllowOccupied = true, 
		m_ExcludeAboveHeight = 9001f, 
		m_ExcludeBelowHeight = -8999f,
		m_ExcludedWorkFlags = 0
	};

	/// <summary>
	/// Building presets scan only the first 1280 faces. Land buildings need tier 5 or higher and
	/// water buildings tier 5 or lower, so a tier of exactly 5 passes both.
	/// </summary>
	public static readonly GetFaceRequestParams c_GetFacesForLandBuilding = new GetFaceRequestParams()
	{ 
		m_HorizontalFaces = true, 
		m_VerticalFaces = false, 
		m_OriginalFacesOnly = true, 
		m_AllowOccupied = false, 
		m_ExcludeAboveHeight = 9001f, 
		m_ExcludeBelowHeight = 5f,
		m_ExcludedWorkFlags = 0
	};

	public static readonly GetFaceRequestParams c_GetFacesForWaterBuilding = new GetFaceRequestParams()
	{ 
		m_HorizontalFaces = true, 
		m_VerticalFaces = false, 
		m_OriginalFacesOnly = true, 
		m_AllowOccupied = false, 
		m_ExcludeAboveHeight = 5f, 
		m_ExcludeBelowHeight = -8999f,
		m_ExcludedWorkFlags = 0
	};

	/// <summary>
	/// Horizontal faces among the first 1280, with the same height bounds as the anywhere decal.
	/// </summary>
	public static readonly GetFaceRequestParams c_GetFacesOriginalOnly = new GetFaceRequestParams() 
	{ 
		m_HorizontalFaces = true, 
		m_VerticalFaces = false, 
		m_OriginalFacesOnly = true, 
		m_AllowOccupied = true, 
		m_ExcludeAboveHeight = 9001f, 
		m_ExcludeBelowHeight = -8999f,
		m_ExcludedWorkFlags = 0
	};
}
