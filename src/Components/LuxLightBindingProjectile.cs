using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Server-side swept hit test. Each physics step sweeps from the last position to the current
    /// one, hits up to maxTargets distinct bodies and stops at world geometry.
    /// Server-driven bolt that sweeps from its last to its current position each step, so fast movement
    /// cannot tunnel past targets.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class LuxLightBindingProjectile : MonoBehaviour
    {
        public float radius = 1.2f;
        public int maxTargets = 2;
        public float rootDuration = 1f;
        public GameObject rootEffectPrefab;
        /// <summary>
        /// The body radius that gives effect scale 1. A radius of 2.34 gives scale 2, clamped to
        /// 0.6–6.
        /// </summary>
        public float rootEffectReferenceRadius = 1.17f;
        public GameObject worldImpactEffectPrefab;

        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private readonly List<HealthComponent> hitTargets = new List<HealthComponent>();
        private Vector3 lastPosition;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
        }

        private void Start()
        {
            lastPosition = transform.position;
        }

        private void FixedUpdate()
        {
            // Clients never resolve hits.
            if (!NetworkServer.active)
            {
                return;
            }

            Vector3 currentPosition = transform.position;
            Vector3 delta = currentPosition - lastPosition;
            float segmentLength = delta.magnitude;
            // When the bolt has not moved there is no sweep.
            if (segmentLength > 0.0001f)
            {
                Vector3 direction = delta / segmentLength;
                float sweepDistance = segmentLength;
                // World contact uses a quarter of the radius (0.3 for 1.2), so the bolt grazes
                // past walls that the full-radius enemy sweep would touch.
                // A thin world cast, a quarter of the radius, limits the entity sweep to before the
                // wall, so foes behind walls are not hit.
                bool worldHit = Physics.SphereCast(lastPosition, radius * 0.25f, direction, out RaycastHit worldHitInfo, segmentLength, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                if (worldHit)
                {
                    // The enemy sweep ends at the wall, so nothing behind it is hit.
                    sweepDistance = worldHitInfo.distance;
                }

                RaycastHit[] hits = Physics.SphereCastAll(lastPosition, radius, direction, sweepDistance, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
                // SphereCastAll returns hits in no set order. Sorting makes the nearest bodies
                // along the path the ones chosen.
                // SphereCastAll returns hits in no set order; sorting makes maxTargets take the
                // nearest foes along the path.
                System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

                foreach (RaycastHit hit in hits)
                {
                    HurtBox hurtBox = hit.collider ? hit.collider.GetComponent<HurtBox>() : null;
                    if (!hurtBox)
                    {
                        continue;
                    }

                    HealthComponent healthComponent = hurtBox.healthComponent;
                    // hitTargets holds each body once across frames, so a body with several
                    // hurtboxes counts once.
                    // Each health component is hit once, and the owner and blocked friendly targets
                    // are skipped.
                    if (!healthComponent || !healthComponent.alive || hitTargets.Contains(healthComponent))
                    {
                        continue;
                    }

                    if (controller.owner && healthComponent.gameObject == controller.owner)
                    {
                        continue;
                    }

                    if (!FriendlyFireManager.ShouldDirectHitProceed(healthComponent, controller.teamFilter.teamIndex))
                    {
                        continue;
                    }

                    hitTargets.Add(healthComponent);
                    // Colliders already overlapping at the sweep start report distance 0 and no
                    // usable point, so the hurtbox position is used instead.
                    // A zero distance means the sphere started overlapping, where the hit point is
                    // not usable, so the hurtbox position is taken instead.
                    Vector3 hitPoint = hit.distance > 0f ? hit.point : hurtBox.transform.position;
                    HitTarget(healthComponent, hitPoint, direction);
                    // On the last allowed target the bolt ends here, and any world impact this
                    // step spawns no effect.
                    // The bolt is destroyed at the cap; with the default of 2 it roots at most two
                    // foes.
                    if (hitTargets.Count >= maxTargets)
                    {
                        Destroy(gameObject);
                        return;
                    }
                }

                if (worldHit)
                {
                    if (worldImpactEffectPrefab)
                    {
                        EffectManager.SpawnEffect(worldImpactEffectPrefab, new EffectData
                        {
                            origin = worldHitInfo.point,
                            rotation = Util.QuaternionSafeLookRotation(-direction)
                        }, true);
                    }

                    Destroy(gameObject);
                    return;
                }
            }

            // Only moved forward after a full sweep, so the next step starts where this one ended.
            lastPosition = currentPosition;
        }

        /// <summary>
        /// Damage, on-hit effects, then a root if the target survived.
        /// </summary>
        private void HitTarget(HealthComponent healthComponent, Vector3 point, Vector3 direction)
        {
            DamageInfo damageInfo = new DamageInfo
            {
                attacker = controller.owner,
                inflictor = gameObject,
                damage = projectileDamage.damage,
                crit = projectileDamage.crit,
                force = direction * projectileDamage.force,
                procChainMask = controller.procChainMask,
                procCoefficient = controller.procCoefficient,
                position = point,
                damageColorIndex = projectileDamage.damageColorIndex,
                damageType = projectileDamage.damageType
            };
            healthComponent.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
            GlobalEventManager.instance.OnHitAll(damageInfo, healthComponent.gameObject);

            CharacterBody body = healthComponent.body;
            // A foe killed by the hit gets no root or effect.
            if (!body || !healthComponent.alive)
            {
                return;
            }

            // A rootDuration of 0 or less disables the root.
            if (rootDuration > 0f)
            {
                body.AddTimedBuff(RoR2Content.Buffs.Entangle, rootDuration);
            }

            if (rootEffectPrefab)
            {
                EffectData effectData = new EffectData
                {
                    origin = body.footPosition,
                    scale = Mathf.Clamp(body.radius / Mathf.Max(rootEffectReferenceRadius, 0.01f), 0.6f, 6f)
                };
                effectData.SetNetworkedObjectReference(body.gameObject);
                EffectManager.SpawnEffect(rootEffectPrefab, effectData, true);
            }
        }
    }
}
