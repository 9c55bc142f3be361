/*
 * Checks what starting the mod sets up: Lux's body, survivor, master, skills, states, buff and
 * projectiles in the game's catalogs, plus her English tokens and level scaling. The config test
 * runs the host example as separate processes. The first start writes the config file with
 * defaults, and the test then edits the file so that a second start picks up the new values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EntityStates;
using LuxMod.Survivors.Lux;
using LuxMod.Survivors.Lux.Components;
using LuxMod.Survivors.Lux.SkillStates;
using RoR2;
using RoR2.Skills;
using Xunit;

namespace LuxMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRegistersLuxAndHerContent()
        {
            Play.Scene();
            var body = LuxHost.Game.BodyPrefab("LuxBody");
            Assert.NotNull(body);
            // Single requires exactly one survivor def pointing at Lux's body prefab.
            var survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.bodyPrefab == body);
            Assert.NotNull(survivor.displayPrefab);
            Assert.Equal("LUX_LUX_NAME", survivor.displayNameToken);
            var master = MasterCatalog.FindMasterPrefab("LuxMonsterMaster");
            Assert.Equal(body, master.GetComponent<CharacterMaster>().bodyPrefab);
            var skills = body.GetComponent<SkillLocator>();
            // Each slot's family must hold exactly one variant; the list keeps primary, secondary,
            // utility, special order, which the name check and defs[1] rely on.
            var defs = new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s.skillFamily.variants.Single().skillDef).ToList();
            Assert.Equal(new[] { "LuxLightBinding", "LuxLucentSingularity", "LuxPrismaticBarrier", "LuxFinalSpark" }, defs.Select(d => d.skillName));
            Assert.All(defs, d => Assert.Contains(d, SkillCatalog.allSkillDefs));
            Assert.IsType<LuxLucentSingularitySkillDef>(defs[1]);
            Assert.Equal(typeof(LuxMain), body.GetComponents<EntityStateMachine>().Single(m => m.customName == "Body").mainStateType.stateType);
            Assert.Equal(typeof(LuxDeathState), body.GetComponent<CharacterDeathBehavior>().deathState.stateType);
            foreach (var state in new[] { typeof(LightBinding), typeof(LucentSingularity), typeof(LucentSingularityDetonate), typeof(PrismaticBarrier), typeof(FinalSpark), typeof(LuxDeathState), typeof(LuxMain) })
            {
                Assert.Contains(state, EntityStateCatalog.allStateTypes);
            }
            Assert.Equal("LuxPrismaticBarrierSpeed", LuxBuffs.prismaticBarrierSpeedBuff.name);
            // Looking the buff up by its assigned index must return the same instance, so the buff
            // is registered in the catalog.
            Assert.Same(LuxBuffs.prismaticBarrierSpeedBuff, BuffCatalog.GetBuffDef(LuxBuffs.prismaticBarrierSpeedBuff.buffIndex));
            foreach (var projectile in new[] { LuxAssets.lightBindingProjectilePrefab, LuxAssets.lucentSingularityProjectilePrefab, LuxAssets.prismaticBarrierProjectilePrefab })
            {
                Assert.Contains(projectile, ProjectileCatalog.allProjectilePrefabs);
            }
        }

        [Fact]
        public void ConfigFileHoldsEveryEntryAndEditsTakeEffectOnTheNextStart()
        {
            Play.Scene();
            string folder = Play.ConfigFolder("host");
            // Each host start reads the config file fresh from disk; this first one writes it with
            // defaults.
            string first = Play.Host(folder);
            Assert.Contains("health 110,", first);
            // Carriage returns are stripped so the check matches on either line-ending style.
            Assert.Contains("skins: Default\n", first.Replace("\r", ""));
            string file = Path.Combine(folder, "com.LuxMod.Lux.cfg");
            string text = File.ReadAllText(file);
            // The file holds 24 entries, and 19 of them carry a numeric range; Max Health shows
            // that format with its 1 to 10000 range.
            Assert.Equal(24, Regex.Matches(text, "^# Default value: ", RegexOptions.Multiline).Count);
            Assert.Equal(19, Regex.Matches(text, "^# Acceptable value range: From ", RegexOptions.Multiline).Count);
            Assert.Contains("# Default value: 110\n# Acceptable value range: From 1 to 10000\nMax Health = 110", text.Replace("\r", ""));

            text = text.Replace("Max Health = 110", "Max Health = 200");
            // The lazy match over non-bracket text stays inside the Light Binding section, so only
            // the first Damage line in that section becomes 4.
            text = Regex.Replace(text, @"(\[Primary - Light Binding\][^\[]*?)Damage = 2.8", "${1}Damage = 4");
            File.WriteAllText(file, text);
            string second = Play.Host(folder);
            Assert.Contains("health 200,", second);
            // A damage value of 4 shows as 400% in the description built on the second start.
            Assert.Contains("dealing <style=cIsDamage>400% damage</style>", second);
        }

        [Fact]
        public void EveryTokenHasItsEnglishTextWithTheConfigNumbers()
        {
            Play.Scene();
            foreach (var name in new[] { "NAME", "DESCRIPTION", "SUBTITLE", "LORE", "OUTRO_FLAVOR", "OUTRO_FAILURE", "PASSIVE_NAME", "PASSIVE_DESCRIPTION", "KEYWORD_ILLUMINATION",
                "PRIMARY_LIGHTBINDING_NAME", "PRIMARY_LIGHTBINDING_DESCRIPTION", "KEYWORD_ROOT", "SECONDARY_LUCENTSINGULARITY_NAME", "SECONDARY_LUCENTSINGULARITY_DESCRIPTION",
                "UTILITY_PRISMATICBARRIER_NAME", "UTILITY_PRISMATICBARRIER_DESCRIPTION", "SPECIAL_FINALSPARK_NAME", "SPECIAL_FINALSPARK_DESCRIPTION" })
            {
                // Language.GetString returns the token itself when it has no text, so inequality
                // proves each token has a string.
                Assert.NotEqual("LUX_LUX_" + name, Language.GetString("LUX_LUX_" + name));
            }
            Assert.Equal("The Lady of Luminosity", Language.GetString("LUX_LUX_SUBTITLE"));
            // Each number matches a config default: the passive's 1.5, Light Binding's 2.8, Lucent
            // Singularity's 5, Final Spark's 12, the 35% barrier, the 6-second mark and the
            // 1-second root.
            Assert.Contains("150% damage", Language.GetString("LUX_LUX_PASSIVE_DESCRIPTION"));
            Assert.Contains("for 6 seconds", Language.GetString("LUX_LUX_KEYWORD_ILLUMINATION"));
            Assert.Contains("280% damage", Language.GetString("LUX_LUX_PRIMARY_LIGHTBINDING_DESCRIPTION"));
            // The trailing < checks that "1 second" is followed directly by a closing tag.
            Assert.Contains("1 second<", Language.GetString("LUX_LUX_KEYWORD_ROOT"));
            Assert.Contains("500% damage", Language.GetString("LUX_LUX_SECONDARY_LUCENTSINGULARITY_DESCRIPTION"));
            Assert.Contains("35% of your maximum health", Language.GetString("LUX_LUX_UTILITY_PRISMATICBARRIER_DESCRIPTION"));
            Assert.Contains("1200% damage", Language.GetString("LUX_LUX_SPECIAL_FINALSPARK_DESCRIPTION"));
        }

        [Fact]
        public void ModelCarriesLuxItemDisplayRuleSet()
        {
            Play.Scene();
            var model = LuxHost.Game.BodyPrefab("LuxBody").GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
            Assert.NotNull(model.itemDisplayRuleSet);
            Assert.NotNull(model.itemDisplayRuleSet.keyAssetRuleGroups);
            // The rule set exists but holds no item display groups.
            Assert.Empty(model.itemDisplayRuleSet.keyAssetRuleGroups);
        }

        [Fact]
        public void StatsGrowWithLevel()
        {
            var g = Play.WithLux();
            var body = g.player;
            body.level = 3;
            body.RecalculateStats();
            // Level 3 is two level-ups above 1, so each stat gains twice its step: health 110 + 66
            // = 176, damage 12 + 4.8 = 16.8, regen 1.5 + 0.6 = 2.1.
            Assert.Equal(110f + 2 * 33f, body.maxHealth, 3);
            Assert.Equal(12f + 2 * 2.4f, body.damage, 3);
            Assert.Equal(1.5f + 2 * 0.3f, body.regen, 3);
        }
    }
}
