// Stand-in for UnityEngine's Random (plain C#; no Unity available here).
using System;

namespace UnityEngine
{
    // Deterministic: a System.Random seeded with 0 until InitState is called.
    // The sequence differs from Unity's Xorshift128; the distributions and ranges match.
    public static class Random
    {
        static System.Random s_Rng = new System.Random(0);

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        // 23 random bits mapped onto [0, 1] inclusive (as in Unity).
        static float NextFloat01() { return (s_Rng.Next() & 0x007FFFFF) * (1.0f / 8388607.0f); }

        static uint NextUInt() { return (uint)s_Rng.Next(1 << 16) << 16 | (uint)s_Rng.Next(1 << 16); }

        public static float value { get { return NextFloat01(); } }

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat01();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // max is exclusive; min == max returns min; min > max yields values in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                long dif = (long)maxExclusive - minInclusive;
                return (int)(minInclusive + (long)(NextUInt() % (ulong)dif));
            }
            else if (minInclusive > maxExclusive)
            {
                long dif = (long)minInclusive - maxExclusive;
                return (int)(minInclusive - (long)(NextUInt() % (ulong)dif));
            }
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1.0f, 1.0f);
                float a = Range(0.0f, 2.0f * Mathf.PI);
                float r = (float)Math.Sqrt(1.0f - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v = onUnitSphere;
                return v * (float)Math.Pow(NextFloat01(), 1.0 / 3.0);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float theta = Range(0.0f, Mathf.PI * 2.0f);
                Vector2 v = new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
                return v * (float)Math.Sqrt(NextFloat01());
            }
        }

        public static Quaternion rotation
        {
            get
            {
                Quaternion q = new Quaternion(Range(-1.0f, 1.0f), Range(-1.0f, 1.0f), Range(-1.0f, 1.0f), Range(-1.0f, 1.0f));
                return Quaternion.Normalize(q);
            }
        }

        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = Range(0.0f, 1.0f);
                float theta = Range(0.0f, 2.0f * Mathf.PI);
                float rho = Range(0.0f, 2.0f * Mathf.PI);
                float i = (float)Math.Sqrt(1.0f - u1);
                float j = (float)Math.Sqrt(u1);
                return new Quaternion(i * (float)Math.Sin(theta), i * (float)Math.Cos(theta), j * (float)Math.Sin(rho), j * (float)Math.Cos(rho));
            }
        }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color color = Color.HSVToRGB(h, s, v, true);
            color.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return color;
        }
    }
}
