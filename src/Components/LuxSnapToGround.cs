using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Drops this transform onto the ground below its parent, lifted slightly above it.
    public class LuxSnapToGround : MonoBehaviour
    {
        public float maxDistance = 30f;
        public float lift = 0.05f;

        private void Start()
        {
            // The ray starts at the parent, and only once in Start. If nothing in the world layer
            // is hit within maxDistance, the transform stays where it is. Triggers are ignored.
            Vector3 origin = transform.parent ? transform.parent.position : transform.position;
            if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point + Vector3.up * lift;
            }
        }
    }
}
