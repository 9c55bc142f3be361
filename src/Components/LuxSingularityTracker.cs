using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// On the body. Tracks the player's active singularities so the secondary skill can flip into a
    /// "detonate" prompt while one is up.
    /// Tracks the owner's live singularities; destroyed entries are pruned when they are read.
    /// </summary>
    public class LuxSingularityTracker : MonoBehaviour
    {
        private readonly List<LuxLucentSingularityProjectile> active = new List<LuxLucentSingularityProjectile>();

        // A detonate request that arrives before any singularity has registered is kept for up to a
        // second and applied to the next one that registers.
        private float pendingDetonateUntil = -1f;

        public bool HasActiveSingularity
        {
            get
            {
                // Destroyed entries are pruned first (Unity null).
                active.RemoveAll(p => !p);
                foreach (var singularity in active)
                {
                    // Singularities already asked to detonate don't count, so the skill returns to
                    // summoning as soon as a request is made.
                    if (!singularity.detonationRequested)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void Register(LuxLucentSingularityProjectile singularity)
        {
            // Registering the same singularity twice is ignored.
            if (!active.Contains(singularity))
            {
                active.Add(singularity);
            }

            // Only the server applies the pending request, and it detonates just this one
            // singularity before being cleared.
            if (NetworkServer.active && pendingDetonateUntil >= Time.time)
            {
                pendingDetonateUntil = -1f;
                singularity.RequestDetonate();
            }
        }

        public void Unregister(LuxLucentSingularityProjectile singularity)
        {
            active.Remove(singularity);
        }

        /// <summary>Marks every tracked singularity as already asked to detonate.</summary>
        public void MarkDetonationRequested()
        {
            // Only sets the flag; nothing detonates here.
            foreach (var singularity in active)
            {
                if (singularity)
                {
                    singularity.detonationRequested = true;
                }
            }
        }

        public void DetonateAll()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            bool found = false;
            // Iterates a copy, so the list may change while singularities are asked to detonate.
            // A copy, since detonation destroys projectiles whose removal changes the list.
            foreach (var singularity in active.ToArray())
            {
                if (singularity)
                {
                    singularity.RequestDetonate();
                    found = true;
                }
            }

            if (!found)
            {
                // With no live singularity, the request is kept for 1 s, and the next one to
                // register detonates at once.
                pendingDetonateUntil = Time.time + 1f;
            }
        }
    }
}
