using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Spawned on the burst victim; clears the caster's mark visual on that body.
    public class LuxIlluminationPopVisual : MonoBehaviour
    {
        private bool done;

        private void OnEnable() => done = false;

        private void Start()
        {
            if (done) return;
            done = true;

            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect == null || effect.effectData == null) return;
            // rootObject is the burst victim, and genericUInt is the caster's id.
            LuxIlluminationMarkVisual.RemoveFor(effect.effectData.rootObject, effect.effectData.genericUInt);
        }
    }
}
