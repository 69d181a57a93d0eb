// Stand-in for Unity's static Random: Unity's xorshift128 generator, seeded by InitState.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s_X, s_Y, s_Z, s_W;

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			s_X = (uint)seed; s_Y = s_X * 1812433253u + 1; s_Z = s_Y * 1812433253u + 1; s_W = s_Z * 1812433253u + 1;
		}

		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y; s_Y = s_Z; s_Z = s_W;
			return s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
		}

		public static float value => (Next() & 0x7FFFFF) / 8388607f;

		public static float Range(float min, float max) => min + (max - min) * value;

		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? (int)(min + Next() % (uint)(max - min)) : (int)(min - Next() % (uint)(min - max));
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2 * Mathf.PI), r = Mathf.Sqrt(1 - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}

		public static Vector2 insideUnitCircle
		{
			get { float a = Range(0f, 2 * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
		}

		public static Quaternion rotation
		{
			get
			{
				// uniform random rotation (Shoemake)
				float u1 = value, u2 = Range(0f, 2 * Mathf.PI), u3 = Range(0f, 2 * Mathf.PI), s1 = Mathf.Sqrt(1 - u1), s2 = Mathf.Sqrt(u1);
				return new Quaternion(s1 * Mathf.Sin(u2), s1 * Mathf.Cos(u2), s2 * Mathf.Sin(u3), s2 * Mathf.Cos(u3));
			}
		}
	}
}
