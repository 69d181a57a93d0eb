// Stand-in for Unity's Mesh and MeshFilter: meshes keep their arrays (and their bounds, for raycasts).
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		internal Vector3[] m_Vertices = new Vector3[0];
		internal int[] m_Triangles = new int[0];
		internal Vector3 m_Min, m_Max;
		internal const int c_Chunk = 8;	// triangles per box, which rays test first
		Vector3[] m_Boxes;

		public Vector3[] vertices
		{
			get => (Vector3[])m_Vertices.Clone();
			set
			{
				m_Vertices = (Vector3[])value.Clone();
				m_Boxes = null;
				m_Min = m_Max = value.Length > 0 ? value[0] : Vector3.zero;
				foreach (var v in value)
					for (int i = 0; i < 3; i++) { m_Min[i] = Math.Min(m_Min[i], v[i]); m_Max[i] = Math.Max(m_Max[i], v[i]); }
			}
		}
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public void SetTriangles(int[] tris, int submesh) { m_Triangles = (int[])tris.Clone(); m_Boxes = null; }

		// The bounds (min, max pairs) of each chunk of triangles, a little padded.
		internal Vector3[] Boxes()
		{
			if (m_Boxes != null) return m_Boxes;
			int n = (m_Triangles.Length / 3 + c_Chunk - 1) / c_Chunk;
			m_Boxes = new Vector3[n * 2];
			for (int c = 0; c < n; c++)
			{
				Vector3 min = Vector3.one * float.MaxValue, max = -min;
				for (int i = c * c_Chunk * 3; i < Math.Min(m_Triangles.Length, (c + 1) * c_Chunk * 3); i++)
					for (int k = 0; k < 3; k++) { min[k] = Math.Min(min[k], m_Vertices[m_Triangles[i]][k]); max[k] = Math.Max(max[k], m_Vertices[m_Triangles[i]][k]); }
				m_Boxes[c * 2] = min - Vector3.one * 1e-4f;
				m_Boxes[c * 2 + 1] = max + Vector3.one * 1e-4f;
			}
			return m_Boxes;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh => m_Mesh;
		public Mesh mesh { get => m_Mesh ?? (m_Mesh = new Mesh()); set => m_Mesh = value; }
	}
}
