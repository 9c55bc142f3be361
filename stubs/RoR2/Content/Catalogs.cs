// Stand-in for RoR2's content registry and the body and survivor catalogs (ContentManager,
// BodyCatalog, BodyIndex, SurvivorCatalog, SurvivorDef, UnlockableDef): plain C#, no game here.
// Registered content sits in plain static lists, in the order it was added.
using System;
using System.Collections.Generic;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public static partial class ContentManager
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<Type> entityStateTypes = new List<Type>();
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public static readonly List<GameObject> effectPrefabs = new List<GameObject>();
    }
}

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public static partial class BodyCatalog
    {
        /// <summary>Index of the registered body prefab of that name, None when there is none.</summary>
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)ContentManager.bodyPrefabs.FindIndex(b => b && b.name == bodyName);

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) =>
            bodyIndex >= 0 && (int)bodyIndex < ContentManager.bodyPrefabs.Count ? ContentManager.bodyPrefabs[(int)bodyIndex] : null;
    }

    public static partial class SurvivorCatalog
    {
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => ContentManager.survivorDefs.Find(s => s.bodyPrefab == body);
    }

    public partial class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public UnlockableDef unlockableDef;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public partial class UnlockableDef : ScriptableObject
    {
    }
}
