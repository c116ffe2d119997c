// Stand-in for the Unity engine: Random, as Unity defines it (xorshift128, seeded by InitState).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s_X, s_Y, s_Z, s_W;

        // Like Unity, the generator starts from an arbitrary seed; tests call InitState for repeatable values.
        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253U + 1;
            s_Z = s_Y * 1812433253U + 1;
            s_W = s_Z * 1812433253U + 1;
        }

        static uint Next()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y; s_Y = s_Z; s_Z = s_W;
            return s_W = (s_W ^ (s_W >> 19)) ^ (t ^ (t >> 8));
        }

        /// <summary>Random float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x007FFFFF) * (1.0f / 8388607.0f);

        /// <summary>Random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * t + (1.0F - t) * maxInclusive;
        }

        /// <summary>Random int in [minInclusive, maxExclusive); minInclusive when they are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(Next() % (uint)(maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(Next() % (uint)(minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1F, 1F), angle = Range(0F, Mathf.PI * 2F), r = Mathf.Sqrt(1F - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1F / 3F);
    }
}
