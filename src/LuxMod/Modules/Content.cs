/*
 * Forwards each kind of mod content to R2API's ContentAddition, one method per kind. Only
 * CreateAndAddBuff builds its content first: it fills in a new BuffDef and then registers it. The
 * internal methods serve callers within this assembly, such as SurvivorBase and Asset.
 */
using R2API;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;

namespace LuxMod.Modules
{
    /// <summary>
    /// Registers the mod's content with the game through R2API's ContentAddition.
    /// </summary>
    public static class Content
    {
        public static void AddEntityState(Type entityState)
        {
            // The out value telling whether the state was added is discarded.
            ContentAddition.AddEntityState(entityState, out _);
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            // Every field is set before registration, and the same BuffDef is returned so callers
            // can refer to it later.
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;

            // The definition is registered through ContentAddition before it is returned.
            ContentAddition.AddBuffDef(buffDef);
            return buffDef;
        }

        public static void AddProjectilePrefab(GameObject projectile)
        {
            ContentAddition.AddProjectile(projectile);
        }

        internal static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            ContentAddition.AddBody(bodyPrefab);
        }

        internal static void AddMasterPrefab(GameObject masterPrefab)
        {
            ContentAddition.AddMaster(masterPrefab);
        }

        internal static void AddSurvivorDef(SurvivorDef survivorDef)
        {
            ContentAddition.AddSurvivorDef(survivorDef);
        }

        internal static void AddSkillDef(SkillDef skillDef)
        {
            ContentAddition.AddSkillDef(skillDef);
        }

        internal static void AddSkillFamily(SkillFamily skillFamily)
        {
            ContentAddition.AddSkillFamily(skillFamily);
        }

        internal static void AddEffectDef(GameObject effectPrefab)
        {
            ContentAddition.AddEffect(effectPrefab);
        }
    }
}
