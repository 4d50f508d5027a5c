// Stand-in for UnityEngine.Random: one global xorshift128 generator, seedable with InitState; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Any thread can call this generator, while Unity's Random throws when it is used off the main
    /// thread.
    /// </summary>
    public static class Random
    {
        static uint s0, s1, s2, s3;

        // Seeded from the clock at start-up, as the engine does; InitState makes it repeatable.
        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            unchecked
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            float r = t * maxInclusive + (1f - t) * minInclusive;
            float lo = Math.Min(minInclusive, maxInclusive);
            float hi = Math.Max(minInclusive, maxInclusive);
            return Math.Min(hi, Math.Max(lo, r));
        }

        // max excluded; min is returned when both are equal, and (max, min] when min > max.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                long span = (long)maxExclusive - minInclusive;
                return (int)(minInclusive + (long)(NextUInt() % (ulong)span));
            }
            if (minInclusive > maxExclusive)
            {
                long span = (long)minInclusive - maxExclusive;
                return (int)(minInclusive - (long)(NextUInt() % (ulong)span));
            }
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = value * 2f - 1f;
                float angle = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                return dir * (float)Math.Pow(value, 1.0 / 3.0);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }

        // Uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                float u1 = value;
                float u2 = value * 2f * Mathf.PI;
                float u3 = value * 2f * Mathf.PI;
                float a = (float)Math.Sqrt(1f - u1);
                float b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }
    }
}
