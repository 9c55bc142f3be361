// Stand-in for RoR2's BulletAttack (a ray or sphere swept through hurtboxes, each body hit once,
// stopped by stopperMask), BlastAttack (every enemy hurtbox in a sphere) and SphereSearch (hurtboxes
// in a sphere, filtered by team and entity): plain C#, no game here.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public partial class BulletAttack
    {
        /// <summary>
        /// The game's enum also has a Buckshot falloff, which this stub lacks.
        /// </summary>
        public enum FalloffModel
        {
            None,
            DefaultBullet
        }

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float minSpread;
        public float maxSpread;
        public uint bulletCount = 1;
        public float damage = 1f;
        public float force;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public float maxDistance = 200f;
        public float radius;
        public bool smartCollision;
        public LayerMask hitMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public float procCoefficient = 1f;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public GameObject hitEffectPrefab;

        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++) FireSingle(Spread(aimVector.normalized));
        }

        /// <summary>A direction within the spread cone: between minSpread and maxSpread degrees off the aim.</summary>
        private Vector3 Spread(Vector3 aim)
        {
            if (maxSpread <= 0f) return aim;
            Vector3 side = Vector3.Cross(aim, Mathf.Abs(aim.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            Quaternion roll = Quaternion.AngleAxis(Random.Range(0f, 360f), aim);
            return Quaternion.AngleAxis(Random.Range(minSpread, maxSpread), roll * side) * aim;
        }

        private void FireSingle(Vector3 direction)
        {
            TeamIndex team = TeamComponent.GetObjectTeam(owner);
            var hitBodies = new HashSet<HealthComponent>();
            foreach (var hit in Physics.SphereCastAll(origin, radius, direction, maxDistance, hitMask | stopperMask, QueryTriggerInteraction.Ignore))
            {
                int bit = 1 << hit.collider.gameObject.layer;
                var hurtBox = hit.collider.GetComponent<HurtBox>();
                var victim = hurtBox ? hurtBox.healthComponent : null;
                if (victim && victim.gameObject == owner) continue;
                Vector3 point = hit.distance > 0f ? hit.point : hit.collider.transform.position;
                if ((hitMask & bit) != 0)
                {
                    if (victim)
                    {
                        if (hitBodies.Add(victim) && FriendlyFireManager.ShouldDirectHitProceed(victim, team)) Hit(victim, point, direction, hit.distance);
                    }
                    else if (hitEffectPrefab)
                    {
                        EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = point, rotation = Util.QuaternionSafeLookRotation(hit.normal) }, true);
                    }
                }
                if ((stopperMask & bit) != 0) break;
            }
        }

        private void Hit(HealthComponent victim, Vector3 point, Vector3 direction, float distance)
        {
            float falloff = falloffModel == FalloffModel.DefaultBullet ? 0.5f + 0.5f * Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, distance)) : 1f;
            var info = new DamageInfo
            {
                attacker = owner,
                inflictor = weapon,
                damage = damage * falloff,
                crit = isCrit,
                force = direction * force * falloff,
                procChainMask = procChainMask,
                procCoefficient = procCoefficient,
                position = point,
                damageColorIndex = damageColorIndex,
                damageType = damageType
            };
            victim.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = point, rotation = Util.QuaternionSafeLookRotation(-direction) }, true);
        }
    }

    public partial class BlastAttack
    {
        /// <summary>
        /// The game's enum also has a SweetSpot falloff, which this stub lacks.
        /// </summary>
        public enum FalloffModel
        {
            None,
            Linear
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float baseDamage;
        public float baseForce;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public bool crit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        /// <summary>Hits each body with a hurtbox in the sphere once (its nearest hurtbox), skipping
        /// its own team unless friendly fire is on.</summary>
        public void Fire()
        {
            var search = new SphereSearch { origin = position, radius = radius, mask = LayerIndex.entityPrecise.mask, queryTriggerInteraction = QueryTriggerInteraction.Collide };
            foreach (var hurtBox in search.RefreshCandidates().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes())
            {
                var victim = hurtBox.healthComponent;
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && victim.gameObject == attacker) continue;
                if (!FriendlyFireManager.ShouldSplashHitProceed(victim, teamIndex)) continue;
                Vector3 toVictim = hurtBox.transform.position - position;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(toVictim.magnitude / Mathf.Max(radius, 0.01f)) : 1f;
                var info = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    force = toVictim.normalized * baseForce * falloff,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    position = hurtBox.transform.position,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType
                };
                victim.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            }
        }
    }

    /// <summary>Hurtboxes whose colliders touch a sphere, nearest first.</summary>
    public partial class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;

        private List<HurtBox> candidates = new List<HurtBox>();

        /// <summary>
        /// This stub already sorts candidates nearest first here. The game's RefreshCandidates
        /// keeps overlap order and sorts only when OrderCandidatesByDistance is called separately.
        /// </summary>
        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction)
                .Select(c => c.GetComponent<HurtBox>())
                .Where(h => h)
                .OrderBy(h => (h.transform.position - origin).sqrMagnitude)
                .ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(h => !teamMask.HasTeam(h.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(h => !h.healthComponent || !seen.Add(h.healthComponent));
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }
}
