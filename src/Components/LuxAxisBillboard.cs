using System.Collections.ObjectModel;
using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Faces a parent-axis-aligned quad at the camera while keeping one local axis glued
    // to that parent axis. For the laser sheet the laser's left/right runs along world Y
    // (aim pitch bends it side to side), so when the camera orbits to stand in the sheet
    // the quad has to turn about Y — which is exactly where the player is standing. A
    // full billboard would collapse it edge-on from there; this one swivels about its
    // own plane instead, on every axis at once (yaw about Y and pitch about X both
    // accounted for), so it stays tracked to the camera wherever you look.
    //
    // normalIsX: the quad's plane normal is local X (the shock LINE is an X/Y ribbon —
    // width along Y, segment along X). Default false: normal is Z (the STREAM is a Y/Z
    // ribbon). Decided per prefab.
    public class LuxAxisBillboard : MonoBehaviour
    {
        public bool normalIsX;

        private void LateUpdate()
        {
            Camera cam = FindCamera();
            if (!cam)
            {
                return;
            }

            // With no parent, world forward is used as the axis.
            Transform parent = transform.parent;
            Vector3 axis = parent ? parent.forward : Vector3.forward;

            // Camera direction with the axis component removed — the remainder is the
            // plane the quad should sit in.
            Vector3 toCam = cam.transform.position - transform.position;
            Vector3 radial = toCam - axis * Vector3.Dot(toCam, axis);
            // With the camera on the axis line there is no plane to face, so last frame's rotation
            // is kept.
            if (radial.sqrMagnitude < 0.000001f)
            {
                return;
            }

            // Local Z always runs along the axis; the up vector picks which local axis faces the
            // camera.
            transform.rotation = normalIsX
                ? Quaternion.LookRotation(axis, Vector3.Cross(axis, radial))
                : Quaternion.LookRotation(axis, radial);
        }

        private static Camera FindCamera()
        {
            ReadOnlyCollection<CameraRigController> rigs = CameraRigController.readOnlyInstancesList;
            for (int i = 0; i < rigs.Count; i++)
            {
                CameraRigController rig = rigs[i];
                // Prefers a rig with a local viewer; otherwise falls back to Camera.main, which
                // may be null.
                if (rig && rig.sceneCam && rig.localUserViewer != null)
                {
                    return rig.sceneCam;
                }
            }

            return Camera.main;
        }
    }
}
