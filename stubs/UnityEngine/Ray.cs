// Stand-in for Unity's Ray and RaycastHit.
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get; set; }
		/// <summary>
		/// Read-only here; Unity's setter normalizes a new direction.
		/// </summary>
		public Vector3 direction => m_Direction;
		public Vector3 GetPoint(float d) => origin + m_Direction * d;
		public override string ToString() => "Origin: " + origin + ", Dir: " + m_Direction;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}
}
