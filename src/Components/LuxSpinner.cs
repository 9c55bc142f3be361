/*
 * Rotates this transform about axis in its own local space every frame, by degreesPerSecond times
 * the frame time.
 */
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Spins this transform about a local axis.
    public class LuxSpinner : MonoBehaviour
    {
        public Vector3 axis = Vector3.up;
        public float degreesPerSecond = 700f;

        private void Update()
        {
            transform.Rotate(axis, degreesPerSecond * Time.deltaTime, Space.Self);
        }
    }
}
