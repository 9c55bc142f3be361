/*
 * Sets up a body prefab's skills: it clears the skills from the clone, adds one GenericSkill per
 * slot with a new empty SkillFamily wired into the SkillLocator, then appends SkillDef variants to
 * that family. For each slot, CreateGenericSkillWithSkillFamily must run before the matching
 * Add…Skills call, because that call reaches the family through the locator's slot field.
 * CreateSkillDef copies every field of a SkillDefInfo onto a new SkillDef and passes it to
 * Content.AddSkillDef.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace LuxMod.Modules
{
    public static class Skills
    {
        // Removes the skills the cloned body came with.
        public static void ClearGenericSkills(GameObject targetPrefab)
        {
            foreach (GenericSkill skill in targetPrefab.GetComponents<GenericSkill>())
            {
                Object.DestroyImmediate(skill);
            }
        }

        // The skill sits on the body root, where the skill defs look for the body's components.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // The slot enum is joined by name; for example, a prefab named LuxBody and
            // SkillSlot.Primary give LuxBodyPrimaryFamily.
            family.name = targetPrefab.name + skillSlot + "Family";
            family.variants = new SkillFamily.Variant[0];
            // The backing field is set directly on the new skill.
            skill._skillFamily = family;
            Content.AddSkillFamily(family);

            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            // A slot other than these four still gets its GenericSkill and family, but the locator
            // is left unchanged, so no Add…Skills method can reach that family.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        private static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // Each def is appended after any variants already present, so repeated calls add
                // to the family rather than replace it, and variant order follows call order.
                System.Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef };
            }
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// The type parameter lets callers build subclasses of SkillDef from the same info;
        /// CreateSkillDef uses plain SkillDef.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            // The Unity object name is set to the skill name as well, so the asset is named after
            // the skill.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            // The array is assigned rather than copied, so the def and the info share it.
            skillDef.keywordTokens = skillDefInfo.keywordTokens;

            // Every def made here is passed to Content.AddSkillDef before it is returned.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// What a skill def is made from; fields not set keep the defaults below.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// An empty array rather than null, so a def built without keywords gets no null
        /// keywordTokens.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        /// <summary>
        /// With these defaults the skill holds one charge, regains one per recharge, and uses one
        /// per activation.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        /// <summary>
        /// fullRestockOnAssign, isCombatSkill and cancelSprintingOnActivation are the fields that
        /// default to true.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool mustKeyPress;
        public bool beginSkillCooldownOnSkillEnd;

        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        /// <summary>
        /// Left empty so that callers can fill the fields with an object initializer.
        /// </summary>
        public SkillDefInfo()
        {
        }

        // An agile skill can be used while sprinting: it keeps the sprint and gets the Agile
        // keyword.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // When agile is false, sprinting is cancelled on activation and keywordTokens stays
            // the empty array from its initializer.
            cancelSprintingOnActivation = !agile;
            if (agile)
            {
                keywordTokens = new string[] { "KEYWORD_AGILE" };
            }
        }
    }
}
