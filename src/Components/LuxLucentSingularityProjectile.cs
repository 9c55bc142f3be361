using System;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Flies to a landing point, hovers for zoneDuration slowing enemies every slowInterval, then
    /// blasts. Only the server's orb slows or detonates. The owner's predicted copy flies the same
    /// path, then glides onto the server's orb.
    /// Zone that flies to a landing point, hovers, slows enemies and bursts on expiry or when recast.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class LuxLucentSingularityProjectile : MonoBehaviour, IProjectilePredictionHandoff
    {
        public float speed = 70f;
        public float maxRange = 60f;
        public float hoverHeight = 1.8f;

        public float radius = 6.5f;
        public float zoneDuration = 4f;
        /// <summary>
        /// A 0.2 s interval with a 0.5 s slow keeps the slow on for the whole zone.
        /// </summary>
        public float slowInterval = 0.2f;
        public float slowDuration = 0.5f;

        public GameObject detonationEffectPrefab;
        public float detonationEffectScale = 1f;
        // Prediction copies that are never handed off are dropped after this.
        public float predictionTimeout = 3f;

        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private Rigidbody rigidBody;
        private LuxSingularityTracker tracker;

        private Vector3 target;
        private bool landed;
        private bool detonated;
        private float age;
        private float zoneAge;
        private float slowTimer;
        private bool handedOff;

        // Predicted copies follow the authoritative orb once handed off (see ConvergeToAuthority).
        private ProjectileController authority;
        private Vector3 lastAuthorityPosition;
        private float authorityStillTime;

        // Carried over to the authoritative orb on handoff.
        [System.NonSerialized]
        public bool detonationRequested;

        public float convergeSpeed = 4f;
        public float maxLifetimeMargin = 3f;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
            rigidBody = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            if (controller.owner)
            {
                tracker = controller.owner.GetComponent<LuxSingularityTracker>();
                // The owner's tracker sees every live orb until OnDestroy unregisters it.
                // Registering with the owner's tracker is what lets a recast detonate this zone
                // instead of firing a new one.
                if (tracker) tracker.Register(this);
            }

            // Other client copies never get a target. FixedUpdate never moves them.
            if (NetworkServer.active || controller.isPrediction)
            {
                target = FindLandingPoint();
            }
        }

        private void OnDestroy()
        {
            if (tracker) tracker.Unregister(this);
        }

        private Vector3 FindLandingPoint()
        {
            Vector3 origin = transform.position;
            Vector3 direction = transform.forward;
            // Lands at full range when nothing is in the way.
            Vector3 landing = origin + direction * maxRange;

            // Looks for the first world or entity hit along the aim, ignoring the owner's own
            // hurtboxes.
            RaycastHit[] hits = Physics.RaycastAll(origin, direction, maxRange, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore);
            // RaycastAll is unordered. Sorting makes the first non-owner hit the landing point.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == controller.owner)
                {
                    continue;
                }

                landing = hit.point;
                break;
            }

            return HoverAboveGround(landing);
        }

        // Raises a point to hover height above the ground just below it.
        private Vector3 HoverAboveGround(Vector3 point)
        {
            // Casts 0.5 above the point and reaches 3.8 down, so ground up to 3.3 below lifts the
            // point to 1.8 above it. Farther ground leaves the point where it is.
            // Casts from 0.5 above the point down to hoverHeight + 2, so the zone hovers over nearby
            // floor and stays put over deep drops.
            if (Physics.Raycast(point + Vector3.up * 0.5f, Vector3.down, out RaycastHit downHit, hoverHeight + 2f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return downHit.point + Vector3.up * hoverHeight;
            }

            return point;
        }

        private void FixedUpdate()
        {
            if (detonated) return;

            bool predictionCopy = controller.isPrediction;
            if (!NetworkServer.active && !predictionCopy) return;

            float dt = Time.fixedDeltaTime;
            age += dt;

            if (predictionCopy)
            {
                // A handed-off copy lives while its authority does. One never handed off dies
                // after predictionTimeout.
                if (handedOff ? !authority : age > predictionTimeout)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            if (age > MaxLifetime)
            {
                if (predictionCopy)
                {
                    // Prediction copies never detonate; the server's orb does.
                    Destroy(gameObject);
                    return;
                }

                Detonate();
                return;
            }

            if (!landed)
            {
                Vector3 position = rigidBody.position;
                Vector3 to = target - position;
                float distance = to.magnitude;
                float step = speed * dt;
                Vector3 direction = distance > 0.001f ? to / distance : transform.forward;

                // The ray covers only this step. On a wall the orb lands 0.3 off the surface.
                // The cast is capped to this step's travel so the zone lands just off the wall it
                // would have crossed.
                if (Physics.Raycast(position, direction, out RaycastHit sweep, Mathf.Min(step, distance), LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    Land(HoverAboveGround(sweep.point + sweep.normal * 0.3f));
                }
                else if (distance <= step || age > maxRange / Mathf.Max(speed, 1f) + 1f)
                {
                    Land(target);
                }
                else
                {
                    rigidBody.velocity = direction * speed;
                }
            }
            else if (predictionCopy)
            {
                // The predicted copy neither slows nor detonates.
                ConvergeToAuthority(dt);
            }
            else
            {
                zoneAge += dt;
                slowTimer -= dt;
                // slowTimer starts at 0, so the first slow lands on the step after landing.
                // The timer starts at zero, so the first slow is applied on the first step after
                // landing.
                if (slowTimer <= 0f)
                {
                    slowTimer = slowInterval;
                    SlowEnemies();
                }

                if (zoneAge >= zoneDuration)
                {
                    Detonate();
                }
            }
        }

        // Longest the orb can live: flight out to maxRange, its zone, plus a safety margin.
        public float MaxLifetime => maxRange / Mathf.Max(speed, 1f) + 1f + zoneDuration + maxLifetimeMargin;

        // Once the authoritative orb has stopped moving, the predicted copy glides onto it.
        private void ConvergeToAuthority(float dt)
        {
            if (!authority) return;

            Vector3 position = authority.transform.position;

            // Counts as stopped after 0.15 s of moving under 0.01 units per step.
            authorityStillTime = (position - lastAuthorityPosition).sqrMagnitude < 0.0001f
                ? authorityStillTime + dt
                : 0f;
            lastAuthorityPosition = position;
            if (authorityStillTime < 0.15f) return;

            // Glides at convergeSpeed units per second instead of snapping, so the copy never
            // jumps visibly.
            Vector3 next = Vector3.MoveTowards(base.transform.position, position, convergeSpeed * dt);
            rigidBody.position = next;
            base.transform.position = next;
        }

        public void HandoffToAuthority(IProjectilePredictionHandoff authoritativeProjectile)
        {
            // Unity's null check on `this` is false once the object is destroyed.
            if (!this) return; // the prediction copy was already torn down

            LuxLucentSingularityProjectile authoritative = authoritativeProjectile as LuxLucentSingularityProjectile;
            if (!authoritative) return;

            handedOff = true;
            authority = authoritative.GetComponent<ProjectileController>();
            authoritative.detonationRequested |= detonationRequested;

            var ghost = authority ? authority.ghost : null;
            // The server orb's ghost is drawn at this copy, which converges on it.
            if (ghost) ghost.authorityTransform = transform;
        }

        private void Land(Vector3 point)
        {
            landed = true;
            rigidBody.velocity = Vector3.zero;
            // Kinematic so physics cannot move it while it hovers.
            // Kinematic so physics cannot push the landed zone away.
            rigidBody.isKinematic = true;
            rigidBody.position = point;
            transform.position = point;

            // Stand upright rather than keeping the aim pitch. Yaw kept so it faces the way it
            // was fired.
            // Keeps only the yaw, so the landed zone sits level.
            Vector3 flat = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            transform.rotation = flat.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(flat) : Quaternion.identity;
        }

        // Drops the pitch so the detonation effect faces level with the ground.
        private static Quaternion YawOnly(Quaternion rotation)
        {
            Vector3 flat = Vector3.ProjectOnPlane(rotation * Vector3.forward, Vector3.up);
            return flat.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(flat) : Quaternion.identity;
        }

        private void SlowEnemies()
        {
            SphereSearch search = new SphereSearch
            {
                origin = transform.position,
                radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Collide
            };

            foreach (HurtBox hurtBox in search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(controller.teamFilter.teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes())
            {
                CharacterBody body = hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
                if (body)
                {
                    body.AddTimedBuff(RoR2Content.Buffs.Slow50, slowDuration);
                }
            }
        }

        // Server side: detonates the orb on request.
        /// <summary>
        /// Ignored on clients; detonation is server-only.
        /// </summary>
        public void RequestDetonate()
        {
            if (!NetworkServer.active) return;
            Detonate();
        }

        private void Detonate()
        {
            // Zone end and a request can both arrive, but the orb blasts once.
            // Guard so the expiry and a recast in the same step cannot burst twice.
            if (detonated) return;
            detonated = true;

            Vector3 position = transform.position;

            if (detonationEffectPrefab)
            {
                EffectManager.SpawnEffect(detonationEffectPrefab, new EffectData
                {
                    origin = position,
                    rotation = YawOnly(transform.rotation),
                    scale = detonationEffectScale
                }, true);
            }

            // The orb is destroyed even if the blast throws.
            try
            {
                new BlastAttack
                {
                    attacker = controller.owner,
                    inflictor = gameObject,
                    teamIndex = controller.teamFilter.teamIndex,
                    baseDamage = projectileDamage.damage,
                    baseForce = projectileDamage.force,
                    position = position,
                    radius = radius,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = projectileDamage.crit,
                    procCoefficient = controller.procCoefficient,
                    procChainMask = controller.procChainMask,
                    damageColorIndex = projectileDamage.damageColorIndex,
                    damageType = projectileDamage.damageType,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }
            finally
            {
                Destroy(gameObject);
            }
        }
    }
}
