// Stand-in for Unity's Mesh and MeshFilter: meshes keep their arrays (and their bounds, for raycasts).
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		internal Vector3[] m_Vertices = new Vector3[0];
		internal int[] m_Triangles = new int[0];
		internal Vector3 m_Min, m_Max;

		public Vector3[] vertices
		{
			get => (Vector3[])m_Vertices.Clone();
			set
			{
				m_Vertices = (Vector3[])value.Clone();
				m_Min = m_Max = value.Length > 0 ? value[0] : Vector3.zero;
				foreach (var v in value)
					for (int i = 0; i < 3; i++) { m_Min[i] = Math.Min(m_Min[i], v[i]); m_Max[i] = Math.Max(m_Max[i], v[i]); }
			}
		}
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public void SetTriangles(int[] tris, int submesh) => m_Triangles = (int[])tris.Clone();
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
		public Mesh mesh { get => m_Mesh ?? (m_Mesh = new Mesh()); set => m_Mesh = value; }
	}
}
