using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Root effect. Destroys itself on the spot when the entangled target dies, and a newly attached
    /// instance stops and clears the particles of earlier instances on the same target.
    /// Keeps one root effect per parent and clears them when the target dies.
    /// </summary>
    public class LuxRootEffectReplacer : MonoBehaviour
    {
        /// <summary>
        /// Also marks this instance as settled. Only settled instances get their particles stopped
        /// by a later one.
        /// </summary>
        private bool checkedSiblings;
        private CharacterBody body;

        private void OnEnable()
        {
            // Pooled effects keep their object alive between applications; redo the one-per-target check.
            checkedSiblings = false;
            body = null;
        }

        private void LateUpdate()
        {
            Transform parent = transform.parent;
            if (!parent)
            {
                // Not parented to a target yet; wait for the next frame.
                return;
            }

            if (!body)
            {
                // Searched upward from the parent, and retried each frame until found.
                body = parent.GetComponentInParent<CharacterBody>();
            }

            if (TargetDied(body))
            {
                ClearAndDestroy(gameObject);
                return;
            }

            if (checkedSiblings)
            {
                return;
            }

            // Stop any earlier root effects still on this target.
            checkedSiblings = true;
            foreach (var sibling in parent.GetComponentsInChildren<LuxRootEffectReplacer>())
            {
                // Only direct children of the same parent count, and only those that have already
                // run their own check.
                // Older siblings are the ones cleared, so the newest root effect stays visible.
                if (sibling == this || !sibling.checkedSiblings || sibling.transform.parent != parent)
                {
                    continue;
                }

                foreach (var particleSystem in sibling.GetComponentsInChildren<ParticleSystem>())
                {
                    // Only the particles stop. The older instance stays and still destroys itself
                    // on target death.
                    // StopEmittingAndClear removes particles already emitted, not just new
                    // emission.
                    particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }

        /// <summary>
        /// A missing body or health component counts as alive, so effects are not cleared early.
        /// </summary>
        public static bool TargetDied(CharacterBody body)
        {
            // False without a body or health component, so an unresolved target keeps the effect
            // alive.
            return body && body.healthComponent && !body.healthComponent.alive;
        }

        public static void ClearAndDestroy(GameObject effect)
        {
            // true includes inactive children.
            foreach (var particleSystem in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            Destroy(effect);
        }
    }
}
