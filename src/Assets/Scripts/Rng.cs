using System;
using UnityEngine;

namespace Rando
{
    // The seeded generator of world generation: the same Seed gives the same sequence.
    // Planets generate on worker threads, so each thread keeps its own Seed.
    public static class Rng
    {
        [ThreadStatic]
        public static uint Seed;

        // a well-mixed value from a seed alone
        static uint Hash(uint x)
        {
            x ^= x >> 16;
            x *= 0x7feb352du;
            x ^= x >> 15;
            x *= 0x846ca68bu;
            x ^= x >> 16;
            return x;
        }

        // [0, 1)
        static float Value()
        {
            return (Hash(Seed++) >> 8) / 16777216.0f;
        }

        // max excluded
        public static int Range(int min, int max)
        {
            return RangeForSeed(Seed++, min, max);
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * Value();
        }

        public static bool Chance(float p)
        {
            return Value() < p;
        }

        public static Vector3 OnUnitSphere()
        {
            float z = Range(-1.0f, 1.0f);
            float angle = Range(0.0f, 2.0f * Mathf.PI);
            float r = Mathf.Sqrt(1.0f - z * z);
            return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
        }

        public static int RangeForSeed(uint seed, int min, int max)
        {
            return max <= min ? min : min + (int)(Hash(seed) % (uint)(max - min));
        }
    }
}
