// Stand-in for RoR2.Projectile: ProjectileManager (fires a projectile prefab for an owner),
// FireProjectileInfo, ProjectileController (owner, team, ghost), ProjectileSimple (flies forward
// through its Rigidbody for its lifetime), ProjectileDamage, ProjectileGhostController (the visual
// that follows a projectile) and ProjectileNetworkTransform: plain C#, no game here.
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace RoR2.Projectile
{
    public partial struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        /// <summary>Replaces the prefab's damage type when set.</summary>
        public DamageTypeCombo? damageTypeOverride;
    }

    public partial class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>Instantiates the prefab at the position and rotation, on the owner's team, with
        /// the owner and the damage numbers.</summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            var info = fireProjectileInfo;
            if (!info.projectilePrefab) return;
            var projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            var teamFilter = projectile.GetComponent<TeamFilter>();
            if (teamFilter) teamFilter.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
        }
    }

    /// <summary>On start, spawns the ghost (the visual) that follows the projectile, and plays startSound.</summary>
    public partial class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public AssetReferenceGameObject ghostPrefabAddress;
        public string startSound;
        public float procCoefficient = 1f;
        public bool allowPrediction = true;

        [NonSerialized] public GameObject owner;
        [NonSerialized] public ProcChainMask procChainMask;

        /// <summary>A client's predicted copy; the host only has the real projectiles.</summary>
        public bool isPrediction => false;

        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        public ProjectileGhostController ghost { get; private set; }

        private void Start()
        {
            Util.PlaySound(startSound, gameObject);
            if (!ghostPrefab) return;
            var ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
            ghost = ghostObject.GetComponent<ProjectileGhostController>();
            if (!ghost) ghost = ghostObject.AddComponent<ProjectileGhostController>();
            ghost.authorityTransform = transform;
        }
    }

    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 20f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        /// <summary>The stand-in has no speed curve: the speed stays desiredForwardSpeed.</summary>
        public bool enableVelocityOverLifetime;

        private float stopwatch;

        private void Start() => SetForwardSpeed();

        private void FixedUpdate()
        {
            if (updateAfterFiring) SetForwardSpeed();
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }

        private void SetForwardSpeed()
        {
            var body = GetComponent<Rigidbody>();
            if (body) body.velocity = transform.forward * desiredForwardSpeed;
        }
    }

    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    /// <summary>Follows its projectile each frame; goes when the projectile is gone.</summary>
    public partial class ProjectileGhostController : MonoBehaviour
    {
        [NonSerialized] public Transform authorityTransform;

        private void Update()
        {
            if (!authorityTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.SetPositionAndRotation(authorityTransform.position, authorityTransform.rotation);
        }
    }

    /// <summary>Sends the projectile's place to clients in the game; the host has none to send to.</summary>
    public partial class ProjectileNetworkTransform : MonoBehaviour
    {
    }
}
