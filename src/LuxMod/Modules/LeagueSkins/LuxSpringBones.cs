using System.Collections.Generic;
using UnityEngine;

namespace LuxMod.Modules.LeagueSkins
{
    // jiggle physics for a skin's hair and cape. the strands are recorded next to the armature, start each frame from
    // the pose the animation gave them and are then simulated on top of it
    //
    // one strand runs down from a bone the skeleton rides on, so whatever animation plays moves the anchor and the
    // strand follows. each bone below the anchor feels the body's motion, gravity, a slow sway and the animation's
    // own pull back to its pose
    //
    // collisions are capsules between bones of the body. when a strand tries to poke through one it is pushed back
    // out, but never further than it sat from that capsule at rest
    internal class LuxSpringBones : MonoBehaviour
    {
        /// <summary>
        /// This chain kind marks a bone as cloth; every other kind is simulated with the hair
        /// settings.
        /// </summary>
        private const int ClothKind = 2;

        private struct Settings
        {
            internal float damping;
            internal float elasticity;
            internal float stiffness;
            internal float inertia;
            internal float gravity;
            internal float radius;
            internal float sway;
        }

        private class Point
        {
            internal Transform bone;
            /// <summary>
            /// Index into points of the bone above, or -1 for an anchor that only follows the
            /// animation.
            /// </summary>
            internal int parent;
            internal Settings settings;
            internal Vector3 restLocalPosition;
            internal Quaternion restLocalRotation;
            internal Vector3 position;
            internal Vector3 previous;
            internal Vector3 restWorld;
            internal float length;
            internal bool cloth;
            // the first bone downward of this one in the chain, or -1
            internal int firstChild = -1;
        }

        /// <summary>
        /// a and b may be the same bone, which makes a sphere; radius is a fraction of the thigh's
        /// length.
        /// </summary>
        private struct Capsule
        {
            internal Transform a;
            internal Transform b;
            internal float radius;
            internal bool forCloth;
            internal bool forHair;
        }

        // where the strands rest, serialised with the component so the effect can be set up on the prefab next to the
        // model - chain[i], chainParents[i], chainKinds[i] describe the same bone
        [SerializeField] private Transform[] chainBones;
        /// <summary>
        /// A parent index must be lower than the bone's own index, or -1 for an anchor, because
        /// Build reads points[parent] before later bones exist.
        /// </summary>
        [SerializeField] private int[] chainParents;

        // which kind of strand each bone is in
        [SerializeField] private int[] chainKinds;

        [SerializeField] private Transform modelRoot;

        // how far each chain bone sits from each collider at rest, as a fraction of the thigh's length, indexed
        // [chain bone i][collider c] with i major. a strand is never pushed further out than this, so one that already
        // overlaps a collider at rest is not launched off it
        [SerializeField] private float[] restClearance;

        private readonly List<Point> points = new List<Point>();
        private readonly List<Capsule> colliders = new List<Capsule>();

        private Transform root;
        private Transform legTop;
        private Transform legKnee;
        private Vector3 lastRootPosition;
        private bool initialised;
        private bool built;

        private static readonly Settings Hair = new Settings
        {
            damping = 0.1f, elasticity = 0.04f, stiffness = 0.4f, inertia = 0.6f, gravity = 1f, radius = 0.04f, sway = 5f
        };
        private static readonly Settings Cloth = new Settings
        {
            damping = 0.12f, elasticity = 0.06f, stiffness = 0.5f, inertia = 0.7f, gravity = 1.5f, radius = 0.06f, sway = 6f
        };

        // records the chain and the model it hangs from, and how far each bone sits from the colliders at rest
        internal void Setup(List<SpringChainBone> chain, Transform model)
        {
            chainBones = new Transform[chain.Count];
            chainParents = new int[chain.Count];
            chainKinds = new int[chain.Count];
            for (int i = 0; i < chain.Count; i++)
            {
                chainBones[i] = chain[i].bone;
                chainParents[i] = chain[i].parent;
                chainKinds[i] = chain[i].kind;
            }
            modelRoot = model;

            colliders.Clear();
            // BuildColliders runs first because it finds the thigh and knee that the reach below
            // is measured from.
            BuildColliders(model);

            // measured in the same scale Collide judges a capsule at - the thigh's reach - so a per-collider radius
            // and this clearance are directly comparable
            float reach = legTop != null && legKnee != null
                          ? Vector3.Distance(legTop.position, legKnee.position)
                          : 0.5f;
            if (reach < 0.0001f) reach = 0.5f;

            restClearance = new float[chain.Count * colliders.Count];
            for (int i = 0; i < chain.Count; i++)
            {
                Vector3 at = chain[i].bone.position;
                for (int c = 0; c < colliders.Count; c++)
                    restClearance[i * colliders.Count + c] = Vector3.Distance(at, Closest(colliders[c].a.position, colliders[c].b.position, at)) / reach;
            }

            // The capsules are only needed for this table. Build finds them again on the same
            // model in the same order, and that keeps the [i * count + c] layout lining up.
            colliders.Clear();
        }

