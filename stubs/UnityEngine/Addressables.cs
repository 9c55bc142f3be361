// Stand-in for Unity's Addressables (Addressables.LoadAssetAsync, AsyncOperationHandle,
// AssetReferenceGameObject): plain C#, no Unity here. Loads complete at once from the stand-in
// game's addressable content (RoR2/Content/GameAddressables.cs).
using RoR2;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        internal static readonly AssetTable table = new AssetTable();

        static Addressables() => RegisterGameContent();

        static partial void RegisterGameContent();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => 
            new AsyncOperationHandle<TObject>(table.Load(key as string) is TObject t ? t : default);
    }

    public partial class AssetReferenceGameObject
    {
        public string AssetGUID { get; }

        public AssetReferenceGameObject(string guid) => AssetGUID = guid;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        public TObject Result { get; }

        internal AsyncOperationHandle(TObject result) => Result = result;

        public TObject WaitForCompletion() => Result;
    }
}
