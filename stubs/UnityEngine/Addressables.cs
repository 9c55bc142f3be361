// Stand-in for Unity's Addressables (Addressables.LoadAssetAsync, AsyncOperationHandle,
// AssetReferenceGameObject): plain C#, no Unity here. Loads complete at once, from the stand-in
// game's addressable content registered below.
using RoR2;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        internal static readonly AssetTable table = new AssetTable();

        static Addressables()
        {
            table.Register("RoR2/Base/Titan/EntityStates.TitanMonster.ChargeMegaLaser.asset", () => EntityStateConfiguration.titanChargeMegaLaser);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(table.Load(key as string) is TObject t ? t : default);
    }

    /// <summary>An addressable prefab reference; the stand-in game loads nothing through one.</summary>
    public partial class AssetReferenceGameObject
    {
        public AssetReferenceGameObject(string guid)
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;

        internal AsyncOperationHandle(TObject result) => this.result = result;

        public TObject WaitForCompletion() => result;
    }
}
