// Stand-in for RoR2's CharacterMaster, MasterCatalog, LocalUserManager and LocalUser: plain C#, no
// game here. A master spawns its body from bodyPrefab on its team and keeps the link both ways; the
// catalog finds master prefabs by name; the one local user is the host's player.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;

        [System.NonSerialized] private CharacterBody body;

        /// <summary>Instantiates bodyPrefab at the point, links it to this master and puts it on
        /// this master's team.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var bodyObject = Instantiate(bodyPrefab, position, rotation);
            body = bodyObject.GetComponent<CharacterBody>();
            var team = bodyObject.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            return body;
        }

        public CharacterBody GetBody() => body;
    }

    public static partial class MasterCatalog
    {
        private static readonly List<GameObject> masterPrefabs = new List<GameObject>();

        public static IEnumerable<CharacterMaster> allMasters
        {
            get
            {
                foreach (var prefab in masterPrefabs) yield return prefab.GetComponent<CharacterMaster>();
            }
        }

        public static void Register(GameObject masterPrefab)
        {
            if (masterPrefab && masterPrefab.GetComponent<CharacterMaster>() && !masterPrefabs.Contains(masterPrefab)) masterPrefabs.Add(masterPrefab);
        }

        /// <summary>The registered master prefab with that name, or null.</summary>
        public static GameObject FindMasterPrefab(string name) => masterPrefabs.Find(m => m && m.name == name);
    }

    /// <summary>A player on this machine: the body it controls and whether a menu has the focus.</summary>
    public partial class LocalUser
    {
        public CharacterBody cachedBody { get; set; }
        public bool isUIFocused { get; set; }
    }

    public static partial class LocalUserManager
    {
        private static readonly List<LocalUser> localUsers = new List<LocalUser> { new LocalUser() };

        /// <summary>The host's player; its body is set by the host.</summary>
        public static LocalUser GetFirstLocalUser() => localUsers[0];

        public static ReadOnlyCollection<LocalUser> readOnlyLocalUsersList { get; } = localUsers.AsReadOnly();
    }
}
