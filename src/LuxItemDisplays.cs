using LuxMod.Modules.Characters;
using RoR2;
using System.Collections.Generic;

namespace LuxMod.Survivors.Lux
{
    // Lux has no item display rules yet, so items show nothing on her model.
    internal class LuxItemDisplays : ItemDisplaysBase
    {
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
        }
    }
}
