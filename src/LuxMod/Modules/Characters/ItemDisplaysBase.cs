/*
 * Fills an ItemDisplayRuleSet from a rule list that each subclass populates, wrapping the fill
 * between the shared ItemDisplays setup and teardown calls.
 */
using RoR2;
using System.Collections.Generic;

namespace LuxMod.Modules.Characters
{
    public abstract class ItemDisplaysBase
    {
        public void SetItemDisplays(ItemDisplayRuleSet itemDisplayRuleSet)
        {
            List<ItemDisplayRuleSet.KeyAssetRuleGroup> keyAssetRuleGroups = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            
            // Called before the subclass adds rules, and DisposeWhenDone runs only after the list
            // is copied into the set.
            ItemDisplays.LazyInit();
            
            SetItemDisplayRules(keyAssetRuleGroups);

            itemDisplayRuleSet.keyAssetRuleGroups = keyAssetRuleGroups.ToArray();

            ItemDisplays.DisposeWhenDone();
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
