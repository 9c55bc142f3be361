/*
 * Registers a non-stacking speed buff with an icon from the asset bundle, then hooks stat
 * recalculation so any body holding the buff moves faster.
 */
using LuxMod.Modules;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LuxMod.Survivors.Lux
{
    public static class LuxBuffs
    {
        // Buff that makes you go fast after casting Prismatic Barrier.
        public static BuffDef prismaticBarrierSpeedBuff;

        // Adds the buffs and their custom behaviour.
        public static void Init(AssetBundle assetBundle)
        {
            prismaticBarrierSpeedBuff = Modules.Content.CreateAndAddBuff("LuxPrismaticBarrierSpeed",
                assetBundle.LoadAsset<Sprite>("texLuxPrismaticBarrierIcon"),
                Color.white,
                false,  // CanStack
                false); // IsDebuff

            On.RoR2.CharacterBody.RecalculateStats += RecalculateStats;
        }

        private static void RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            // The original runs first so the boost multiplies the fully computed speed; applying
            // it earlier would be overwritten.
            orig.Invoke(self);

            if (self && prismaticBarrierSpeedBuff && self.HasBuff(prismaticBarrierSpeedBuff))
            {
                // With a boost of 0.3, a speed of 7 becomes 7 × 1.3 = 9.1.
                self.moveSpeed *= 1f + LuxStaticValues.prismaticBarrierSpeedBoost;
            }
        }
    }
}
