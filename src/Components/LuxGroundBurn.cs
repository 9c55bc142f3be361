using System.Collections.Generic;
using UnityEngine;
using RoR2;

namespace LuxMod.Survivors.Lux.Components
{
    // Conforms a banded mesh plane to the terrain under the beam's muzzle→impact span.
    //
    // The damaged ground under Final Spark: a flat strip down the beam's line, laid onto
    // the ground beneath it.
    //
    // The geometry is owned here rather than by its particle system: a grid of vertices,
    // each height-matched to the ground and lifted a fixed height above it, handed to the
    // particle renderer as its mesh.
    public class LuxGroundBurn : MonoBehaviour
    {
        /// <summary>
        /// Width and length are in local units. The strip is centred on this transform, so the
        /// default length of 36 spans −18 to +18 along local z.
        /// Width and length are in world metres, applied in this object's local space before
        /// snapping to the beam line.
        /// </summary>
        public float width = 3.6f;
        public float length = 36f;
        /// <summary>
        /// Must be at least 1. At 0, t in Conform divides by zero.
        /// </summary>
        public int segments = 24;
        // Small offset above the sampled terrain.
        public float lift = 0.05f;
        /// <summary>
        /// A corner whose ground lies more than this below the beam counts as unsampled, so the
        /// strip leaves a gap over drops instead of draping into them.
        /// </summary>
        public float maxDropBelowBeam = 12f;

        private Mesh mesh;

        // Called by the cast the moment the beam fires, once the beam's exact world line
        // is known.
        /// <summary>
        /// beamDirection is the full muzzle→impact offset, not a unit vector. Its horizontal length
        /// is the beam length and its y is the total rise. Example: start y 10, direction (30, −6,
        /// 0), 15 along gives height 10 − 6 × 0.5 = 7.
        /// </summary>
        public void Conform(Vector3 beamStart, Vector3 beamDirection)
        {
            var ren = GetComponent<ParticleSystemRenderer>();
            // Without a renderer there is nowhere to put the mesh, so nothing is built.
            if (!ren) return;

            // Horizontal heading (drops any vertical component from a level aim).
            Vector3 heading = Vector3.ProjectOnPlane(beamDirection, Vector3.up);
            float beamLength = heading.magnitude;
            // A near-vertical aim leaves almost no heading, so the strip uses this transform's
            // forward and the beam height stays at beamStart.y.
            // When the beam's horizontal part is under 0.05 the strip uses its own facing.
            Vector3 forward = beamLength > 0.05f ? heading / beamLength : transform.forward;
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

            // Two vertices per row, indexed row × 2 + side. With 24 segments that gives 25 rows
            // and 50 vertices.
            // Two vertices per column; with 24 segments that is 25 columns and 50 vertices.
            int rows = segments + 1;
            var verts = new Vector3[rows * 2];
            var uvs = new Vector2[rows * 2];
            var normals = new Vector3[rows * 2];
            var goodVert = new bool[rows * 2];

            for (int i = 0; i < rows; i++)
            {
                // t runs from 0 to 1, so columns span from -length/2 to +length/2 around the
                // object.
                float t = (float)i / segments;

                // Local position along the strip, then projected onto the beam's horizontal line.
                // Along the shot line: centre of each column.
                Vector3 centreline = transform.TransformPoint(new Vector3(0f, 0f, (t - 0.5f) * length));
                // Ride the beam's line exactly — everything sits over the laser column no
                // matter how far off the aim the system's own facing ended up.
                centreline -= right * Vector3.Dot(centreline - beamStart, right);

                // Beam height here, interpolated along the beam direction.
                // Points behind the beam start are clamped to its start height.
                float alongBeam = Mathf.Max(0f, Vector3.Dot(centreline - beamStart, forward));
                // Beam height at this distance: rise per horizontal metre times horizontal
                // distance. Example: direction y -0.2 with flat 0.98, 10m out, drops about 2.04m.
                float beamHeight = beamLength > 0.05f
                    ? beamStart.y + beamDirection.y * (alongBeam / beamLength)
                    : beamStart.y;

                for (int side = 0; side < 2; side++)
                {
                    Vector3 sample = centreline + right * ((side == 0 ? -0.5f : 0.5f) * width);

                    int index = i * 2 + side;
                    goodVert[index] = GroundHeight(sample, beamHeight, out float groundY)
                                      && beamHeight - groundY <= maxDropBelowBeam;
                    // Unsampled corners still get a position so indices stay fixed. Their quads
                    // are never triangulated.
                    sample.y = (goodVert[index] ? groundY : beamHeight) + lift;

                    verts[index] = transform.InverseTransformPoint(sample);
                    uvs[index] = new Vector2(side, t);
                    normals[index] = Vector3.up;
                }
            }

            // Triangulate each quad only when all four corners sampled cleanly.
            var tris = new List<int>(segments * 6);
            for (int i = 0; i < segments; i++)
            {
                // a and b are this row's left and right corners, c and d the next row's. Both
                // triangles wind clockwise seen from above, so they face up.
                int a = i * 2, b = a + 1, c = a + 2, d = a + 3;
                if (!(goodVert[a] && goodVert[b] && goodVert[c] && goodVert[d])) continue;
                tris.Add(a); tris.Add(d); tris.Add(b);
                tris.Add(a); tris.Add(c); tris.Add(d);
            }

            // The mesh is reused across calls and destroyed with the component.
            if (!mesh)
            {
                mesh = new Mesh { name = "lux_vfx_ground_burn" };
            }
            // Cleared before the new vertices are set, so old triangle indices never point past a
            // shorter vertex array.
            mesh.Clear();
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.normals = normals;
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            ren.mesh = mesh;
        }

        // Nearest world surface under a point: cast down from just above the beam first, then
        // from well above it.
        // Top surface over a point: down from just above the beam's height first, otherwise
        // down from well above it (hills can stand taller than the cast ray).
        private static bool GroundHeight(Vector3 point, float beamY, out float height)
        {
            int layerMask = LayerIndex.world.mask;
            // The first cast finds ground up to 79 below the beam. The second starts 60 above it,
            // which catches ground that rises above the beam.
            // Second ray starts 60m above the beam and reaches 80m below it, so it covers ground
            // the first ray misses.
            if (Physics.Raycast(new Vector3(point.x, beamY + 1f, point.z), Vector3.down, out RaycastHit hit, 80f, layerMask, QueryTriggerInteraction.Ignore)
                || Physics.Raycast(new Vector3(point.x, beamY + 60f, point.z), Vector3.down, out hit, 140f, layerMask, QueryTriggerInteraction.Ignore))
            {
                height = hit.point.y;
                return true;
            }

            // A miss leaves height meaningless, so callers must check the return.
            height = 0f;
            return false;
        }

        private void OnDestroy()
        {
            // A mesh built at runtime is not freed with its object.
            if (mesh) Destroy(mesh);
        }
    }
}
