// Stand-in for RoR2's RoR2.Skills.SkillDef, SkillFamily and SkillCatalog and RoR2.SkillSlot: plain
// C#, no game here. A SkillDef says when a skill slot may fire (stock, state machine priority) and
// what firing does (spend stock, start the activation state); a family lists a slot's variants.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }
}

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        /// <summary>Per-slot data a skill keeps while assigned (OnAssigned makes it).</summary>
        public partial class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual void OnUnassigned(GenericSkill skillSlot) { }

        /// <summary>Enough stock to fire.</summary>
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        /// <summary>Ready, and the activation machine has no pending state and can be interrupted
        /// at this skill's priority.</summary>
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            var machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        /// <summary>Starts the activation state on the slot's machine and spends stockToConsume;
        /// the recharge runs while the slot is below its max stock.</summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(EntityStateCatalog.InstantiateState(activationState), interruptPriority);
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }
    }

    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public partial struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }

    public static partial class SkillCatalog
    {
        private static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        private static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();

        public static IEnumerable<SkillDef> allSkillDefs => skillDefs;
        public static IEnumerable<SkillFamily> allSkillFamilies => skillFamilies;

        public static void Register(SkillDef skillDef)
        {
            if (skillDef && !skillDefs.Contains(skillDef)) skillDefs.Add(skillDef);
        }

        public static void Register(SkillFamily skillFamily)
        {
            if (skillFamily && !skillFamilies.Contains(skillFamily)) skillFamilies.Add(skillFamily);
        }
    }
}
