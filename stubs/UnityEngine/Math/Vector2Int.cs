// Stand-in for UnityEngine's Vector2Int (plain C#; no Unity available here).
using System;

namespace UnityEngine
{
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        public override bool Equals(object other) { return other is Vector2Int v && Equals(v); }

        public bool Equals(Vector2Int other) { return x == other.x && y == other.y; }

        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
    }
}
