using LuxMod.Survivors.Lux;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.Components
{
    // A skill hit leaves a mark on the victim; a later hit from a different skill consumes it
    // into a burst on the victim. Each hit then lays its own mark.
    /// <summary>
    /// Server-side mark-and-burst: a skill hit marks the foe, and a later hit from a different skill
    /// slot by the same attacker bursts the mark.
    /// </summary>
    public static class LuxIllumination
    {
        public static void Init()
        {
            // Call once. Each extra call would handle every hit again.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // Marks and bursts exist only on the server.
            if (!NetworkServer.active || report == null || report.damageInfo == null) return;

            CharacterBody attacker = report.attackerBody;
            CharacterBody victim = report.victimBody;
            if (!attacker || !victim || !victim.healthComponent || !victim.healthComponent.alive) return;
            // Only attackers carrying a singularity tracker mark foes, and same-team hits are skipped
            // unless either side lacks a team component.
            if (!attacker.GetComponent<LuxSingularityTracker>()) return; // only Lux hits count
            // Allies are never marked.
            if (victim.teamComponent && attacker.teamComponent && victim.teamComponent.teamIndex == attacker.teamComponent.teamIndex) return;

            // Only skill hits count; the burst dealt below carries no skill source, so it neither
            // reads nor lays a mark.
            // Keeps only the four skill-slot bits, so item procs and other untagged damage never
            // mark or burst.
            DamageSource source = report.damageInfo.damageType.damageSource
                & (DamageSource.Primary | DamageSource.Secondary | DamageSource.Utility | DamageSource.Special);
            if (source == DamageSource.NoneSpecified) return;

            LuxIlluminationMarks marks = victim.GetComponent<LuxIlluminationMarks>();
            // The mark store is added on a body's first skill hit from Lux.
            if (!marks) marks = victim.gameObject.AddComponent<LuxIlluminationMarks>();

            // The same skill again only refreshes the mark. A different skill bursts it, so
            // Primary then Secondary bursts and leaves a Secondary mark.
            if (marks.TryGet(attacker.gameObject, out DamageSource stored) && stored != source)
            {
                // Cleared before the burst so the mark is consumed exactly once.
                // The mark is removed before dealing damage so the burst cannot count as a marked hit
                // again.
                marks.Clear(attacker.gameObject);
                Detonate(attacker, victim, report.damageInfo);
            }

            // The burst may kill, and a dead body gets no new mark.
            // The burst may have killed the victim, and marking a dead body would spawn a
            // stray mark effect.
            if (victim.healthComponent.alive) ApplyMark(attacker, victim, marks, source);
        }

        /// <summary>
        /// 0 means no owner. IsLocalOwner never matches it.
        /// </summary>
        public static uint OwnerId(GameObject owner)
        {
            NetworkIdentity identity = owner ? owner.GetComponent<NetworkIdentity>() : null;
            return identity ? identity.netId.Value : 0u;
        }

        // True when the id belongs to a body controlled by a local user.
        public static bool IsLocalOwner(uint ownerId)
        {
            if (ownerId == 0u) return false;

            // Several local users play in split-screen.
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                CharacterBody body = user?.cachedBody;
                if (body && OwnerId(body.gameObject) == ownerId) return true;
            }
            return false;
        }

        private static void ApplyMark(CharacterBody attacker, CharacterBody victim, LuxIlluminationMarks marks, DamageSource source)
        {
            // 6 seconds, the same as the mark visual's lifetime.
            marks.Set(attacker.gameObject, source, LuxStaticValues.illuminationDuration);

            if (LuxAssets.illuminationMarkEffect)
            {
                EffectData data = new EffectData
                {
                    origin = victim.corePosition,
                    scale = LuxAssets.BodyEffectScale(victim),
                    genericUInt = OwnerId(attacker.gameObject)
                };
                data.SetNetworkedObjectReference(victim.gameObject);
                EffectManager.SpawnEffect(LuxAssets.illuminationMarkEffect, data, true);
            }
        }

        private static void Detonate(CharacterBody attacker, CharacterBody victim, DamageInfo triggeringHit)
        {
            // Damage scales with the attacker's damage stat, not the triggering hit, and crit is
            // rolled fresh.
            DamageInfo damage = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = attacker.damage * LuxStaticValues.illuminationDamageCoefficient,
                crit = attacker.RollCrit(),
                position = victim.corePosition,
                force = Vector3.zero,
                procChainMask = triggeringHit.procChainMask,
                procCoefficient = LuxStaticValues.illuminationProcCoefficient,
                damageColorIndex = DamageColorIndex.WeakPoint,
                damageType = DamageType.Generic
            };

            victim.healthComponent.TakeDamage(damage);
            // TakeDamage alone does not run on-hit item effects. These two calls do.
            // TakeDamage alone does not run on-hit items; these calls give the burst the same procs as
            // a normal hit.
            GlobalEventManager.instance.OnHitEnemy(damage, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(damage, victim.gameObject);

            if (LuxAssets.illuminationPopEffect)
            {
                EffectData data = new EffectData
                {
                    origin = victim.footPosition,
                    scale = LuxAssets.BodyEffectScale(victim),
                    genericUInt = OwnerId(attacker.gameObject)
                };
                // The pop visual reads this body as rootObject to find the mark to clear.
                data.SetNetworkedObjectReference(victim.gameObject);
                EffectManager.SpawnEffect(LuxAssets.illuminationPopEffect, data, true);
            }
        }
    }
}
