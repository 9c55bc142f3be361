// Stand-in for UnityEngine's Random (plain C#; no Unity available here).
namespace UnityEngine
{
    // Deterministic: a System.Random seeded with 0.
    // The sequence differs from Unity's Xorshift128; the distributions and ranges match.
    public static class Random
    {
        static System.Random s_Rng = new System.Random(0);

        // 23 random bits mapped onto [0, 1] inclusive (as in Unity).
        static float NextFloat01() { return (s_Rng.Next() & 0x007FFFFF) * (1.0f / 8388607.0f); }

        public static float value { get { return NextFloat01(); } }

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * NextFloat01();
        }
    }
}
