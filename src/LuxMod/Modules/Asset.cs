/*
 * Loads the mod's own asset bundles from its install folder and prefabs from the game's legacy
 * resources, then prepares them for use. Effect prefabs get a lifetime and an EffectComponent and
 * are registered with Content. Projectile clones are network-registered only, leaving projectile
 * registration to their callers. Ghost prefabs get a ProjectileGhostController when they lack one.
 */
using RoR2;
using RoR2.Projectile;
using System.IO;
using UnityEngine;

namespace LuxMod.Modules
{
    public static class Asset
    {
        // Bundles ship in AssetBundles/ next to the plug-in's dll.
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            // The path is built from the running plug-in's dll location, so LuxPlugin.instance
            // must already be set when this is called.
            string path = Path.Combine(Path.GetDirectoryName(LuxPlugin.instance.Info.Location), "AssetBundles", bundleName);
            AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
            // A failed load is only logged. Null is returned, so the caller's next LoadAsset call
            // on it will throw.
            if (assetBundle == null)
            {
                Debug.LogError("Failed to load asset bundle " + path);
            }
            return assetBundle;
        }

        public static GameObject LoadCrosshair(string crosshairName)
        {
            // The name is expanded into a resource path; "Standard" loads
            // "Prefabs/Crosshair/StandardCrosshair".
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }

        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToReferencedTransform)
        {
            // This overload uses an empty sound name.
            return LoadEffect(assetBundle, resourceName, "", parentToReferencedTransform);
        }

        // The effect destroys itself after a while and plays its sound when spawned; it is
        // registered so EffectManager can spawn it.
        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName, bool parentToReferencedTransform)
        {
            GameObject newEffect = assetBundle.LoadAsset<GameObject>(resourceName);

            // The spawned effect is destroyed after 12 seconds.
            newEffect.AddComponent<DestroyOnTimer>().duration = 12f;

            EffectComponent effect = newEffect.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = parentToReferencedTransform;
            // The effect is placed at the referenced transform; whether it also follows that
            // transform is set by parentToReferencedTransform.
            effect.positionAtReferencedTransform = true;
            effect.soundName = soundName;

            Content.AddEffectDef(newEffect);
            return newEffect;
        }

        // The clone is network-registered but not added as a projectile: the callers add it once
        // they have changed it.
        public static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName)
        {
            // The third argument asks PrefabAPI to register the clone for networking.
            return R2API.PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName), newPrefabName, true);
        }

        public static GameObject CreateProjectileGhostPrefab(AssetBundle assetBundle, string ghostName)
        {
            GameObject ghostPrefab = assetBundle.LoadAsset<GameObject>(ghostName);
            // The controller is added only when missing, so a ghost that already has one keeps it
            // rather than getting a second.
            if (!ghostPrefab.GetComponent<ProjectileGhostController>())
            {
                ghostPrefab.AddComponent<ProjectileGhostController>();
            }
            return ghostPrefab;
        }
    }
}
