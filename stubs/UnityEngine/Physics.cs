// Stand-in for Unity's Physics queries and colliders: rays against sphere, box and mesh colliders of active
// objects, honouring layer masks (front faces of meshes only, rays starting inside a collider miss, as in Unity);
// Rigidbody keeps its values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
			=> Cast(ray, 0, maxDistance, layerMask, out hitInfo);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
			=> Cast(new Ray(origin, direction), 0, maxDistance, layerMask, out hitInfo);
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
			=> Cast(new Ray(start, end - start), 0, (end - start).magnitude, layerMask, out hitInfo);
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
			=> Cast(new Ray(origin, direction), radius, maxDistance, layerMask, out hitInfo);

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
			=> Hits(ray, 0, maxDistance, layerMask).ToArray();

		static bool Cast(Ray ray, float radius, float max, int mask, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			foreach (var h in Hits(ray, radius, max, mask))
				if (hit.collider == null || h.distance < hit.distance) hit = h;
			return hit.collider != null;
		}

		static IEnumerable<RaycastHit> Hits(Ray ray, float radius, float max, int mask)
		{
			foreach (var g in Engine.s_Objects.ToArray())
				if (!g.m_Destroyed && (mask & (1 << g.layer)) != 0 && g.activeInHierarchy)
					foreach (var c in g.m_Components)
						if (c is Collider col && col.enabled && col.Hit(ray, radius, out var h) && h.distance <= max)
						{
							h.collider = col;
							yield return h;
						}
		}

		// Ray against the box [min, max] in the collider's local space: entry distance and the entered face's axis.
		internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter, out int axis)
		{
			enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			axis = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
				float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
				if (a > b) { float t = a; a = b; b = t; }
				if (a > enter) { enter = a; axis = i; }
				exit = Math.Min(exit, b);
			}
			return enter <= exit && exit >= 0;
		}
	}

	public class Collider : Component
	{
		/// <summary>
		/// Always true and read-only here; Unity colliders can be disabled, which drops them from
		/// queries.
		/// </summary>
		public bool enabled { get; } = true;
		internal virtual bool Hit(Ray ray, float radius, out RaycastHit hit) { hit = default(RaycastHit); return false; }

		// world normal of a local-space normal
		internal Vector3 WorldNormal(Vector3 n)
		{
			Vector3 s = transform.lossyScale;
			return (transform.rotation * new Vector3(n.x / s.x, n.y / s.y, n.z / s.z)).normalized;
		}
	}

	public class SphereCollider : Collider
	{
		/// <summary>
		/// Read-only here, so always zero; Unity lets it be set.
		/// </summary>
		public Vector3 center { get; }
		public float radius { get; set; } = 0.5f;

		internal override bool Hit(Ray ray, float r, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Vector3 c = transform.TransformPoint(center), s = transform.lossyScale, oc = ray.origin - c;
			float R = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))) + r;
			float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - R * R);
			if (disc < 0 || R <= 0) return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0) return false;
			Vector3 n = (ray.GetPoint(t) - c).normalized;
			hit = new RaycastHit { distance = t, normal = n, point = ray.GetPoint(t) - n * r };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool Hit(Ray ray, float r, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			var m = transform.worldToLocalMatrix;
			Vector3 o = m.MultiplyPoint3x4(ray.origin), d = m.MultiplyVector(ray.direction), s = transform.lossyScale;
			// Widening the box by the radius gives square corners, so sphere casts near edges can
			// hit sooner than in Unity.
			Vector3 e = size / 2 + new Vector3(r / Math.Abs(s.x), r / Math.Abs(s.y), r / Math.Abs(s.z));
			if (!Physics.Slab(o, d, center - e, center + e, out float t, out int axis) || t < 0) return false;
			var n = Vector3.zero;
			n[axis] = d[axis] > 0 ? -1 : 1;
			n = WorldNormal(n);
			hit = new RaycastHit { distance = t, normal = n, point = ray.GetPoint(t) - n * r };
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public MeshCollider() { sharedMesh = gameObject?.GetComponent<MeshFilter>()?.sharedMesh; }

		/// <summary>
		/// The radius is ignored here, so sphere casts test meshes as thin rays; Unity sweeps the
		/// sphere.
		/// </summary>
		internal override bool Hit(Ray ray, float r, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			var mesh = sharedMesh;
			if (mesh == null) return false;
			var m = transform.worldToLocalMatrix;
			Vector3 o = m.MultiplyPoint3x4(ray.origin), d = m.MultiplyVector(ray.direction);
			if (!Physics.Slab(o, d, mesh.m_Min, mesh.m_Max, out _, out _)) return false;
			Vector3[] v = mesh.m_Vertices;
			int[] tri = mesh.m_Triangles;
			Vector3[] box = mesh.Boxes();
			float best = float.PositiveInfinity;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				if (i % (Mesh.c_Chunk * 3) == 0 && !Physics.Slab(o, d, box[i / Mesh.c_Chunk / 3 * 2], box[i / Mesh.c_Chunk / 3 * 2 + 1], out _, out _))
				{
					i += Mesh.c_Chunk * 3 - 3;
					continue;
				}
				// Moller-Trumbore, front faces only
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(n, d) >= 0) continue;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p), u, w, t;
				Vector3 q = o - a, qx = Vector3.Cross(q, e1);
				if ((u = Vector3.Dot(q, p) / det) < 0 || u > 1 || (w = Vector3.Dot(d, qx) / det) < 0 || u + w > 1 || (t = Vector3.Dot(e2, qx) / det) < 0 || t >= best) continue;
				best = t;
				hit = new RaycastHit { distance = t, normal = WorldNormal(n.normalized), point = ray.GetPoint(t) };
			}
			return best < float.PositiveInfinity;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		/// <summary>
		/// Velocity changes at once, as for mass 1; Unity divides by mass and applies forces in the
		/// next physics step.
		/// </summary>
		public void AddForce(Vector3 force) => velocity += force * Time.fixedDeltaTime;
		/// <summary>
		/// Does nothing here; Unity changes the angular velocity.
		/// </summary>
		public void AddTorque(Vector3 torque) { }
	}

	public struct LayerMask
	{
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		/// <summary>
		/// Only built-in layer names are known; project-defined names give -1 here, unlike Unity.
		/// </summary>
		public static int NameToLayer(string layerName) => layerName == "" ? -1 : Array.IndexOf(s_Names, layerName);
	}
}
