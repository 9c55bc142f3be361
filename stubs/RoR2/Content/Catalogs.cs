// Stand-in for RoR2's BodyCatalog, BodyIndex, SurvivorCatalog, ProjectileCatalog, EffectCatalog,
// SurvivorDef and UnlockableDef:
// plain C#, no game here. The catalogs keep registered content in plain lists, in the order it was
// added; a body's index is its place in the body list.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public static partial class BodyCatalog
    {
        private static readonly List<GameObject> bodyPrefabs = new List<GameObject>();

        /// <summary>The game's own bodies (those under Prefabs/CharacterBodies/) come first, as in the game.</summary>
        static BodyCatalog()
        {
            foreach (var path in LegacyResourcesAPI.table.Keys.Where(k => k.StartsWith("Prefabs/CharacterBodies/")).ToList())
            {
                Register(LegacyResourcesAPI.Load<GameObject>(path));
            }
        }

        /// <summary>Adds a body prefab (one with a CharacterBody); false when invalid or already there.</summary>
        internal static bool Register(GameObject bodyPrefab) => bodyPrefab && bodyPrefab.GetComponent<CharacterBody>() && Catalogs.Add(bodyPrefabs, bodyPrefab);

        /// <summary>Index of the registered body prefab of that name, None when there is none.</summary>
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyPrefabs.FindIndex(b => b && b.name == bodyName);

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => bodyIndex >= 0 && (int)bodyIndex < bodyPrefabs.Count ? bodyPrefabs[(int)bodyIndex] : null;
    }

    public static partial class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();

        public static IReadOnlyList<SurvivorDef> allSurvivorDefs => survivorDefs;

        internal static bool Register(SurvivorDef survivorDef) => survivorDef && Catalogs.Add(survivorDefs, survivorDef);
    }

    public static partial class ProjectileCatalog
    {
        private static readonly List<GameObject> projectilePrefabs = new List<GameObject>();

        public static IReadOnlyList<GameObject> allProjectilePrefabs => projectilePrefabs;

        internal static bool Register(GameObject projectilePrefab) => projectilePrefab && Catalogs.Add(projectilePrefabs, projectilePrefab);
    }

    public static partial class EffectCatalog
    {
        private static readonly List<GameObject> effectPrefabs = new List<GameObject>();

        internal static bool Register(GameObject effectPrefab) => effectPrefab && Catalogs.Add(effectPrefabs, effectPrefab);
    }

    internal static class Catalogs
    {
        /// <summary>Appends item unless the list holds it already.</summary>
        internal static bool Add<T>(List<T> list, T item)
        {
            if (list.Contains(item)) return false;
            list.Add(item);
            return true;
        }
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
