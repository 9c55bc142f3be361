// Stand-in for RoR2's GenericSkill and SkillLocator: plain C#, no game here. A GenericSkill is one
// skill slot on a body: it takes its family's default SkillDef when it wakes, finds the state machine
// the def names, keeps stock and recharges it each fixed step, and fires through the def.
using System;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public partial class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;

        public SkillFamily skillFamily => _skillFamily;

        public SkillDef skillDef { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public int stock { get; set; }
        public float rechargeStopwatch { get; set; }

        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;

        private void Awake()
        {
            if (_skillFamily) AssignSkill(_skillFamily.defaultSkillDef);
        }

        private void OnDestroy() => AssignSkill(null);

        private void AssignSkill(SkillDef newSkillDef)
        {
            if (skillDef) skillDef.OnUnassigned(this);
            skillInstanceData = null;
            skillDef = newSkillDef;
            if (!skillDef) return;
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            skillInstanceData = skillDef.OnAssigned(this);
            rechargeStopwatch = 0f;
            stock = skillDef.fullRestockOnAssign ? maxStock : Math.Min(stock, maxStock);
        }

        /// <summary>Below max stock the stopwatch runs (with beginSkillCooldownOnSkillEnd, not while
        /// the activation state is still running); each full interval gives rechargeStock back.</summary>
        private void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            if (skillDef.beginSkillCooldownOnSkillEnd && stateMachine && stateMachine.state?.GetType() == skillDef.activationState.stateType) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch -= skillDef.baseRechargeInterval;
            stock = Math.Min(stock + skillDef.rechargeStock, maxStock);
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        /// <summary>Fires the skill when it can; true when it fired.</summary>
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public partial struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }
    }
}
