/*
 * Primary cast state: plays the Spell1 gesture and, once a fixed fraction of the
 * attack-speed-scaled duration has passed, fires a single projectile along the aim ray, then
 * returns to the main state when the duration ends. Fire runs on every instance of the state,
 * where it plays the cast sound and muzzle effect locally; only the authority adds spread bloom
 * and spawns the projectile, tagged as primary damage.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace LuxMod.Survivors.Lux.SkillStates
{
    public class LightBinding : BaseSkillState
    {
		public static float BaseDuration = LuxStaticValues.lightBindingBaseDuration;
		public static float FireTimeFraction = 0.3f;
		public static string MuzzleName = "Muzzle";


        private float duration;
        private float fireTime;
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed shortens the whole cast: with a BaseDuration of 1 and attack speed 2,
            // duration is 0.5s and fireTime is 0.3 × 0.5 = 0.15s.
            duration = BaseDuration / attackSpeedStat;
            fireTime = FireTimeFraction * duration;
            characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Override", "Spell1", "Spell1.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // fixedAge stays past fireTime on every later tick, so hasFired is what keeps Fire to
            // a single call.
            if (!hasFired && fixedAge >= fireTime)
            {
                Fire();
            }

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            hasFired = true;
            Ray aimRay = GetAimRay();

            Util.PlaySound("Play_Lux_sfx_LightBinding_OnCast", base.gameObject);
            if (LuxAssets.lightBindingCastEffect)
            {
                // The effect spawns at the muzzle if the model has one, otherwise at the aim ray
                // origin; transmit false means each instance spawns its own copy.
                Transform muzzle = FindModelChild(MuzzleName);
                EffectManager.SpawnEffect(LuxAssets.lightBindingCastEffect, new EffectData
                {
                    origin = muzzle ? muzzle.position : aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction)
                }, false);
            }

            if (isAuthority)
            {
                characterBody.AddSpreadBloom(0.4f);
                // The projectile starts at the aim ray origin, not at the muzzle, so it flies
                // exactly where the player aims.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = LuxAssets.lightBindingProjectilePrefab,
                    position = aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = base.gameObject,
                    damage = LuxStaticValues.lightBindingDamageCoefficient * damageStat,
                    force = LuxStaticValues.lightBindingForce,
                    crit = RollCrit(),
                    damageColorIndex = DamageColorIndex.Default,
                    damageTypeOverride = DamageTypeCombo.GenericPrimary
                });
            }
        }

        /// <summary>
        /// PrioritySkill keeps lower-priority states from cutting the cast short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
	}
}
