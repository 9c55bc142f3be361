// Stand-in for RoR2's SkinDef and ModelSkinController: plain C#, no game here. A skin holds
// renderer materials and object activations for objects under its rootObject; Apply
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

        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();

        /// <summary>Applies the skin to modelObject: the model's renderer infos and materials and the
        /// object activations, each object found by its path from rootObject.</summary>
        public void Apply(GameObject modelObject)
        {
            if (rendererInfos != null && rendererInfos.Length > 0)
            {
                var infos = new List<CharacterModel.RendererInfo>();
                foreach (var info in rendererInfos)
                {
                    var copy = info;
                    copy.renderer = Counterpart(modelObject, info.renderer ? info.renderer.transform : null)?.GetComponent<Renderer>();
                    if (copy.renderer) infos.Add(copy);
                }
                var applied = infos.ToArray();
                var model = modelObject.GetComponent<CharacterModel>();
                if (model) model.baseRendererInfos = applied;
                CharacterModel.ApplyRendererInfos(applied);
            }
            foreach (var activation in gameObjectActivations ?? Array.Empty<GameObjectActivation>())
            {
                var target = Counterpart(modelObject, activation.gameObject ? activation.gameObject.transform : null);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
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
