using BepInEx.Configuration;
using LuxMod.Modules;
using UnityEngine;

namespace LuxMod.Survivors.Lux
{
    /// <summary>
    /// Holds every user setting for Lux. The entries stay null until Init runs, so read them only
    /// after that.
    /// </summary>
    public static class LuxConfig
    {
        // whether Lux plays her voice lines
        public static ConfigEntry<bool> voiceLines;

        // emote keybinds
        public static ConfigEntry<KeyCode> tauntKeybind;
        public static ConfigEntry<KeyCode> jokeKeybind;
        public static ConfigEntry<KeyCode> laughKeybind;
        public static ConfigEntry<KeyCode> danceKeybind;

        // base + per-level stats
        public static ConfigEntry<float> maxHealth;
        public static ConfigEntry<float> healthRegen;
        public static ConfigEntry<float> armor;
        public static ConfigEntry<float> damage;
        public static ConfigEntry<float> moveSpeed;

        // Illumination (passive)
        public static ConfigEntry<float> illuminationDamage;
        public static ConfigEntry<float> illuminationProc;

        // Light Binding (primary)
        public static ConfigEntry<float> lightBindingDamage;
        public static ConfigEntry<float> lightBindingProc;

        // Lucent Singularity (secondary)
        public static ConfigEntry<float> lucentSingularityDamage;
        public static ConfigEntry<float> lucentSingularityProc;
        public static ConfigEntry<float> lucentSingularityCooldown;

        // Prismatic Barrier (utility)
        public static ConfigEntry<float> prismaticBarrierAmount;
        public static ConfigEntry<float> prismaticBarrierCooldown;

        // Final Spark (special)
        public static ConfigEntry<float> finalSparkDamage;
        public static ConfigEntry<float> finalSparkProc;
        public static ConfigEntry<float> finalSparkCooldown;

        private static bool initialized;

        public static void Init()
        {
            // Guard keeps repeated calls from binding every entry a second time, so the fields
            // keep the entries created by the first call.
            if (initialized) return;
            initialized = true;

            voiceLines = Config.BindAndOptions<bool>("Lux", "Voice Lines", true, "Enable Voice Lines");

            // All four emote keys share one section. The defaults Alpha1 to Alpha4 are the
            // number-row keys 1 to 4.
            string emoteSection = "Emotes";
            tauntKeybind = Config.BindAndOptions<KeyCode>(emoteSection, "Taunt", KeyCode.Alpha1, "Keybind used to perform the Taunt emote");
            jokeKeybind = Config.BindAndOptions<KeyCode>(emoteSection, "Joke", KeyCode.Alpha2, "Keybind used to perform the Joke emote");
            laughKeybind = Config.BindAndOptions<KeyCode>(emoteSection, "Laugh", KeyCode.Alpha3, "Keybind used to perform the Laugh emote");
            danceKeybind = Config.BindAndOptions<KeyCode>(emoteSection, "Dance", KeyCode.Alpha4, "Keybind used to perform the Dance emote");

            string stats = "Stats";
            // The two numbers after the default are the lowest and highest values offered. Here
            // that is 1 to 10000, with 110 as the default.
            maxHealth = Config.BindAndOptions(stats, "Max Health", 110f, 1f, 10000f, "Base maximum health at level 1. Health per level is 30% of this. Requires a restart.");
            healthRegen = Config.BindAndOptions(stats, "Health Regen", 1.5f, 0f, 1000f, "Base health regeneration per second at level 1. Regen per level is 20% of this. Requires a restart.");
            // Armor is the only stat whose range goes below zero, from -1000 to 1000, so negative
            // armor is a valid setting.
            armor = Config.BindAndOptions(stats, "Armor", 0f, -1000f, 1000f, "Base armor. Requires a restart.");
            damage = Config.BindAndOptions(stats, "Damage", 12f, 0f, 1000f, "Base damage at level 1. Damage per level is 20% of this. Requires a restart.");
            moveSpeed = Config.BindAndOptions(stats, "Move Speed", 7f, 0f, 100f, "Base movement speed (most survivors use 7). Requires a restart.");

            // ---------------- Passive: Illumination ----------------
            string passive = "Passive - Illumination";
            illuminationDamage = Config.BindAndOptions(passive, "Detonation Damage", 1.5f, 0f, 100f, "Damage coefficient of the Illumination detonation. 1 = 100% damage.");
            // Proc coefficients are capped at 1. The passive defaults to 0.5, half of the 1 used
            // by the other abilities.
            illuminationProc = Config.BindAndOptions(passive, "Detonation Proc Coefficient", 0.5f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never).");

            // ---------------- Primary: Light Binding ----------------
            string primary = "Primary - Light Binding";
            // The coefficient applies to each enemy hit. At 2.8 and base damage of 12, that is
            // 33.6 per enemy at level 1.
            lightBindingDamage = Config.BindAndOptions(primary, "Damage", 2.8f, 0f, 100f, "Damage coefficient per enemy hit. 1 = 100% damage.");
            lightBindingProc = Config.BindAndOptions(primary, "Proc Coefficient", 1f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never). Requires a restart.");

            // ---------------- Secondary: Lucent Singularity ----------------
            string secondary = "Secondary - Lucent Singularity";
            lucentSingularityDamage = Config.BindAndOptions(secondary, "Damage", 5f, 0f, 100f, "Damage coefficient of the detonation. 1 = 100% damage.");
            lucentSingularityProc = Config.BindAndOptions(secondary, "Proc Coefficient", 1f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never). Requires a restart.");
            lucentSingularityCooldown = Config.BindAndOptions(secondary, "Cooldown", 6f, 0f, 300f, "Cooldown in seconds. Requires a restart.");

            // ---------------- Utility: Prismatic Barrier ----------------
            string utility = "Utility - Prismatic Barrier";
            // This is a fraction of max health, not a flat amount. At the default of 0.2 and 110
            // max health, that is 22 barrier for each target.
            prismaticBarrierAmount = Config.BindAndOptions(utility, "Barrier", 0.2f, 0f, 1f, "Barrier given to Lux and each ally the wand passes, as a fraction of max health (0.2 = 20%). Requires a restart.");
            prismaticBarrierCooldown = Config.BindAndOptions(utility, "Cooldown", 8f, 0f, 300f, "Cooldown in seconds. Requires a restart.");

            // ---------------- Special: Final Spark ----------------
            string special = "Special - Final Spark";
            // With the default coefficient of 12 and base damage of 12, the laser deals 144 at
            // level 1.
            finalSparkDamage = Config.BindAndOptions(special, "Damage", 12f, 0f, 100f, "Damage coefficient of the laser. 1 = 100% damage.");
            finalSparkProc = Config.BindAndOptions(special, "Proc Coefficient", 1f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never).");
            finalSparkCooldown = Config.BindAndOptions(special, "Cooldown", 12f, 0f, 300f, "Cooldown in seconds. Requires a restart.");
        }
    }
}
