// Stand-in for RoR2's SkinDef and ModelSkinController: plain C#, no game here. A skin holds
// renderer materials, object activations and mesh swaps for objects under its rootObject; Apply
// finds the same objects on a model (body or lobby display) by their path from the root.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class SkinDef : ScriptableObject
    {
        [Serializable]
        public partial struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        [Serializable]
        public partial struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();

        /// <summary>Applies the base skins, then this one, to modelObject: the model's renderer infos
        /// and materials, object activations and meshes, each object found by its path from rootObject.</summary>
        public void Apply(GameObject modelObject)
        {
            foreach (var baseSkin in baseSkins ?? Array.Empty<SkinDef>())
            {
                if (baseSkin) baseSkin.Apply(modelObject);
            }
            if (rendererInfos != null && rendererInfos.Length > 0)
            {
                var infos = new List<CharacterModel.RendererInfo>();
                foreach (var info in rendererInfos)
                {
                    var copy = info;
                    copy.renderer = Counterpart(modelObject, info.renderer ? info.renderer.transform : null)?.GetComponent<Renderer>();
                    if (copy.renderer) infos.Add(copy);
                }
                var model = modelObject.GetComponent<CharacterModel>();
                if (model) model.baseRendererInfos = infos.ToArray();
                foreach (var info in infos)
                {
                    info.renderer.sharedMaterial = info.defaultMaterial;
                    info.renderer.shadowCastingMode = info.defaultShadowCastingMode;
                }
            }
            foreach (var activation in gameObjectActivations ?? Array.Empty<GameObjectActivation>())
            {
                var target = Counterpart(modelObject, activation.gameObject ? activation.gameObject.transform : null);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
            foreach (var replacement in meshReplacements ?? Array.Empty<MeshReplacement>())
            {
                var target = Counterpart(modelObject, replacement.renderer ? replacement.renderer.transform : null);
                if (target && target.GetComponent<SkinnedMeshRenderer>() is SkinnedMeshRenderer skinned && skinned) skinned.sharedMesh = replacement.mesh;
                else if (target && target.GetComponent<MeshFilter>() is MeshFilter filter && filter) filter.sharedMesh = replacement.mesh;
            }
        }

        /// <summary>The object at the same path under modelObject as original has under rootObject.</summary>
        private Transform Counterpart(GameObject modelObject, Transform original)
        {
            if (!original) return null;
            var root = rootObject ? rootObject.transform : original.root;
            var names = new List<string>();
            for (var t = original; t != root; t = t.parent)
            {
                if (!t) return null;
                names.Insert(0, t.name);
            }
            return modelObject.transform.Find(string.Join("/", names));
        }
    }

    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public int currentSkinIndex = -1;

        /// <summary>A model that was given no skin gets the default one (index 0).</summary>
        private void Start()
        {
            if (currentSkinIndex < 0 && skins != null && skins.Length > 0) ApplySkin(0);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }
}
