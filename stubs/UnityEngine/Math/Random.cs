// Stand-in for Unity's UnityEngine.Random (see README): Unity's xorshift128 generator, seeded from the clock until InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s_X, s_Y, s_Z, s_W;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y; s_Y = s_Z; s_Z = s_W;
            return s_W = (s_W ^ (s_W >> 19)) ^ (t ^ (t >> 8));
        }

        // In [0, 1], both inclusive.
        public static float value => (Next() & 0x007FFFFFu) / (float)0x007FFFFF;

        // Inclusive of both ends.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * t + (1f - t) * maxInclusive;
        }

        // Max exclusive; if max < min, the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(Next() % (uint)(maxExclusive - minInclusive)) + minInclusive;
            if (minInclusive > maxExclusive) return minInclusive - (int)(Next() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
