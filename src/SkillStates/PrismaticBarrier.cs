/*
 * Utility cast state with the same timed pattern: at 30% of the attack-speed-scaled duration, Fire
 * runs once. Work is split by network role: every instance plays the sounds and spawns the shield
 * effect locally, the server grants the timed speed buff, and the authority adds barrier and
 * launches a projectile that carries no damage, force or crit. The state returns to main when the
 * duration ends.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace LuxMod.Survivors.Lux.SkillStates
{
    public class PrismaticBarrier : BaseSkillState
    {
		public static float BaseDuration = LuxStaticValues.prismaticBarrierBaseDuration;
		public static float FireTimeFraction = 0.3f;


        private float duration;
        private float fireTime;
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, a BaseDuration of 1 at attack speed 2 gives 0.5s, with Fire at 0.15s.
            duration = BaseDuration / attackSpeedStat;
            fireTime = FireTimeFraction * duration;
            characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Override", "Spell2", "Spell2.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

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
            Util.PlaySound("Play_Lux_sfx_PrismaticWave_OnCast", base.gameObject);
            Util.PlaySound("Play_Lux_vo_Spell3DWCast", base.gameObject);

            if (LuxAssets.prismaticBarrierShieldEffect)
            {
                // The shield is centred on the body core, and its size comes from
                // PrismaticBarrierShieldScale for this body.
                EffectData shieldData = new EffectData
                {
                    origin = characterBody.corePosition,
                    scale = LuxAssets.PrismaticBarrierShieldScale(characterBody)
                };
                // Links the effect to this character's object, so the effect can find the
                // character it belongs to.
                shieldData.SetNetworkedObjectReference(base.gameObject);
                // Not transmitted, because Fire already runs on every instance and each one spawns
                // its own copy.
                EffectManager.SpawnEffect(LuxAssets.prismaticBarrierShieldEffect, shieldData, transmit: false);
            }

            // The speed buff is given by the server, like every timed buff.
            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(LuxBuffs.prismaticBarrierSpeedBuff, LuxConfig.prismaticBarrierSpeedDuration.Value);
            }

            if (!isAuthority)
            {
                return;
            }

            if (healthComponent)
            {
                // Barrier is a fraction of full combined health: 300 combined health with a
                // fraction of 0.2 gives 60 barrier.
                healthComponent.AddBarrierAuthority(healthComponent.fullCombinedHealth * LuxStaticValues.prismaticBarrierFraction);
            }

            Ray aimRay = GetAimRay();
            // Launched with zero damage and force and no crit, so this call adds no damage.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = LuxAssets.prismaticBarrierProjectilePrefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                owner = base.gameObject,
                damage = 0f,
                force = 0f,
                crit = false
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
	}
}
