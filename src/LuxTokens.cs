/*
 * Builds the English text for Lux and registers each entry with Modules.Language.Add under the
 * LUX_LUX_ prefix, using the same keys that LuxSurvivor's body, skill and keyword definitions
 * name. Skill texts interpolate LuxStaticValues when Init runs, so config-backed coefficients
 * appear as they stood at that moment and LuxConfig.Init must come first. Coefficients are shown
 * as percentages: each is multiplied by 100 and formatted with "0.##", which drops trailing zeros
 * and keeps at most two decimals.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using LuxMod.Modules;
using LuxMod.Survivors.Lux.Components;
using System.Linq;

namespace LuxMod.Survivors.Lux
{
    public static class LuxTokens
    {
        public static void Init()
        {
            AddLuxTokens();
        }

        public static void AddLuxTokens()
        {
            // Taken from LuxSurvivor so these keys match survivorTokenPrefix.
            string prefix = LuxSurvivor.LUX_PREFIX;

            // The character-select description: the lore paragraph, then a colour tag and four
            // gameplay tips, each preceded by a blank line built from two Environment.NewLine
            // values.
            string desc = "Luxanna Crownguard hails from Demacia, an insular realm where magical abilities are viewed with fear and suspicion. Able to bend light to her will, she grew up dreading discovery and exile, and was forced to keep her power secret, in order to preserve her family’s noble status. Nonetheless, Lux’s optimism and resilience have led her to embrace her unique talents, and she now covertly wields them in service of her homeland.<color=#CCD3E0>" + Environment.NewLine
                 + Environment.NewLine + "< ! > Light Binding passes through the first enemy, so line up two at once to root both."
                 + Environment.NewLine + Environment.NewLine + "< ! > Lucent Singularity slows everything inside it, so throw it first and land Light Binding on the slowed enemies."
                 + Environment.NewLine + Environment.NewLine + "< ! > Prismatic Barrier's wand shields allies twice if they stand in its path both ways."
                 + Environment.NewLine + Environment.NewLine + "< ! > Final Spark is locked in when you start channelling, so aim before you press it."
                 + Environment.NewLine + Environment.NewLine;

            // Outro lines for a finished run and a failed one, registered as OUTRO_FLAVOR and
            // OUTRO_FAILURE.
            string outroFlavor = "..and so she left, her light shining brighter than ever.";
            string outroFailure = "..and so she vanished, her light extinguished.";

            Modules.Language.Add(prefix + "NAME", "Lux");
            Modules.Language.Add(prefix + "DESCRIPTION", desc);
            Modules.Language.Add(prefix + "SUBTITLE", "The Lady of Luminosity");
            Modules.Language.Add(prefix + "LORE", "Luxanna Crownguard hails from Demacia, an insular realm where magical abilities are viewed with fear and suspicion. Able to bend light to her will, she grew up dreading discovery and exile, and was forced to keep her power secret, in order to preserve her family’s noble status. Nonetheless, Lux’s optimism and resilience have led her to embrace her unique talents, and she now covertly wields them in service of her homeland.");
            Modules.Language.Add(prefix + "OUTRO_FLAVOR", outroFlavor);
            Modules.Language.Add(prefix + "OUTRO_FAILURE", outroFailure);

            Modules.Language.Add(prefix + "PASSIVE_NAME", "Illumination");
            // Example: an Illumination coefficient of 1.5 gives 150, printed as "150%"; 0.333
            // gives 33.3, printed as "33.3%".
            Modules.Language.Add(prefix + "PASSIVE_DESCRIPTION", $"Lux's damaging skills <style=cIsDamage>Illuminate</style> enemies for {LuxStaticValues.illuminationDuration} seconds. Hitting an Illuminated enemy with a <style=cIsUtility>different skill</style> detonates the mark for <style=cIsDamage>{100f * LuxStaticValues.illuminationDamageCoefficient:0.##}% damage</style>, then marks it again.");
            // Keyword text for the KEYWORD_ILLUMINATION token the passive skill points at; it
            // repeats the duration and percentage from the passive description.
            Modules.Language.Add(prefix + "KEYWORD_ILLUMINATION", $"<style=cKeywordName>Illuminate</style><style=cSub>Marks an enemy for {LuxStaticValues.illuminationDuration} seconds. A hit from the same skill only refreshes the mark; a hit from another skill detonates it for <style=cIsDamage>{100f * LuxStaticValues.illuminationDamageCoefficient:0.##}% damage</style>.</style>");

            Modules.Language.Add(prefix + "PRIMARY_LIGHTBINDING_NAME", "Light Binding");
            // A Light Binding coefficient of 2 prints "200% damage"; the KEYWORD_ROOT entry below
            // is the one primarySkillDef lists as its keyword.
            Modules.Language.Add(prefix + "PRIMARY_LIGHTBINDING_DESCRIPTION", $"<style=cIsUtility>Rooting</style>. Throw a sphere of light that passes through the first enemy and stops on the second, dealing <style=cIsDamage>{100f * LuxStaticValues.lightBindingDamageCoefficient:0.##}% damage</style> to each.");
            // Picks the plural from the root duration: exactly 1f prints "1 second", while 1.5f
            // would print "1.5 seconds".
            Modules.Language.Add(prefix + "KEYWORD_ROOT", $"<style=cKeywordName>Rooting</style><style=cSub>Holds enemies in place for <style=cIsUtility>{LuxStaticValues.lightBindingRootDuration} second{(LuxStaticValues.lightBindingRootDuration == 1f ? "" : "s")}</style>. They can still attack.</style>");

            Modules.Language.Add(prefix + "SECONDARY_LUCENTSINGULARITY_NAME", "Lucent Singularity");
            // Reads the config-backed damage coefficient and the const zone duration; the float 4
            // prints as "4".
            Modules.Language.Add(prefix + "SECONDARY_LUCENTSINGULARITY_DESCRIPTION", $"Throw an orb of light that hovers where it lands, <style=cIsUtility>slowing</style> enemies around it. <style=cIsUtility>Activate again</style>, even mid-flight, to detonate it for <style=cIsDamage>{100f * LuxStaticValues.lucentSingularityDamageCoefficient:0.##}% damage</style>. It detonates by itself after {LuxStaticValues.lucentSingularityZoneDuration} seconds.");

            Modules.Language.Add(prefix + "UTILITY_PRISMATICBARRIER_NAME", "Prismatic Barrier");
            // The barrier fraction is printed as a percentage, so 0.2 reads "20% of your maximum
            // health".
            Modules.Language.Add(prefix + "UTILITY_PRISMATICBARRIER_DESCRIPTION", $"Gain a <style=cIsHealing>barrier</style> worth <style=cIsHealing>{100f * LuxStaticValues.prismaticBarrierFraction:0.##}% of your maximum health</style> and throw your wand, which returns to you. Allies it passes gain the same <style=cIsHealing>barrier</style> on the way out and again on the way back.");

            Modules.Language.Add(prefix + "SPECIAL_FINALSPARK_NAME", "Final Spark");
            // Takes the channel time and damage coefficient from LuxStaticValues; a coefficient of
            // 8 prints "800% damage".
            Modules.Language.Add(prefix + "SPECIAL_FINALSPARK_DESCRIPTION", $"Channel for {LuxStaticValues.finalSparkChargeDuration} second, then fire a huge laser that deals <style=cIsDamage>{100f * LuxStaticValues.finalSparkDamageCoefficient:0.##}% damage</style> to every enemy in a line, <style=cIsUtility>through walls</style>.");

        }
    }
}
