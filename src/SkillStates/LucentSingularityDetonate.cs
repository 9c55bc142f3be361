/*
 * Brief state that sets off the character's tracked singularities: on the server it calls
 * DetonateAll on the LuxSingularityTracker of the same object, and the authority then returns to
 * the main state.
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
    public class LucentSingularityDetonate : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // Only the server detonates the projectiles; the destroy replicates out to everyone.
            if (NetworkServer.active)
            {
                LuxSingularityTracker tracker = GetComponent<LuxSingularityTracker>();
                if (tracker)
                {
                    tracker.DetonateAll();
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The 0.1s hold uses fixedAge and is not scaled by attack speed; without a tracker the
            // state does nothing but wait.
            if (isAuthority && fixedAge >= 0.1f)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
