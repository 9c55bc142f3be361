// Stand-in for UnityEngine's Bounds (plain C#; no Unity available here).
using System;
using System.Globalization;

namespace UnityEngine
{
    // Axis-aligned bounding box stored as center + extents (half size).
    public struct Bounds : IEquatable<Bounds>, IFormattable
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5F;
        }

        public override int GetHashCode() { return center.GetHashCode() ^ (extents.GetHashCode() << 2); }

        public override bool Equals(object other) { return other is Bounds b && Equals(b); }

        public bool Equals(Bounds other) { return center.Equals(other.center) && extents.Equals(other.extents); }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public Vector3 size { get { return m_Extents * 2.0F; } set { m_Extents = value * 0.5F; } }

        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }

        public Vector3 min { get { return center - extents; } set { SetMinMax(value, max); } }

        public Vector3 max { get { return center + extents; } set { SetMinMax(min, value); } }

        public static bool operator ==(Bounds lhs, Bounds rhs) { return lhs.center == rhs.center && lhs.extents == rhs.extents; }

        public static bool operator !=(Bounds lhs, Bounds rhs) { return !(lhs == rhs); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5F;
            center = min + extents;
        }

        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public void Expand(float amount)
        {
            amount *= .5f;
            extents += new Vector3(amount, amount, amount);
        }

        public void Expand(Vector3 amount) { extents += amount * .5f; }

        public bool Intersects(Bounds bounds)
        {
            return (min.x <= bounds.max.x) && (max.x >= bounds.min.x) &&
                (min.y <= bounds.max.y) && (max.y >= bounds.min.y) &&
                (min.z <= bounds.max.z) && (max.z >= bounds.min.z);
        }

        public bool Contains(Vector3 point)
        {
            if (point.x < m_Center.x - m_Extents.x) return false;
            if (point.x > m_Center.x + m_Extents.x) return false;
            if (point.y < m_Center.y - m_Extents.y) return false;
            if (point.y > m_Center.y + m_Extents.y) return false;
            if (point.z < m_Center.z - m_Extents.z) return false;
            if (point.z > m_Center.z + m_Extents.z) return false;
            return true;
        }

        public float SqrDistance(Vector3 point)
        {
            float sqrDistance = 0.0f;
            for (int i = 0; i < 3; i++)
            {
                float closest = point[i] - m_Center[i];
                float ext = m_Extents[i];
                if (closest < -ext)
                {
                    float delta = closest + ext;
                    sqrDistance += delta * delta;
                }
                else if (closest > ext)
                {
                    float delta = closest - ext;
                    sqrDistance += delta * delta;
                }
            }
            return sqrDistance;
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 mn = min;
            Vector3 mx = max;
            return new Vector3(
                Mathf.Clamp(point.x, mn.x, mx.x),
                Mathf.Clamp(point.y, mn.y, mx.y),
                Mathf.Clamp(point.z, mn.z, mx.z));
        }

        public bool IntersectRay(Ray ray) { return IntersectRayAABB(ray, out float t0, out float t1); }

        // distance is where the ray enters the box (negative when the origin is inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            if (IntersectRayAABB(ray, out float t0, out float t1))
            {
                distance = t0;
                return true;
            }
            distance = 0F;
            return false;
        }

        bool IntersectRayAABB(Ray ray, out float outT0, out float outT1)
        {
            float tmin = float.NegativeInfinity;
            float tmax = float.PositiveInfinity;
            Vector3 p = m_Center - ray.origin;
            Vector3 dir = ray.direction;
            outT0 = 0F;
            outT1 = 0F;
            for (int i = 0; i < 3; i++)
            {
                float f = 1.0F / dir[i];
                float t0 = (p[i] + m_Extents[i]) * f;
                float t1 = (p[i] - m_Extents[i]) * f;
                if (t0 < t1)
                {
                    if (t0 > tmin) tmin = t0;
                    if (t1 < tmax) tmax = t1;
                }
                else
                {
                    if (t1 > tmin) tmin = t1;
                    if (t0 < tmax) tmax = t0;
                }
                if (tmin > tmax) return false;
                if (tmax < 0.0F) return false;
            }
            outT0 = tmin;
            outT1 = tmax;
            return true;
        }

        public override string ToString() { return ToString(null, null); }

        public string ToString(string format) { return ToString(format, null); }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                format = "F2";
            if (formatProvider == null)
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}",
                m_Center.ToString(format, formatProvider), m_Extents.ToString(format, formatProvider));
        }
    }
}
