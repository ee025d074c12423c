// Stand-in for UnityEngine.Random: a seedable pseudo-random source (xorshift128) with Unity's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint _s0;
        private static uint _s1;
        private static uint _s2;
        private static uint _s3;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            _s0 = s;
            _s1 = s = s * 1812433253u + 1u;
            _s2 = s = s * 1812433253u + 1u;
            _s3 = s * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = _s0 ^ (_s0 << 11);
            _s0 = _s1;
            _s1 = _s2;
            _s2 = _s3;
            _s3 = _s3 ^ (_s3 >> 19) ^ t ^ (t >> 8);
            return _s3;
        }

        public static float value
        {
            get { return (Next() & 0x7FFFFFu) / 8388607f; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min > max)
            {
                return min - (int)(Next() % (uint)(min - max));
            }
            return min + (int)(Next() % (uint)(max - min));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                return onUnitSphere * MathF.Cbrt(value);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * MathF.PI);
                float r = MathF.Sqrt(1f - z * z);
                return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
            }
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = value;
                float u2 = Range(0f, 2f * MathF.PI);
                float u3 = Range(0f, 2f * MathF.PI);
                float a = MathF.Sqrt(1f - u1);
                float b = MathF.Sqrt(u1);
                return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
            }
        }
    }
}
