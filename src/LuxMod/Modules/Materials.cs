/*
 * Loads a material from an asset bundle by name and puts it on the game's HGStandard shader; a
 * missing asset is logged and replaced by a new material on that shader.
 */
using RoR2;
using UnityEngine;

namespace LuxMod.Modules
{
    public static class Materials
    {
        // The game's standard shader; bundle materials are switched onto it.
        public static Shader hotpoo => LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");

        public static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Debug.LogError("Failed to load material " + materialName + " from the asset bundle");
                // The caller still gets a material here rather than null, just without any of the
                // bundle's textures or settings.
                return new Material(hotpoo);
            }
            material.shader = hotpoo;
            return material;
        }
    }
}