        // turns the recorded bones into points and finds the colliders on the model
        private void Build()
        {
            // This is set before any early return, so a chain that fails to build is not retried
            // every frame and the component just stays idle.
            built = true;
            points.Clear();
            colliders.Clear();
            // nothing has been recorded yet
            if (chainBones == null) return;

            root = modelRoot;

            for (int i = 0; i < chainBones.Length; i++)
            {
                Transform bone = chainBones[i];
                // one missing bone drops every strand rather than leaving a strand with a hole in it
                if (bone == null)
                {
                    points.Clear();
                    return;
                }
                Point point = new Point
                {
                    bone = bone,
                    parent = chainParents[i],
                    settings = chainKinds[i] == ClothKind ? Cloth : Hair,
                    cloth = chainKinds[i] == ClothKind,
                    restLocalPosition = bone.localPosition,
                    restLocalRotation = bone.localRotation
                };
                // Only the first later bone that names this one as parent becomes its firstChild,
                // the one it is aimed at.
                if (point.parent >= 0 && points[point.parent].firstChild < 0) points[point.parent].firstChild = points.Count;
                points.Add(point);
            }

            if (modelRoot != null) BuildColliders(modelRoot);
        }

        private void BuildColliders(Transform model)
        {
            // bones are looked up by name rather than by walking the hierarchy per capsule
            Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
                if (!bones.ContainsKey(t.name)) bones[t.name] = t;
            Transform Find(string n) => bones.TryGetValue(n, out Transform t) ? t : null;

            void AddCapsule(Transform a, Transform b, float r, bool cloth, bool hair)
            {
                // A capsule with a missing end bone is left out, which shifts the index of every
                // capsule after it.
                if (a != null && b != null) colliders.Add(new Capsule { a = a, b = b, radius = r, forCloth = cloth, forHair = hair });
            }

            // the thigh's length is the scale every capsule and clearance is measured in
            legTop = Find("L_Thigh");
            legKnee = Find("L_Knee");
            Transform hip = Find("hip"), head = Find("head"), chest = Find("chest"), neck = Find("neck");
            foreach (string s in new[] { "L_", "R_" })
            {
                AddCapsule(Find(s + "Thigh"), Find(s + "Knee"), 0.22f, true, false);
                AddCapsule(Find(s + "Knee"), Find(s + "Foot"), 0.16f, true, false);
                AddCapsule(Find(s + "ForeArm"), Find(s + "Hand"), 0.09f, true, false);
            }
            // This is a zero-length segment, so a sphere at the hip. With a thigh of 0.5 its
            // radius is 0.16 before the bone's own radius is added.
            AddCapsule(hip, hip, 0.32f, true, false);
            AddCapsule(head, head, 0.22f, false, true);
            AddCapsule(neck, chest, 0.20f, false, true);
        }

        private void OnEnable() => initialised = false;

        private void Update()
        {
            // A paused game leaves the bones as they were.
            if (Time.deltaTime <= 0f) return;
            foreach (Point p in points)
            {
                // Reset before the animator runs, so a bone it keys takes the animated pose. Without
                // this reset, the positions written at the end of last frame would be read back as
                // this frame's rest pose and the strands would creep.
                p.bone.localPosition = p.restLocalPosition;
                p.bone.localRotation = p.restLocalRotation;
            }
        }

