using LuxMod.Modules;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LuxMod.Survivors.Lux
{
    public static class LuxBuffs
    {
        public static BuffDef illuminationDebuff;

        public static void Init(AssetBundle assetBundle)
        {
            // Init must run before anything reads illuminationDebuff, which stays null until then.
            // If the bundle has no sprite named texLuxPassiveIcon, Unity's LoadAsset returns null
            // and the buff is registered without an icon.
            illuminationDebuff = Content.CreateAndAddBuff("LuxIlluminationDebuff",
                 assetBundle.LoadAsset<Sprite>("texLuxPassiveIcon"),
                 Color.white,
                 false,
                 true);
        }
    }
}
