/*
 * Secondary cast state that uses the same timing as the other casts, firing once at 35% of the
 * attack-speed-scaled duration. The cast sounds play on every instance, but the early return in
 * Fire leaves projectile spawning to the authority, so it is spawned only once. Its damage is
 * tagged as secondary, and the state returns to main when the duration runs out.
 */
using EntityStates;
using LuxMod.Survivors.Lux.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace LuxMod.Survivors.Lux.SkillStates
{
    public class LucentSingularity : BaseSkillState
    {
		public static float BaseDuration = LuxStaticValues.lucentSingularityBaseDuration;
		public static float FireTimeFraction = 0.35f;


        private float duration;
        private float fireTime;
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // With attack speed 1.5 and a BaseDuration of 0.9, duration is 0.6s and the shot
            // leaves at 0.35 × 0.6 = 0.21s.
            duration = BaseDuration / attackSpeedStat;
            fireTime = FireTimeFraction * duration;
            characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Override", "Spell3", "Spell3.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // hasFired is set first thing in Fire, so the early return below still counts as
            // having fired.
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
            Util.PlaySound("Play_Lux_sfx_LightStrikeKugel_OnCast", base.gameObject);
            Util.PlaySound("Play_Lux_vo_Spell3DECast", base.gameObject);

            // Non-authority instances stop here after the sounds; unlike the other casts, no local
            // cast effect is spawned.
            if (!isAuthority)
            {
                return;
            }

            Ray aimRay = GetAimRay();
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = LuxAssets.lucentSingularityProjectilePrefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                owner = base.gameObject,
                damage = LuxStaticValues.lucentSingularityDamageCoefficient * damageStat,
                force = LuxStaticValues.lucentSingularityForce,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                damageTypeOverride = DamageTypeCombo.GenericSecondary
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
