// Stand-in for RoR2.LegacyResourcesAPI: plain C#, no game here. It loads the game's own content
// by resource path from factories the stand-in game registers; each asset is built at its first load.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static partial class LegacyResourcesAPI
    {
        internal static readonly AssetTable table = new AssetTable();

        static LegacyResourcesAPI() => RegisterGameContent();

        /// <summary>Filled by the stand-in game's content (in a partial file of its own) with Register calls.</summary>
        static partial void RegisterGameContent();

        /// <summary>Makes path loadable; the factory runs at the first Load of that path.</summary>
        public static void Register(string path, Func<Object> factory) => table.Register(path, factory);

        /// <summary>The asset at path, null when the game has nothing there.</summary>
        public static T Load<T>(string path) where T : Object => table.Load(path) as T;
    }

    /// <summary>Assets by key, each built once by its factory at the first load.</summary>
    internal sealed class AssetTable
    {
        private readonly Dictionary<string, Func<Object>> factories = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal IEnumerable<string> Keys => factories.Keys;

        internal void Register(string key, Func<Object> factory) => factories[key] = factory;

        internal Object Load(string key)
        {
            if (key == null) return null;
            if (!loaded.TryGetValue(key, out var asset) || !asset)
            {
                asset = factories.TryGetValue(key, out var factory) ? factory() : null;
                loaded[key] = asset;
            }
            return asset;
        }
    }
}
