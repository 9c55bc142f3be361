using System;
using JetBrains.Annotations;
using LuxMod.Survivors.Lux.SkillStates;
using Object = UnityEngine.Object;

namespace LuxMod.Survivors.Lux.Components
{
    /// <summary>
    /// Secondary skill: the first press summons the singularity; while one is up the same skill becomes
    /// the detonation trigger. The skill shows ready on that second press regardless of its cooldown.
    /// </summary>
    public class LuxLucentSingularitySkillDef : RoR2.Skills.SkillDef
    {
        /// <summary>Per-slot state: which Lucent Singularity tracker this skill watches.</summary>
        private class InstanceData : BaseSkillInstanceData
        {
            public LuxSingularityTracker tracker;
        }

        public override BaseSkillInstanceData OnAssigned([NotNull] RoR2.GenericSkill skillSlot)
        {
            // The tracker is looked up once, when the skill is assigned. If the body has no
            // LuxSingularityTracker, the skill behaves like a plain SkillDef.
            return new InstanceData { tracker = skillSlot.GetComponent<LuxSingularityTracker>() };
        }

        private static bool HasActiveSingularity(RoR2.GenericSkill skillSlot)
        {
            var data = skillSlot.skillInstanceData as InstanceData;
            // Unity's null check also treats a destroyed tracker as absent.
            return data != null && data.tracker && data.tracker.HasActiveSingularity;
        }

        public override bool IsReady([NotNull] RoR2.GenericSkill skillSlot)
        {
            // While a singularity is up, the skill reports ready even with no stock or an
            // unfinished cooldown.
            return HasActiveSingularity(skillSlot) || base.IsReady(skillSlot);
        }

        public override bool CanExecute([NotNull] RoR2.GenericSkill skillSlot)
        {
            if (!HasActiveSingularity(skillSlot))
            {
                return base.CanExecute(skillSlot);
            }

            // While a singularity is up, the skill only needs to be able to interrupt into the detonate state.
            var stateMachine = skillSlot.stateMachine;
            return stateMachine && !stateMachine.HasPendingState() && stateMachine.CanInterruptState(interruptPriority);
        }

        public override void OnExecute([NotNull] RoR2.GenericSkill skillSlot)
        {
            if (HasActiveSingularity(skillSlot))
            {
                // base.OnExecute is skipped here, so the detonate press spends no stock and does
                // not enter the skill's normal activation state.
                skillSlot.stateMachine.SetInterruptState(new LucentSingularityDetonate(), interruptPriority);
            }
            else
            {
                base.OnExecute(skillSlot);
            }
        }
    }
}
