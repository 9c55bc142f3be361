using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // The damaged ground under Final Spark: a flat strip down the beam's line, laid onto
    // the ground beneath it.
    //
    // The geometry is owned here rather than by its particle system: a grid of vertices,
    // each height-matched to the ground and lifted a fixed height above it, handed to the
    // particle renderer as its mesh.
    public class LuxGroundBurn : MonoBehaviour
    {
        /// <summary>
        /// Width and length are in world metres, applied in this object's local space before
        /// snapping to the beam line.
        /// </summary>
        public float width = 3.6f;
        public float length = 36f;
        public int segments = 24;
        public float lift = 0.05f;

        private Mesh mesh;

        // Called by the cast the moment the beam fires, once the beam's exact world line
        // is known.
        public void Conform(Vector3 beamStart, Vector3 beamDirection)
        {
            ParticleSystemRenderer sheet = GetComponent<ParticleSystemRenderer>();
            if (!sheet)
            {
                return;
            }

            // When the beam's horizontal part is under 0.05 the strip uses its own facing.
            Vector3 flat = Vector3.ProjectOnPlane(beamDirection, Vector3.up);
            float flatMag = flat.magnitude;
            Vector3 forward = flatMag > 0.05f ? flat / flatMag : transform.forward;
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

            // Two vertices per column; with 24 segments that is 25 columns and 50 vertices.
            int cols = segments + 1;
            Vector3[] vertices = new Vector3[cols * 2];
            Vector2[] uvs = new Vector2[cols * 2];
            Vector3[] normals = new Vector3[cols * 2];
            // Starts from the object's own height, so a column with no ground hit copies its
            // neighbour on the same side, or this height.
            float[] lastHeight = new float[2] { transform.position.y, transform.position.y };

            for (int i = 0; i < cols; i++)
            {
                // t runs from 0 to 1, so columns span from -length/2 to +length/2 around the
                // object.
                float t = (float)i / segments;

                // Along the shot line: centre of each column.
                Vector3 centre = transform.TransformPoint(new Vector3(0f, 0f, (t - 0.5f) * length));

                // Ride the beam's line exactly — everything sits over the laser column no
                // matter how far off the aim the system's own facing ended up.
                centre -= right * Vector3.Dot(centre - beamStart, right);

                // Points behind the beam start are clamped to its start height.
                float alongShot = Mathf.Max(0f, Vector3.Dot(centre - beamStart, forward));
                // Beam height at this distance: rise per horizontal metre times horizontal
                // distance. Example: direction y -0.2 with flat 0.98, 10m out, drops about 2.04m.
                float beamY = flatMag > 0.05f ? beamStart.y + beamDirection.y * (alongShot / flatMag) : beamStart.y;

                for (int side = 0; side < 2; side++)
                {
                    Vector3 point = centre + right * ((side == 0 ? -0.5f : 0.5f) * width);

                    float groundY;
                    if (!GroundHeight(point, beamY, out groundY))
                    {
                        groundY = lastHeight[side];
                    }
                    lastHeight[side] = groundY;
                    point.y = groundY + lift;

                    int index = i * 2 + side;
                    vertices[index] = transform.InverseTransformPoint(point);
                    uvs[index] = new Vector2(side, t);
                    normals[index] = Vector3.up;
                }
            }

            // Two triangles per segment, six indices each.
            int[] triangles = new int[segments * 6];
            for (int i = 0; i < segments; i++)
            {
                int a = i * 2;
                int b = a + 1;
                int c = a + 2;
                int d = a + 3;
                int t = i * 6;
                triangles[t] = a; triangles[t + 1] = d; triangles[t + 2] = b;
                triangles[t + 3] = a; triangles[t + 4] = c; triangles[t + 5] = d;
            }

            // The mesh is reused across calls and destroyed with the component.
            if (!mesh)
            {
                mesh = new Mesh();
                mesh.name = "lux_vfx_ground_burn";
            }
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.normals = normals;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            sheet.mesh = mesh;
        }

        // Top surface over a point: down from just above the beam's height first, otherwise
        // down from well above it (hills can stand taller than the cast ray).
        private static bool GroundHeight(Vector3 point, float beamY, out float height)
        {
            RaycastHit hit;
            // Second ray starts 60m above the beam and reaches 80m below it, so it covers ground
            // the first ray misses.
            if (Physics.Raycast(new Vector3(point.x, beamY + 1f, point.z), Vector3.down,
                    out hit, 80f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                || Physics.Raycast(new Vector3(point.x, beamY + 60f, point.z), Vector3.down,
                    out hit, 140f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                height = hit.point.y;
                return true;
            }
            height = 0f;
            return false;
        }

        private void OnDestroy()
        {
            if (mesh)
            {
                Destroy(mesh);
            }
        }
    }
}
