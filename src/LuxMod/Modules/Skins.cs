using RoR2;
using UnityEngine;

namespace LuxMod.Modules
{
    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root, UnlockableDef unlockableDef)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.unlockableDef = unlockableDef;
            skinDef.rootObject = root;
            // Every skin gets its own copy, since the same base array is handed to each of them.
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            skinDef.gameObjectActivations = new SkinDef.GameObjectActivation[0];
            return skinDef;
        }
    }
}
