// Stand-in for R2API's ContentAddition, LanguageAPI and PrefabAPI: plain C#, no R2API here.
// Content goes into the stand-in game's catalogs, strings into RoR2.Language, and prefab clones
// are made out of the scene.
using System;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    /// <summary>Each Add returns false when the content is invalid or was added before.</summary>
    public static partial class ContentAddition
    {
        public static bool AddBody(GameObject bodyPrefab) => BodyCatalog.Register(bodyPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => SurvivorCatalog.Register(survivorDef);
        public static bool AddProjectile(GameObject projectilePrefab) => ProjectileCatalog.Register(projectilePrefab);
        public static bool AddEffect(GameObject effectPrefab) => EffectCatalog.Register(effectPrefab);
        public static bool AddBuffDef(BuffDef buffDef) => BuffCatalog.Register(buffDef);

        public static bool AddMaster(GameObject masterPrefab)
        {
            bool added = masterPrefab && masterPrefab.GetComponent<CharacterMaster>() && !MasterCatalog.allMasters.Any(m => m.gameObject == masterPrefab);
            MasterCatalog.Register(masterPrefab);
            return added;
        }

        public static bool AddSkillDef(SkillDef skillDef)
        {
            bool added = skillDef && !SkillCatalog.allSkillDefs.Contains(skillDef);
            SkillCatalog.Register(skillDef);
            return added;
        }

        public static bool AddSkillFamily(SkillFamily skillFamily)
        {
            bool added = skillFamily && !SkillCatalog.allSkillFamilies.Contains(skillFamily);
            SkillCatalog.Register(skillFamily);
            return added;
        }

        public static SerializableEntityStateType AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = EntityStateCatalog.Register(entityStateType);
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

namespace R2API.Networking.Interfaces
{
    /// <summary>R2API's networked message. The mod only imports this namespace (the host is always
    /// the server, so nothing is sent); the type makes the namespace exist.</summary>
    public partial interface INetMessage
    {
    }
}
