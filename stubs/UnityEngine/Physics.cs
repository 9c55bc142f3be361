// Stand-in for UnityEngine's physics: colliders (sphere, capsule, box), Rigidbody and the Physics
// queries (Raycast, RaycastAll, SphereCast, SphereCastAll, OverlapSphere) with layers, masks and
// triggers. Plain C#, no Unity here: queries test the live colliders exactly; rigidbodies move by
// velocity (and gravity) each fixed step, without collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Sweeps a sphere of the given radius along a ray against this collider; false on a miss.
        /// A sphere already overlapping gives distance 0 at the sphere's centre.</summary>
        internal virtual bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return false;
        }

        internal virtual bool Overlaps(Vector3 center, float radius) => false;

        /// <summary>Sphere sweep against a segment a-b thickened by r (capsule; a sphere when a == b).</summary>
        internal bool SweepCapsule(Vector3 a, Vector3 b, float r, Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            float rr = r + radius;
            // A sweep that starts within r + radius of the segment reports a hit at distance 0
            // with normal -dir, so a ray or cast from inside a sphere or capsule collider hits it;
            // Unity's Raycast and SphereCast skip a collider they start inside.
            if (SegmentDistance(a, b, origin, out var closest) <= rr)
            {
                hit = new RaycastHit { point = origin, normal = -dir, distance = 0f, collider = this };
                return true;
            }
            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            Vector3 ab = b - a;
            float abLen2 = ab.sqrMagnitude;
            if (abLen2 > 1e-12f)
            {
                // Infinite cylinder around ab, then clip to the segment.
                Vector3 abn = ab / Mathf.Sqrt(abLen2);
                Vector3 ao = origin - a;
                Vector3 dPerp = dir - abn * Vector3.Dot(dir, abn);
                Vector3 oPerp = ao - abn * Vector3.Dot(ao, abn);
                float qa = dPerp.sqrMagnitude, qb = 2f * Vector3.Dot(dPerp, oPerp), qc = oPerp.sqrMagnitude - rr * rr;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float s = Vector3.Dot(ao + dir * t, abn);
                    if (t >= 0f && s >= 0f && s * s <= abLen2)
                    {
                        best = t;
                        Vector3 p = origin + dir * t;
                        bestNormal = (p - (a + abn * s)).normalized;
                    }
                }
            }
            foreach (var c in new[] { a, b })
            {
                Vector3 oc = origin - c;
                float hb = Vector3.Dot(oc, dir), hc = oc.sqrMagnitude - rr * rr;
                float disc = hb * hb - hc;
                if (disc < 0f) continue;
                float t = -hb - Mathf.Sqrt(disc);
                if (t >= 0f && t < best)
                {
                    best = t;
                    bestNormal = (origin + dir * t - c).normalized;
                }
            }
            if (best > maxDistance) return false;
            Vector3 centre = origin + dir * best;
            hit = new RaycastHit { point = centre - bestNormal * radius, normal = bestNormal, distance = best, collider = this };
            return true;
        }

        internal static float SegmentDistance(Vector3 a, Vector3 b, Vector3 p, out Vector3 closest)
        {
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 1e-12f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            closest = a + ab * t;
            return Vector3.Distance(p, closest);
        }

        internal float MaxScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);
        private float WorldRadius => radius * MaxScale;

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

        internal override bool Sweep(Vector3 origin, Vector3 dir, float r, float maxDistance, out RaycastHit hit) =>
            SweepCapsule(WorldCenter, WorldCenter, WorldRadius, origin, dir, r, maxDistance, out hit);

        internal override bool Overlaps(Vector3 c, float r) => Vector3.Distance(c, WorldCenter) <= r + WorldRadius;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        private void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            Vector3 s = transform.lossyScale;
            float axisScale = Mathf.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
            r = radius * MaxScale;
            float half = Mathf.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 worldAxis = transform.TransformDirection(axis).normalized;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        public override Bounds bounds
        {
            get
            {
                Segment(out var a, out var b, out float r);
                var bounds = new Bounds(a, Vector3.one * (2f * r));
                bounds.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
                return bounds;
            }
        }

        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            Segment(out var a, out var b, out float r);
            return SweepCapsule(a, b, r, origin, dir, radius, maxDistance, out hit);
        }

        internal override bool Overlaps(Vector3 c, float radius)
        {
            Segment(out var a, out var b, out float r);
            return SegmentDistance(a, b, c, out _) <= r + radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                Vector3 e = size * 0.5f;
                for (int i = 0; i < 8; i++)
                {
                    b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }

        /// <summary>Ray (sphere sweep: the box grown by the sphere's radius) in the box's local frame.</summary>
        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 lo = transform.InverseTransformPoint(origin) - center;
            Vector3 ld = transform.InverseTransformDirection(dir);
            Vector3 s = transform.lossyScale;
            // Growing each half-extent by the radius keeps the box's corners and edges square, so
            // near them a sphere cast here can hit sooner, or hit where Unity's exact sweep would
            // miss.
            Vector3 half = Vector3.Scale(size * 0.5f, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))) + Vector3.one * radius;
            Vector3 lp = Vector3.Scale(lo, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            float tMin = 0f, tMax = maxDistance;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-9f)
                {
                    if (lp[i] < -half[i] || lp[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - lp[i]) / ld[i], t2 = (half[i] - lp[i]) / ld[i];
                float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
                if (near > tMin)
                {
                    tMin = near;
                    axis = i;
                    sign = t1 < t2 ? -1f : 1f;
                }
                tMax = Mathf.Min(tMax, far);
                if (tMin > tMax) return false;
            }
            // If the origin is already inside the grown box, no slab moves tMin past 0, so the hit
            // has distance 0 and normal -dir; Unity's Raycast and SphereCast skip a collider they
            // start inside.
            Vector3 normal = -dir;
            if (axis >= 0)
            {
                Vector3 ln = Vector3.zero;
                ln[axis] = sign;
                normal = transform.TransformDirection(ln).normalized;
            }
            hit = new RaycastHit { point = origin + dir * tMin - normal * radius, normal = normal, distance = tMin, collider = this };
            return true;
        }

        internal override bool Overlaps(Vector3 c, float radius)
        {
            Vector3 local = transform.InverseTransformPoint(c) - center;
            Vector3 s = transform.lossyScale;
            Vector3 d = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float h = size[i] * 0.5f;
                float v = Mathf.Clamp(local[i], -h, h);
                d[i] = (local[i] - v) * Mathf.Abs(s[i]);
            }
            return d.magnitude <= radius;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        /// <summary>
        /// Setting this moves the transform at once; in Unity the body is teleported and the
        /// transform follows only after the next physics step.
        /// </summary>
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        static Rigidbody()
        {
            Engine.simulate += Step;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var body in Engine.Find<Rigidbody>())
            {
                if (body.isKinematic) continue;
                if (body.useGravity) body.velocity += Physics.gravity * dt;
                if (body.drag > 0f) body.velocity *= Mathf.Clamp01(1f - body.drag * dt);
                body.transform.position += body.velocity * dt;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            // UseGlobal follows Unity's default setting, which hits triggers.
            bool triggers = q != QueryTriggerInteraction.Ignore;
            foreach (var c in Engine.Find<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                yield return c;
            }
        }

        private static List<RaycastHit> Sweep(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 dir = direction.normalized;
            foreach (var c in Candidates(layerMask, q))
            {
                if (c.Sweep(origin, dir, radius, maxDistance, out var hit)) hits.Add(hit);
            }
            // Hits come back nearest first; Unity leaves the order of RaycastAll and SphereCastAll
            // results undefined, so code that relies on this order may break there.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Sweep(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>
        /// The default mask here is AllLayers, so colliders on the Ignore Raycast layer are hit;
        /// Unity's SphereCastAll defaults to DefaultRaycastLayers.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Sweep(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Candidates(layerMask, queryTriggerInteraction).Where(c => c.Overlaps(position, radius)).ToArray();
    }
}
