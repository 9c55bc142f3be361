// Stand-in for R2API's ContentAddition, LanguageAPI and PrefabAPI: plain C#, no R2API here.
// Content goes into the stand-in game's registry (RoR2.ContentManagement.ContentManager), strings
// into RoR2.Language, and prefab clones are made out of the scene.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static partial class ContentAddition
    {
        private static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }

        public static bool AddBody(GameObject bodyPrefab) => bodyPrefab && bodyPrefab.GetComponent<CharacterBody>() && Add(ContentManager.bodyPrefabs, bodyPrefab);
        public static bool AddMaster(GameObject masterPrefab) => masterPrefab && masterPrefab.GetComponent<CharacterMaster>() && Add(ContentManager.masterPrefabs, masterPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(ContentManager.survivorDefs, survivorDef);
        public static bool AddSkillDef(SkillDef skillDef) => Add(ContentManager.skillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(ContentManager.skillFamilies, skillFamily);
        public static bool AddBuffDef(BuffDef buffDef) => Add(ContentManager.buffDefs, buffDef);
        public static bool AddProjectile(GameObject projectilePrefab) => projectilePrefab && Add(ContentManager.projectilePrefabs, projectilePrefab);
        public static bool AddEffect(GameObject effectPrefab) => effectPrefab && Add(ContentManager.effectPrefabs, effectPrefab);

        public static SerializableEntityStateType AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = typeof(EntityState).IsAssignableFrom(entityStateType) && !entityStateType.IsAbstract && Add(ContentManager.entityStateTypes, entityStateType);
            return new SerializableEntityStateType(entityStateType);
        }
    }

    public static partial class LanguageAPI
    {
        public static void Add(string key, string value) => Language.english[key] = value;
    }

    public static partial class PrefabAPI
    {
        /// <summary>A copy of the object that is a prefab: not in the scene, no callbacks run.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = Cloner.CloneHierarchy(g, false, out _);
            clone.name = nameToSet;
            return clone;
        }
    }
}
