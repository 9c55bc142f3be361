using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Marks left on a body, one per caster, each remembering the skill type that laid it.
    public class LuxIlluminationMarks : MonoBehaviour
    {
        /// <summary>
        /// expires is an absolute Time.time.
        /// </summary>
        private struct Entry
        {
            public GameObject owner;
            public DamageSource source;
            public float expires;
        }

        private readonly List<Entry> entries = new List<Entry>();

        // Server side. A newer cast replaces the older one from the same caster.
        public void Set(GameObject owner, DamageSource source, float duration)
        {
            // Clearing first keeps at most one entry per caster.
            Clear(owner);
            entries.Add(new Entry { owner = owner, source = source, expires = Time.time + duration });
        }

        public void Clear(GameObject owner) => entries.RemoveAll(e => e.owner == owner);

        // True only for a live, unexpired mark of that caster.
        public bool TryGet(GameObject owner, out DamageSource source)
        {
            Prune();
            foreach (var entry in entries)
            {
                if (entry.owner == owner)
                {
                    source = entry.source;
                    return true;
                }
            }
            source = default;
            return false;
        }

        private void Prune()
        {
            float now = Time.time;
            entries.RemoveAll(e => !e.owner || e.expires <= now);
        }
    }
}
