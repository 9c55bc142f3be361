using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Singularity ghost: keeps the hover/detonation part off while flying and switches it on once the
    /// projectile has been still for a moment after travelling, or after a timeout if it never moved.
    /// Enables the zone visual when the projectile ghost settles after moving, or after 0.6 seconds if
    /// it barely moves.
    /// </summary>
    public class LuxSingularityGhostSwitcher : MonoBehaviour
    {
        /// <summary>Hover/detonation part, off while the singularity is flying.</summary>
        public GameObject zone;

        /// <summary>Still for this long after travelling = landed.</summary>
        public float stillTimeToLand = 0.08f;

        private Vector3 lastPosition;
        private float stillTime;
        private float age;
        private float travelled;
        private bool switched;

        /// <summary>
        /// Everything is reset on each enable, so a re-enabled ghost starts hidden and must land
        /// again.
        /// </summary>
        private void OnEnable()
        {
            switched = false;
            stillTime = 0f;
            age = 0f;
            travelled = 0f;
            lastPosition = transform.position;
            if (zone)
            {
                zone.SetActive(false);
            }
        }

        private void Update()
        {
            if (switched)
            {
                return;
            }

            Vector3 position = transform.position;
            float moved = (position - lastPosition).magnitude;
            lastPosition = position;
            age += Time.deltaTime;
            travelled += moved;
            // Moving under 0.01 in a frame counts as still. Any larger move restarts the timer.
            // Any frame with movement of 0.01 or more resets the stillness count.
            stillTime = moved < 0.01f ? stillTime + Time.deltaTime : 0f;

            bool hasTravelled = travelled > 0.5f;
            // After more than 0.5 units of travel, it must stay still for stillTimeToLand (0.08 s
            // by default). Otherwise the zone appears once age passes 0.6 s.
            bool hasLanded = hasTravelled ? stillTime >= stillTimeToLand : age > 0.6f;
            if (hasLanded)
            {
                // The switch happens once; the zone is never hidden again until the next enable.
                switched = true;
                if (zone)
                {
                    zone.SetActive(true);
                }
            }
        }
    }
}