        private void LateUpdate()
        {
            if (!built) Build();
            if (points.Count == 0) return;

            // capped at a thirtieth of a second so a long frame does not fling the strands
            float dt = Mathf.Min(Time.deltaTime, 1f / 30f);
            // A paused game gives dt 0 and leaves the bones as they were.
            if (dt <= 0f) return;

            // the animator wrote the chain back onto the model this frame, so build from its pose rather than from
            // last frame's physics output
            // read back where the animation put each bone, and each segment's length to its parent
            foreach (Point p in points)
            {
                p.restWorld = p.bone.position;
                // Lengths are measured again every frame, so a scaled or stretched pose keeps its
                // proportions; anchors keep length 0.
                if (p.parent >= 0) p.length = Vector3.Distance(p.restWorld, points[p.parent].restWorld);
            }

            Vector3 rootMotion = root != null ? root.position - lastRootPosition : Vector3.zero;
            // lastRootPosition starts at zero, so the first frame's motion is the root's whole
            // position, and the uninitialised branch below absorbs it.
            if (root != null) lastRootPosition = root.position;

            // Moving more than 2 units in one frame (4 squared) is treated as a teleport, so the
            // strands snap to the pose instead of being dragged across.
            if (!initialised || rootMotion.sqrMagnitude > 4f)
            {
                foreach (Point p in points) p.position = p.previous = p.restWorld;
                initialised = true;
                return;
            }

            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                if (p.parent < 0)
                {
                    // Anchors are pinned to the animated pose and never simulated.
                    p.previous = p.position = p.restWorld;
                    continue;
                }
                Settings s = p.settings;

                // the bone's own velocity, carried straight into its next position and thinned by damping - this is
                // what swings the strand back and forth and brings it to rest
                Vector3 velocity = (p.position - p.previous) * (1f - s.damping);
                // Shifting previous by the same carried motion keeps that motion out of next
                // frame's velocity, so the body's movement is applied once rather than building
                // up.
                p.previous = p.position + rootMotion * s.inertia;
                // Gravity enters as an acceleration times dt squared, so hair at 60 fps drops
                // about 0.00028 per frame from it.
                p.position += velocity + rootMotion * s.inertia + Vector3.down * s.gravity * dt * dt;

                if (s.sway > 0f && root != null)
                {
                    // a slow wander side to side and forward, scaled by the thigh's length
                    float now = Time.time;
                    float reach = legTop != null && legKnee != null ? Vector3.Distance(legTop.position, legKnee.position) : 0.5f;
                    // one sine apiece for the two horizontal axes, on different frequencies, so the drift wanders
                    // instead of oscillating the same way every swing
                    Vector3 drift = root.right * Mathf.Sin(now * 1.3f + i * 0.37f) + root.forward * (0.5f * Mathf.Sin(now * 0.9f + i * 0.21f) - 0.3f);
                    p.position += drift * (s.sway * reach * dt * dt);
                }

                // pulled part of the way back to where the animation put the bone
                p.position += (p.restWorld - p.position) * s.elasticity;

                // the bone may drift from its rest by up to twice its length, less the stiffer it is
                float maxDrift = p.length * (1f - s.stiffness) * 2f;
                Vector3 fromRest = p.position - p.restWorld;
                if (fromRest.magnitude > maxDrift) p.position = p.restWorld + fromRest.normalized * maxDrift;

                Collide(p, i);

                // puts the bone back at its own length from its parent after the colliders have moved it
                Vector3 gap = p.position - points[p.parent].position;
                // A bone sitting on its parent keeps its position, since it has no direction to be
                // set along.
                if (gap.sqrMagnitude > 1e-8f) p.position = points[p.parent].position + gap.normalized * p.length;
            }

            // aims each bone at where its first child was simulated, parent first, so the child is measured against
            // where the strand actually is, then moves the bone onto its simulated position
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                if (p.firstChild >= 0)
                {
                    Point c = points[p.firstChild];
                    Vector3 rest = c.bone.position - p.bone.position;
                    Vector3 simulated = c.position - p.position;
                    if (rest.sqrMagnitude > 1e-8f && simulated.sqrMagnitude > 1e-8f)
                        p.bone.rotation = Quaternion.FromToRotation(rest, simulated) * p.bone.rotation;
                }
                // Anchors are only turned, never moved, so they stay where the animation put them.
                if (p.parent >= 0) p.bone.position = p.position;
            }
        }

        private void Collide(Point p, int index)
        {
            // every size is scaled by the thigh's length, so the capsules fit whichever body the game built
            float reach = legTop != null && legKnee != null ? Vector3.Distance(legTop.position, legKnee.position) : 0.5f;
            // With a thigh of 0.5, hair has radius 0.04, so against the head capsule (0.11) it is
            // kept 0.15 from the head bone.
            float radius = p.settings.radius * reach * 2f;

            for (int c = 0; c < colliders.Count; c++)
            {
                Capsule capsule = colliders[c];
                // hair meets the head and neck, cloth meets the hip, legs and forearms
                if (p.cloth ? !capsule.forCloth : !capsule.forHair) continue;

                Vector3 a = capsule.a.position;
                Vector3 b = capsule.b.position;
                // never pushed further out than the bone sat from this capsule at rest
                float rest = capsule.radius * reach + radius;
                int slot = index * colliders.Count + c;
                // Slots past the end of the recorded table keep the capsule's full size.
                if (restClearance != null && slot < restClearance.Length) rest = Mathf.Min(rest, restClearance[slot] * reach);

                Vector3 closest = Closest(a, b, p.position);
                Vector3 away = p.position - closest;
                float distance = away.magnitude;

                // a strand sitting exactly along a capsule's axis has no direction to be pushed in - leaving it alone
                // for a frame does nothing, where normalising a zero vector divides it by nothing
                if (distance < rest && distance > 1e-5f) p.position = closest + away / distance * rest;
            }
        }

        // the nearest point on the segment a-b to a point, clamped to the segment's ends
        private static Vector3 Closest(Vector3 a, Vector3 b, Vector3 point)
        {
            Vector3 line = b - a;
            float lengthSquared = line.sqrMagnitude;
            // A zero-length segment returns a, which is how the hip and head capsules act as
            // spheres.
            float t = lengthSquared > 1e-8f ? Mathf.Clamp01(Vector3.Dot(point - a, line) / lengthSquared) : 0f;
            return a + line * t;
        }
    }
}
