using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Flies forward until it hits world geometry or reaches maxDistance, then homes on its owner.
    /// On the server it shields allies every tick and once more on arrival. It runs only on the
    /// server or as the client's prediction copy.
    /// Orb that flies out, returns to its owner and gives barrier to allies it passes on each leg.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class LuxPrismaticBarrierProjectile : MonoBehaviour, IProjectilePredictionHandoff
    {
        public float speed = 50f;
        public float maxDistance = 30f;
        public float radius = 2.5f;
        public float barrierFraction = 0.2f;
        public GameObject shieldEffectPrefab;

        private ProjectileController controller;
        private Rigidbody rigidBody;
        private Vector3 startPosition;
        private bool returning;
        private float age;
        /// <summary>
        /// Each ally gets at most one barrier per pass (outbound, then return). The set is cleared
        /// when the projectile turns around.
        /// </summary>
        private readonly HashSet<HealthComponent> shieldedThisPass = new HashSet<HealthComponent>();
        private bool handedOff;
        private ProjectileController authority;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            rigidBody = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            startPosition = transform.position;
        }

        private void FixedUpdate()
        {
            bool isServer = NetworkServer.active;
            bool isPrediction = controller.isPrediction;
            // Other clients' copies are moved only by networking.
            if (!isServer && !isPrediction)
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            age += dt;
            // A prediction copy whose authoritative projectile has since been destroyed removes
            // itself.
            if ((isPrediction && handedOff && !authority) || age > MaxLifetime)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 pos = rigidBody.position;

            Vector3 moveDir;
            if (!returning)
            {
                moveDir = transform.forward;
                // The ray covers one tick of travel plus a 0.5 margin. With speed 50 and dt 0.02,
                // that is 1.5 units.
                bool hitWall = Physics.Raycast(pos, moveDir, speed * dt + 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                // Compared squared to avoid a square root. With maxDistance 30, the limit is 900.
                // A wall just ahead or reaching maxDistance turns it back; the set is cleared so
                // allies can be shielded again on the way back.
                bool tooFar = (pos - startPosition).sqrMagnitude >= maxDistance * maxDistance;
                if (hitWall || tooFar)
                {
                    returning = true;
                    shieldedThisPass.Clear(); // each pass is a fresh shield wave
                }
            }

            var owner = controller.owner;
            if (returning)
            {
                var ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
                // Return timeout is 3*maxDistance/speed + 2. With the defaults, 3*30/50 + 2 = 3.8
                // s, which comes before MaxLifetime. Mathf.Max keeps a zero speed from dividing by
                // zero.
                // Timeout is 3 × 30 / 50 + 2 = 3.8 seconds by default, or immediately if the owner is
                // gone.
                if (!ownerBody || age > 3f * maxDistance / Mathf.Max(speed, 1f) + 2f)
                {
                    Destroy(gameObject); // owner is gone or the return timing ran out
                    return;
                }

                var toOwner = ownerBody.corePosition - pos;
                // The arrival radius is at least 1.5, or one tick of travel, so a fast projectile
                // cannot step past the owner. With speed 50 and dt 0.02, one tick is 1.0, so the
                // radius stays 1.5.
                if (toOwner.magnitude <= Mathf.Max(1.5f, speed * dt))
                {
                    // The finally block destroys the projectile even if shielding throws.
                    try
                    {
                        if (isServer)
                        {
                            // Allies already shielded on this pass are skipped by
                            // shieldedThisPass.
                            // Final pass at arrival; the owner itself is always excluded.
                            ShieldAlliesAround(pos, owner);
                        }
                    }
                    finally
                    {
                        Destroy(gameObject);
                    }
                    return;
                }

                moveDir = toOwner.normalized;
            }
            else
            {
                moveDir = transform.forward;
            }

            rigidBody.velocity = moveDir * speed;
            transform.rotation = Util.QuaternionSafeLookRotation(moveDir);

            if (isServer)
            {
                // Shields around the position from before this tick's new velocity takes effect.
                ShieldAlliesAround(pos, owner);
            }
        }

        public float MaxLifetime
        {
            // With the defaults, 3*30/50 + 3 = 4.8 s.
            get { return 3f * maxDistance / Mathf.Max(speed, 1f) + 3f; }
        }

        public void HandoffToAuthority(IProjectilePredictionHandoff authoritativeProjectile)
        {
            // Unity's check: this prediction copy may already be destroyed.
            if (!this)
            {
                return;
            }

            var authoritativeBarrier = authoritativeProjectile as LuxPrismaticBarrierProjectile;
            if (!authoritativeBarrier)
            {
                return;
            }

            handedOff = true;
            authority = authoritativeBarrier.GetComponent<ProjectileController>();
            var authorityGhost = authority ? authority.ghost : null;
            if (authorityGhost)
            {
                // The prediction copy keeps flying. The authoritative ghost is made to follow it.
                authorityGhost.authorityTransform = transform;
            }
        }

        private void ShieldAlliesAround(Vector3 position, GameObject owner)
        {
            var search = new SphereSearch
            {
                origin = position,
                radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Collide,
            };
            var teamMask = default(TeamMask);
            teamMask.AddTeam(controller.teamFilter.teamIndex);
            var hurtBoxes = search.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(teamMask)
                .FilterCandidatesByDistinctHurtBoxEntities()
                .GetHurtBoxes();

            var ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // No owner body means no barrier amount, and a non-positive amount skips both barriers
            // and effects.
            float shieldAmount = ownerBody ? LuxStaticValues.BarrierAmount(ownerBody.healthComponent, barrierFraction) : 0f;
            if (shieldAmount <= 0f)
            {
                return;
            }

            foreach (var hurtBox in hurtBoxes)
            {
                var health = hurtBox.healthComponent;
                // Skips the owner, dead allies and anyone already in shieldedThisPass. HashSet.Add
                // returns false for repeats across ticks.
                if (!health || !health.alive || health.gameObject == owner || !shieldedThisPass.Add(health))
                {
                    continue;
                }

                health.AddBarrier(shieldAmount);

                // One shield effect per ally, when the wave first covers them this pass.
                CharacterBody body = health.body;
                if (shieldEffectPrefab && body)
                {
                    var effectData = new EffectData
                    {
                        origin = body.corePosition,
                        scale = LuxAssets.PrismaticBarrierShieldScale(body),
                    };
                    effectData.SetNetworkedObjectReference(body.gameObject);
                    EffectManager.SpawnEffect(shieldEffectPrefab, effectData, true);
                }
            }
        }
    }
}
