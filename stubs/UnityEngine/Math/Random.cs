// Stand-in for the Unity engine: Random, as Unity defines it (xorshift128, seeded by InitState).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            int s0;
            int s1;
            int s2;
            int s3;

            internal State(uint a, uint b, uint c, uint d) { s0 = (int)a; s1 = (int)b; s2 = (int)c; s3 = (int)d; }
            internal uint X => (uint)s0;
            internal uint Y => (uint)s1;
            internal uint Z => (uint)s2;
            internal uint W => (uint)s3;
        }

        static uint s_X, s_Y, s_Z, s_W;
        static int s_Seed;

        // Like Unity, the generator starts from an arbitrary seed; tests call InitState for repeatable values.
        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_X = (uint)seed;
            s_Y = s_X * 1812433253U + 1;
            s_Z = s_Y * 1812433253U + 1;
            s_W = s_Z * 1812433253U + 1;
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static State state
        {
            get { return new State(s_X, s_Y, s_Z, s_W); }
            set { s_X = value.X; s_Y = value.Y; s_Z = value.Z; s_W = value.W; }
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

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0F, Mathf.PI * 2F), radius = Mathf.Sqrt(value);
                return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
            }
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

        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = Range(0F, Mathf.PI * 2F), u3 = Range(0F, Mathf.PI * 2F);
                float a = Mathf.Sqrt(1F - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }

        public static Quaternion rotationUniform => rotation;
    }
}
