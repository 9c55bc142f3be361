// Stand-in for RoR2's HealthComponent, DamageInfo, DamageReport, the damage enums and structs,
// GlobalEventManager and CharacterDeathBehavior: plain C#, no game here. Damage is doubled by a crit,
// reduced by armor, taken from barrier, then shield, then health; each hit is reported to
// onServerDamageDealt, and a body brought to 0 health dies through its death state.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class HealthComponent : MonoBehaviour
    {
        public float health;
        public float shield;
        public float barrier;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float fullBarrier => fullCombinedHealth;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        /// <summary>Called after the body's stats change: full at the first computation, else health
        /// and shield rise with their maximum.</summary>
        internal void FollowMaxima(float oldMaxHealth, float oldMaxShield, bool first)
        {
            if (first)
            {
                health = fullHealth;
                shield = fullShield;
                return;
            }
            if (!alive) return;
            health = Mathf.Min(health + Mathf.Max(0f, fullHealth - oldMaxHealth), fullHealth);
            shield = Mathf.Min(shield + Mathf.Max(0f, fullShield - oldMaxShield), fullShield);
        }

        /// <summary>Regeneration, and barrier decaying by a thirtieth of its maximum each second.</summary>
        private void FixedUpdate()
        {
            if (!alive) return;
            float dt = Time.fixedDeltaTime;
            var b = body;
            if (b && b.regen > 0f) health = Mathf.Min(health + b.regen * dt, fullHealth);
            if (barrier > 0f) barrier = Mathf.Max(0f, barrier - fullBarrier / 30f * dt);
        }

        public void AddBarrier(float value)
        {
            if (!alive) return;
            barrier = Mathf.Min(barrier + value, fullBarrier);
        }

        public void AddBarrierAuthority(float value) => AddBarrier(value);

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || damageInfo == null) return;
            float damage = damageInfo.damage;
            if (damageInfo.crit) damage *= 2f;
            float armor = body ? body.armor : 0f;
            damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            damage = Mathf.Max(0f, damage);

            float rest = damage;
            float fromBarrier = Mathf.Min(rest, barrier);
            barrier -= fromBarrier;
            rest -= fromBarrier;
            float fromShield = Mathf.Min(rest, shield);
            shield -= fromShield;
            rest -= fromShield;
            health = Mathf.Max(0f, health - rest);

            GlobalEventManager.ServerDamageDealt(new DamageReport(damageInfo, this));
            if (!alive)
            {
                var death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
                else Destroy(gameObject);
            }
        }
    }

    public partial class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 force;
        public Vector3 position;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public partial class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly CharacterBody attackerBody;
        public readonly CharacterBody victimBody;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            victimBody = victim ? victim.body : null;
        }
    }

    /// <summary>The plain damage type; the stand-in knows no special damage.</summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0
    }

    /// <summary>Which skill slot (if any) a hit came from.</summary>
    [Flags]
    public enum DamageSource
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    [Serializable]
    public partial struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageSource.NoneSpecified);
    }

    public enum DamageColorIndex
    {
        Default,
        WeakPoint
    }

    /// <summary>Which item procs a hit already went through; the stand-in has no items.</summary>
    [Serializable]
    public partial struct ProcChainMask
    {
    }

    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf
    }

    public partial class GlobalEventManager
    {
        public static readonly GlobalEventManager instance = new GlobalEventManager();

        /// <summary>Every hit a HealthComponent takes, after it is applied.</summary>
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);

        /// <summary>On-hit item effects; the stand-in has no items, so there is nothing to run.</summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }

        /// <summary>On-hit effects for any hit; none without items.</summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        /// <summary>The death state goes on the death machine; the idle machines go idle.</summary>
        public void OnDeath()
        {
            if (!deathStateMachine)
            {
                Destroy(gameObject);
                return;
            }
            deathStateMachine.SetNextState(EntityStateCatalog.InstantiateState(deathState));
            foreach (var machine in idleStateMachine)
            {
                if (machine) machine.SetNextState(new Idle());
            }
        }
    }
}
