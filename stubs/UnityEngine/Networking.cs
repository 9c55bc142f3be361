// Stand-in for UnityEngine.Networking's NetworkServer and NetworkIdentity: plain C#, no network here.
// The host is always the server; a NetworkIdentity is a plain component with an id of its own.
namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        public static bool active => true;
    }

    public partial struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) => Value = value;

        public uint Value { get; }
    }

    public partial class NetworkIdentity : MonoBehaviour
    {
        private static uint lastId;

        [System.NonSerialized] private uint id;

        /// <summary>Unique per object, given at first use (never 0).</summary>
        public NetworkInstanceId netId => new NetworkInstanceId(id != 0 ? id : id = ++lastId);
    }
}
