// Stand-in for Unity's Camera: keeps its settings and does real perspective/orthographic projection over the screen.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>
		/// Fixed at 60 with no setter, whereas Unity's fieldOfView can be set.
		/// </summary>
		public float fieldOfView { get; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		/// <summary>
		/// Always worked out from the screen with no setter, whereas Unity lets a camera's aspect
		/// be set.
		/// </summary>
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera main
		{
			get
			{
				foreach (var g in Engine.s_Objects)
					if (g.tag == "MainCamera" && g.activeInHierarchy && !g.m_Destroyed && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}

		// half extents of the view at distance 1 (perspective) or of the view volume (orthographic)
		Vector2 Half => orthographic ? new Vector2(orthographicSize * aspect, orthographicSize)
			: new Vector2((float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * aspect, (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2));

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 h = Half;
			float d = orthographic ? 1 : l.z;
			return new Vector3(l.x / (d * h.x) * 0.5f + 0.5f, l.y / (d * h.y) * 0.5f + 0.5f, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 h = Half;
			float d = orthographic ? 1 : v.z;
			return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * h.x * d, (v.y * 2 - 1) * h.y * d, v.z);
		}

		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(near, orthographic ? transform.forward : near - transform.position);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) => Scale(WorldToViewportPoint(p), Screen.width, Screen.height);
		public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(Scale(s, 1f / Screen.width, 1f / Screen.height));
		static Vector3 Scale(Vector3 v, float x, float y) => new Vector3(v.x * x, v.y * y, v.z);
	}
}
