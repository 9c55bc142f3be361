// Stand-in for RoR2's CharacterBody and its On.RoR2.CharacterBody.RecalculateStats hook: plain C#, no
// game here. Stats are base + (level - 1) * level growth, then buffs (Entangle roots, Slow50 halves
// speed); RecalculateStats runs them through the hook chain. Timed buffs run down each fixed step.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor = Color.clear;
        public Texture portraitIcon;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public Transform aimOriginTransform;
        public bool hideCrosshair;
        public HurtBox mainHurtBox;

        public float baseMaxHealth = 100f;
        public float levelMaxHealth = 30f;
        public float baseRegen = 1f;
        public float levelRegen = 0.2f;
        public float baseMaxShield;
        public float baseMoveSpeed = 7f;
        public float baseJumpPower = 15f;
        public int baseJumpCount = 1;
        public float baseDamage = 12f;
        public float levelDamage = 2.4f;
        public float baseAttackSpeed = 1f;
        public float baseCrit;
        public float baseArmor;

        [System.NonSerialized] private float levelValue = 1f;
        [System.NonSerialized] private bool statsComputed;
        [System.NonSerialized] private float aimTimer;
        [System.NonSerialized] private readonly List<int> buffCounts = new List<int>();
        [System.NonSerialized] private readonly List<KeyValuePair<BuffDef, float>> timedBuffs = new List<KeyValuePair<BuffDef, float>>();

        /// <summary>Setting the level recomputes the stats.</summary>
        public float level
        {
            get => levelValue;
            set
            {
                levelValue = value;
                RecalculateStats();
            }
        }

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float maxShield { get; set; }
        public float moveSpeed { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float armor { get; set; }

        public bool shouldAim => aimTimer > 0f;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        /// <summary>The radius of the body's own collider (1 without one).</summary>
        public float radius
        {
            get
            {
                var capsule = GetComponent<CapsuleCollider>();
                if (capsule) return capsule.radius;
                var sphere = GetComponent<SphereCollider>();
                return sphere ? sphere.radius : 1f;
            }
        }

        /// <summary>
        /// In this stub this is always the body's own position. RoR2 takes the position of the
        /// body's coreTransform when one is set.
        /// </summary>
        public Vector3 corePosition => transform.position;

        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position;

        /// <summary>The bottom of the body's capsule.</summary>
        public Vector3 footPosition
        {
            get
            {
                var capsule = GetComponent<CapsuleCollider>();
                return capsule ? transform.TransformPoint(capsule.center - Vector3.up * (capsule.height * 0.5f)) : transform.position;
            }
        }

        private void Awake() => RecalculateStats();

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var timed = timedBuffs[i];
                float left = timed.Value - dt;
                if (left > 0f)
                {
                    timedBuffs[i] = new KeyValuePair<BuffDef, float>(timed.Key, left);
                    continue;
                }
                timedBuffs.RemoveAt(i);
                RemoveBuff(timed.Key);
            }
        }

        public void SetAimTimer(float duration) => aimTimer = duration;

        /// <summary>Widens the crosshair; the stand-in has no crosshair to widen.</summary>
        public void AddSpreadBloom(float value) { }

        public bool RollCrit() => Util.CheckRoll(crit);

        /// <summary>The indices of the buffs the body has now.</summary>
        public BuffIndex[] activeBuffsList
        {
            get
            {
                var list = new List<BuffIndex>();
                for (int i = 0; i < buffCounts.Count; i++)
                {
                    if (buffCounts[i] > 0) list.Add((BuffIndex)i);
                }
                return list.ToArray();
            }
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None) return 0;
            int i = (int)buffDef.buffIndex;
            return i < buffCounts.Count ? buffCounts[i] : 0;
        }

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef) => SetBuffCount(buffDef, GetBuffCount(buffDef) + 1);

        public void RemoveBuff(BuffDef buffDef) => SetBuffCount(buffDef, Mathf.Max(0, GetBuffCount(buffDef) - 1));

        /// <summary>A buff that ends after duration seconds; a non-stacking buff already timed only
        /// gets the longer of the two timers. A buff the catalog has not indexed is ignored.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None) return;
            if (!buffDef.canStack)
            {
                int i = timedBuffs.FindIndex(t => t.Key == buffDef);
                if (i >= 0)
                {
                    timedBuffs[i] = new KeyValuePair<BuffDef, float>(buffDef, Mathf.Max(timedBuffs[i].Value, duration));
                    return;
                }
                if (HasBuff(buffDef)) return;
            }
            timedBuffs.Add(new KeyValuePair<BuffDef, float>(buffDef, duration));
            AddBuff(buffDef);
        }

        private void SetBuffCount(BuffDef buffDef, int count)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None) return;
            int i = (int)buffDef.buffIndex;
            while (buffCounts.Count <= i) buffCounts.Add(0);
            if (!buffDef.canStack) count = Mathf.Min(count, 1);
            if (buffCounts[i] == count) return;
            buffCounts[i] = count;
            RecalculateStats();
        }

        /// <summary>Recomputes the stats through the On.RoR2.CharacterBody.RecalculateStats hooks;
        /// health and shield follow a rise of their maximum (full on the first computation).</summary>
        public void RecalculateStats()
        {
            float oldMaxHealth = maxHealth, oldMaxShield = maxShield;
            On.RoR2.CharacterBody.Chain(ComputeStats)(this);
            var health = healthComponent;
            if (health) health.FollowMaxima(statsComputed ? oldMaxHealth : 0f, statsComputed ? oldMaxShield : 0f, !statsComputed);
            statsComputed = true;
        }

        /// <summary>The game's own computation, the innermost orig of the hook chain.</summary>
        private static void ComputeStats(CharacterBody self)
        {
            // Only the base stats, level growth and the two buffs count in this stub. RoR2's
            // RecalculateStats also applies the body's inventory items and many other buffs.
            float growth = self.levelValue - 1f;
            self.maxHealth = self.baseMaxHealth + self.levelMaxHealth * growth;
            self.regen = self.baseRegen + self.levelRegen * growth;
            self.maxShield = self.baseMaxShield;
            self.damage = self.baseDamage + self.levelDamage * growth;
            self.armor = self.baseArmor;
            self.attackSpeed = self.baseAttackSpeed;
            self.crit = self.baseCrit;
            self.moveSpeed = self.baseMoveSpeed;
            self.jumpPower = self.baseJumpPower;
            self.maxJumpCount = self.baseJumpCount;
            if (self.HasBuff(RoR2Content.Buffs.Slow50)) self.moveSpeed *= 0.5f;
            if (self.HasBuff(RoR2Content.Buffs.Entangle))
            {
                self.moveSpeed = 0f;
                self.jumpPower = 0f;
            }
        }
    }
}

namespace On.RoR2
{
    /// <summary>The MonoMod hook events of RoR2.CharacterBody: a handler gets orig and self; the last
    /// one added runs first and calls orig to run the ones before it and the game's own code.</summary>
    public static partial class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);

        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        private static readonly System.Collections.Generic.List<hook_RecalculateStats> recalculateStatsHooks = new System.Collections.Generic.List<hook_RecalculateStats>();

        public static event hook_RecalculateStats RecalculateStats
        {
            add => recalculateStatsHooks.Add(value);
            remove => recalculateStatsHooks.Remove(value);
        }

        internal static orig_RecalculateStats Chain(orig_RecalculateStats orig)
        {
            foreach (var hook in recalculateStatsHooks.ToArray())
            {
                var inner = orig;
                orig = self => hook(inner, self);
            }
            return orig;
        }
    }
}
