using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Visual of an illumination mark; kept only on the client whose caster owns it.
    public class LuxIlluminationMarkVisual : MonoBehaviour
    {
        // Networked to every client along with the effect, so each client tells its own
        // casters' marks from a teammate's and destroys the teammate's.
        public uint ownerId;

        private CharacterBody body;
        private bool initialized;
        private float age;

        /// <summary>
        /// State resets on every enable, so a reused instance starts fresh.
        /// </summary>
        private void OnEnable()
        {
            initialized = false;
            age = 0f;
            body = null;
            ownerId = 0u;
        }

        private void LateUpdate()
        {
            age += Time.deltaTime;
            Transform host = transform.parent;

            if (!initialized)
            {
                initialized = true;
                EffectComponent spawn = GetComponent<EffectComponent>();
                ownerId = spawn && spawn.effectData != null ? spawn.effectData.genericUInt : 0u;

                // An id of 0 is never local, so visuals without one are destroyed.
                if (!LuxIllumination.IsLocalOwner(ownerId) || !host)
                {
                    Destroy(gameObject);
                    return;
                }

                // A newer cast replaces this caster's older mark.
                foreach (LuxIlluminationMarkVisual other in host.GetComponentsInChildren<LuxIlluminationMarkVisual>())
                {
                    // Only direct children of the same host that are already initialized and have
                    // the same caster are removed.
                    if (other != this
                        && other.transform.parent == host
                        && other.initialized
                        && other.ownerId == ownerId)
                        Destroy(other.gameObject);
                }
            }

            if (!host)
            {
                Destroy(gameObject);
                return;
            }

            if (!body) body = host.GetComponent<CharacterBody>();
            // A mark on a dead target is cleared right away.
            if (LuxRootEffectReplacer.TargetDied(body))
            {
                LuxRootEffectReplacer.ClearAndDestroy(gameObject);
                return;
            }

            // Matches the 6-second mark on the server.
            if (age >= LuxStaticValues.illuminationDuration)
                Destroy(gameObject);
        }

        // Called from the pop visual when the burst lands on the same body.
        public static void RemoveFor(GameObject target, uint ownerId)
        {
            if (!target) return;

            // Only active children are searched.
            foreach (LuxIlluminationMarkVisual visual in target.GetComponentsInChildren<LuxIlluminationMarkVisual>())
            {
                if (visual.ownerId == ownerId) LuxRootEffectReplacer.ClearAndDestroy(visual.gameObject);
            }
        }
    }
}
