// Stand-in for UnityEngine's Quaternion (plain C#; no Unity available here).
using System;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 0.000001F;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        static readonly Quaternion identityQuaternion = new Quaternion(0F, 0F, 0F, 1F);

        public static Quaternion identity { get { return identityQuaternion; } }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2F;
            float y = rotation.y * 2F;
            float z = rotation.z * 2F;
            float xx = rotation.x * x;
            float yy = rotation.y * y;
            float zz = rotation.z * z;
            float xy = rotation.x * y;
            float xz = rotation.x * z;
            float yz = rotation.y * z;
            float wx = rotation.w * x;
            float wy = rotation.w * y;
            float wz = rotation.w * z;

            Vector3 res;
            res.x = (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
            res.y = (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z;
            res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z;
            return res;
        }

        static bool IsEqualUsingDot(float dot)
        {
            // Returns false in the presence of NaN values.
            return dot > 1.0f - kEpsilon;
        }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Mathf.Min(Mathf.Abs(Dot(a, b)), 1.0F);
            return IsEqualUsingDot(dot) ? 0.0f : Mathf.Acos(dot) * 2.0F * Mathf.Rad2Deg;
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            // Unity returns the conjugate (rotations are assumed to be unit quaternions).
            return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = Mathf.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon)
                return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        // ---- Axis / angle ----

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag > 0.000001F)
            {
                float halfAngle = angle * Mathf.Deg2Rad * 0.5F;
                float s = (float)Math.Sin(halfAngle) / mag;
                return new Quaternion(s * axis.x, s * axis.y, s * axis.z, (float)Math.Cos(halfAngle));
            }
            return identity;
        }

        // ---- Look / from-to ----

        public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            if (mag < Vector3.kEpsilon)
            {
                // Unity logs "Look rotation viewing vector is zero" and returns identity.
                return identity;
            }
            Vector3 z = forward / mag;

            Vector3 xAxis = Vector3.Cross(upwards, z);
            float xMag = xAxis.magnitude;
            if (xMag >= Vector3.kEpsilon)
            {
                xAxis /= xMag;
                Vector3 yAxis = Vector3.Cross(z, xAxis);
                float ySqr = yAxis.sqrMagnitude;
                if (Math.Abs(ySqr - 1.0F) <= 0.000001F)
                {
                    // Columns of the rotation matrix are the basis vectors.
                    return FromRotationMatrix(
                        xAxis.x, yAxis.x, z.x,
                        xAxis.y, yAxis.y, z.y,
                        xAxis.z, yAxis.z, z.z);
                }
            }
            // forward parallel to upwards (or degenerate up): shortest arc from +Z.
            return FromToRotationUnit(Vector3.forward, z);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float lhsMag = fromDirection.magnitude;
            float rhsMag = toDirection.magnitude;
            if (lhsMag < Vector3.kEpsilon || rhsMag < Vector3.kEpsilon)
                return identity;
            return FromToRotationUnit(fromDirection / lhsMag, toDirection / rhsMag);
        }

        // Moller & Hughes, "Efficiently Building a Matrix to Rotate One Vector to Another" (what Unity uses).
        static Quaternion FromToRotationUnit(Vector3 from, Vector3 to)
        {
            Vector3 v = Vector3.Cross(from, to);
            float e = Vector3.Dot(from, to);
            float f = e < 0 ? -e : e;
            float[,] m = new float[3, 3];

            if (f > 1.0f - 0.000001f)
            {
                // "from" and "to" almost parallel: use reflections through a vector orthogonal-ish to "from".
                float[] fr = { from.x, from.y, from.z };
                float[] tv = { to.x, to.y, to.z };
                float[] xv = { Math.Abs(from.x), Math.Abs(from.y), Math.Abs(from.z) };

                if (xv[0] < xv[1])
                {
                    if (xv[0] < xv[2]) { xv[0] = 1F; xv[1] = 0F; xv[2] = 0F; }
                    else { xv[2] = 1F; xv[0] = 0F; xv[1] = 0F; }
                }
                else
                {
                    if (xv[1] < xv[2]) { xv[1] = 1F; xv[0] = 0F; xv[2] = 0F; }
                    else { xv[2] = 1F; xv[0] = 0F; xv[1] = 0F; }
                }

                float[] u = { xv[0] - fr[0], xv[1] - fr[1], xv[2] - fr[2] };
                float[] vv = { xv[0] - tv[0], xv[1] - tv[1], xv[2] - tv[2] };

                float c1 = 2.0f / (u[0] * u[0] + u[1] * u[1] + u[2] * u[2]);
                float c2 = 2.0f / (vv[0] * vv[0] + vv[1] * vv[1] + vv[2] * vv[2]);
                float c3 = c1 * c2 * (u[0] * vv[0] + u[1] * vv[1] + u[2] * vv[2]);

                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                        m[i, j] = -c1 * u[i] * u[j] - c2 * vv[i] * vv[j] + c3 * vv[i] * u[j];
                    m[i, i] += 1.0f;
                }
            }
            else
            {
                float h = 1.0f / (1.0f + e);
                float hvx = h * v.x;
                float hvz = h * v.z;
                float hvxy = hvx * v.y;
                float hvxz = hvx * v.z;
                float hvyz = hvz * v.y;
                m[0, 0] = e + hvx * v.x;
                m[0, 1] = hvxy - v.z;
                m[0, 2] = hvxz + v.y;

                m[1, 0] = hvxy + v.z;
                m[1, 1] = e + h * v.y * v.y;
                m[1, 2] = hvyz - v.x;

                m[2, 0] = hvxz - v.y;
                m[2, 1] = hvyz + v.x;
                m[2, 2] = e + hvz * v.z;
            }
            return FromRotationMatrix(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
        }

        // Shoemake's rotation matrix -> quaternion (m[row, col]), normalized.
        internal static Quaternion FromRotationMatrix(
            float m00, float m01, float m02,
            float m10, float m11, float m12,
            float m20, float m21, float m22)
        {
            Quaternion q;
            float trace = m00 + m11 + m22;
            if (trace > 0.0f)
            {
                float root = (float)Math.Sqrt(trace + 1.0f);
                q.w = 0.5f * root;
                root = 0.5f / root;
                q.x = (m21 - m12) * root;
                q.y = (m02 - m20) * root;
                q.z = (m10 - m01) * root;
            }
            else
            {
                float[,] m = { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 } };
                int[] next = { 1, 2, 0 };
                int i = 0;
                if (m11 > m00)
                    i = 1;
                if (m22 > m[i, i])
                    i = 2;
                int j = next[i];
                int k = next[j];

                float root = (float)Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0f);
                float[] xyz = new float[3];
                xyz[i] = 0.5f * root;
                root = 0.5f / root;
                q.w = (m[k, j] - m[j, k]) * root;
                xyz[j] = (m[j, i] + m[i, j]) * root;
                xyz[k] = (m[k, i] + m[i, k]) * root;
                q.x = xyz[0];
                q.y = xyz[1];
                q.z = xyz[2];
            }
            return Normalize(q);
        }

        // ---- Interpolation ----

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            Quaternion tmp;
            if (dot < 0.0f)
            {
                dot = -dot;
                tmp = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            else
            {
                tmp = b;
            }

            if (dot < 0.95f)
            {
                float angle = (float)Math.Acos(dot);
                float sinadiv = 1.0f / (float)Math.Sin(angle);
                float sinat = (float)Math.Sin(angle * t);
                float sinaomt = (float)Math.Sin(angle * (1.0f - t));
                return new Quaternion(
                    (a.x * sinaomt + tmp.x * sinat) * sinadiv,
                    (a.y * sinaomt + tmp.y * sinat) * sinadiv,
                    (a.z * sinaomt + tmp.z * sinat) * sinadiv,
                    (a.w * sinaomt + tmp.w * sinat) * sinadiv);
            }
            // Small angle: normalized lerp.
            return LerpUnclamped(a, tmp, t);
        }

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            Quaternion tmp;
            if (Dot(a, b) < 0.0F)
            {
                tmp = new Quaternion(
                    a.x + t * (-b.x - a.x),
                    a.y + t * (-b.y - a.y),
                    a.z + t * (-b.z - a.z),
                    a.w + t * (-b.w - a.w));
            }
            else
            {
                tmp = new Quaternion(
                    a.x + t * (b.x - a.x),
                    a.y + t * (b.y - a.y),
                    a.z + t * (b.z - a.z),
                    a.w + t * (b.w - a.w));
            }
            return Normalize(tmp);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0.0f)
                return to;
            return SlerpUnclamped(from, to, Mathf.Min(1.0f, maxDegreesDelta / angle));
        }

        // ---- Object overrides ----

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override bool Equals(object other) { return other is Quaternion q && Equals(q); }

        public bool Equals(Quaternion other) { return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w); }
    }
}
