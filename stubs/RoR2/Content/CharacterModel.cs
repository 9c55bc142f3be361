// Stand-in for RoR2's CharacterModel, ItemDisplayRuleSet and ChildLocator: plain C#, no game here.
// CharacterModel gives its renderers their default materials; ChildLocator finds a model's
// children by name.
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public partial struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
        }

        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();

        private void Start() => ApplyRendererInfos(baseRendererInfos);

        /// <summary>Puts each renderer's default material and shadow mode on it.</summary>
        internal static void ApplyRendererInfos(RendererInfo[] rendererInfos)
        {
            foreach (var info in rendererInfos)
            {
                if (!info.renderer) continue;
                info.renderer.sharedMaterial = info.defaultMaterial;
                info.renderer.shadowCastingMode = info.defaultShadowCastingMode;
            }
        }
    }

    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        /// <summary>The display rules of one item; Lux's rule set has none yet.</summary>
        [Serializable]
        public partial struct KeyAssetRuleGroup
        {
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = Array.Empty<KeyAssetRuleGroup>();
    }
}

public partial class ChildLocator : MonoBehaviour
{
    [Serializable]
    public partial struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

    public Transform FindChild(string childName)
    {
        int i = Array.FindIndex(transformPairs, p => p.name == childName);
        return i < 0 ? null : transformPairs[i].transform;
    }

    public T FindChildComponent<T>(string childName)
    {
        var child = FindChild(childName);
        return child ? child.GetComponent<T>() : default;
    }
}
