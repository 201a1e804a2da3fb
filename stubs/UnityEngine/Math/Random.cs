// Part of the stand-in for the Unity engine (UnityEngine.Random): Unity's xorshift128 generator and its ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        // the generator's whole state; save and restore it to repeat a run
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        // a fixed start so that runs repeat exactly
        static State current = Seeded(0);

        public static State state
        {
            get { return current; }
            set { current = value; }
        }

        static State Seeded(int seed)
        {
            State s;
            s.s0 = seed;
            s.s1 = (int)((uint)s.s0 * 1812433253u + 1u);
            s.s2 = (int)((uint)s.s1 * 1812433253u + 1u);
            s.s3 = (int)((uint)s.s2 * 1812433253u + 1u);
            return s;
        }

        public static void InitState(int seed) { current = Seeded(seed); }

        // back to the fixed start, as a new run begins
        internal static void Reset() { current = Seeded(0); }

        static uint NextUInt()
        {
            uint t = (uint)current.s0;
            t ^= t << 11;
            t ^= t >> 8;
            uint w = (uint)current.s3;
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            w = w ^ (w >> 19) ^ t;
            current.s3 = (int)w;
            return w;
        }

        // in [0, 1], both ends included
        public static float value { get { return (NextUInt() & 0x007FFFFFu) * (1f / 8388607f); } }

        // both ends included
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return t * minInclusive + (1f - t) * maxInclusive;
        }

        // max excluded; with min > max the result lies in (max, min]
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + (int)(NextUInt() % (uint)(maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return minInclusive - (int)(NextUInt() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI);
                float radius = (float)Math.Sqrt(value);
                return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
            }
        }
    }
}
