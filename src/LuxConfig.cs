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
        // General.
        // whether Lux plays her voice lines
        public static ConfigEntry<bool> voiceLines;

        // Emotes.
        // emote keybinds
        public static ConfigEntry<KeyCode> tauntKeybind;
        public static ConfigEntry<KeyCode> jokeKeybind;
        public static ConfigEntry<KeyCode> laughKeybind;
        public static ConfigEntry<KeyCode> danceKeybind;

        // Base stats.
        // base + per-level stats
        public static ConfigEntry<float> maxHealth;
        public static ConfigEntry<float> healthRegen;
        public static ConfigEntry<float> armor;
        public static ConfigEntry<float> damage;
        public static ConfigEntry<float> moveSpeed;

        // Passive.
        // Illumination (passive)
        public static ConfigEntry<float> illuminationDamage;
        public static ConfigEntry<float> illuminationProc;

        // Primary.
        // Light Binding (primary)
        public static ConfigEntry<float> lightBindingDamage;
        public static ConfigEntry<float> lightBindingProc;

        // Secondary.
        // Lucent Singularity (secondary)
        public static ConfigEntry<float> lucentSingularityDamage;
        public static ConfigEntry<float> lucentSingularityProc;
        public static ConfigEntry<float> lucentSingularityCooldown;

        // Utility.
        // Prismatic Barrier (utility)
        public static ConfigEntry<float> prismaticBarrierAmount;
        public static ConfigEntry<float> prismaticBarrierSpeedBoost;
        public static ConfigEntry<float> prismaticBarrierSpeedDuration;
        public static ConfigEntry<float> prismaticBarrierCooldown;

        // Special.
        // Final Spark (special)
        public static ConfigEntry<float> finalSparkDamage;
        public static ConfigEntry<float> finalSparkProc;
        public static ConfigEntry<float> finalSparkCooldown;

        /// <summary>
        /// Guards Init so each entry is bound only once, however many times Init is called.
        /// </summary>
        private static bool initialized = false;

        public static void Init()
        {
            // The flag is set before any binding, so a second call returns at once and keeps the
            // existing entries.
            // Guard keeps repeated calls from binding every entry a second time, so the fields
            // keep the entries created by the first call.
            if (initialized) return;
            initialized = true;

            voiceLines = Modules.Config.BindAndOptions<bool>("Lux", "Voice Lines", true, "Enable Voice Lines");

            // Section and key strings identify saved values in the config file; renaming either
            // starts a fresh entry at its default and leaves the old value unread.
            // All four emote keys share one section. The defaults Alpha1 to Alpha4 are the
            // number-row keys 1 to 4.
            string emotesSection = "Emotes";
            // Defaults use the number row, 1 through 4, one key per emote.
            tauntKeybind = Modules.Config.BindAndOptions<KeyCode>(emotesSection, "Taunt", KeyCode.Alpha1, "Keybind used to perform the Taunt emote");
            jokeKeybind = Modules.Config.BindAndOptions<KeyCode>(emotesSection, "Joke", KeyCode.Alpha2, "Keybind used to perform the Joke emote");
            laughKeybind = Modules.Config.BindAndOptions<KeyCode>(emotesSection, "Laugh", KeyCode.Alpha3, "Keybind used to perform the Laugh emote");
            danceKeybind = Modules.Config.BindAndOptions<KeyCode>(emotesSection, "Dance", KeyCode.Alpha4, "Keybind used to perform the Dance emote");

            string statsSection = "Stats";
            // Numeric entries take default, minimum, maximum in that order. A minimum of 1 keeps
            // base health above zero.
            // The two numbers after the default are the lowest and highest values offered. Here
            // that is 1 to 10000, with 110 as the default.
            maxHealth = Modules.Config.BindAndOptions(statsSection, "Max Health", 110f, 1f, 10000f, "Base maximum health at level 1. Health per level is 30% of this. Requires a restart.");
            healthRegen = Modules.Config.BindAndOptions(statsSection, "Health Regen", 1.5f, 0f, 1000f, "Base health regeneration per second at level 1. Regen per level is 20% of this. Requires a restart.");
            // Armor is the only stat allowed below zero, from -1000 to 1000.
            // Armor is the only stat whose range goes below zero, from -1000 to 1000, so negative
            // armor is a valid setting.
            armor = Modules.Config.BindAndOptions(statsSection, "Armor", 0f, -1000f, 1000f, "Base armor. Requires a restart.");
            damage = Modules.Config.BindAndOptions(statsSection, "Damage", 12f, 0f, 1000f, "Base damage at level 1. Damage per level is 20% of this. Requires a restart.");
            moveSpeed = Modules.Config.BindAndOptions(statsSection, "Move Speed", 7f, 0f, 100f, "Base movement speed (most survivors use 7). Requires a restart.");

            // ---------------- Passive: Illumination ----------------
            string illuminationSection = "Passive - Illumination";
            // Damage coefficients are multiples of the body's damage: 1.5 means 150%.
            illuminationDamage = Modules.Config.BindAndOptions(illuminationSection, "Detonation Damage", 1.5f, 0f, 100f, "Damage coefficient of the Illumination detonation. 1 = 100% damage.");
            // Proc coefficients are held to the range 0 to 1 throughout.
            // Proc coefficients are capped at 1. The passive defaults to 0.5, half of the 1 used
            // by the other abilities.
            illuminationProc = Modules.Config.BindAndOptions(illuminationSection, "Detonation Proc Coefficient", 0.5f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never).");

            // ---------------- Primary: Light Binding ----------------
            string lightBindingSection = "Primary - Light Binding";
            // The coefficient applies to each enemy hit. At 2.8 and base damage of 12, that is
            // 33.6 per enemy at level 1.
            lightBindingDamage = Modules.Config.BindAndOptions(lightBindingSection, "Damage", 2.8f, 0f, 100f, "Damage coefficient per enemy hit. 1 = 100% damage.");
            lightBindingProc = Modules.Config.BindAndOptions(lightBindingSection, "Proc Coefficient", 1f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never). Requires a restart.");

            // ---------------- Secondary: Lucent Singularity ----------------
            string lucentSingularitySection = "Secondary - Lucent Singularity";
            lucentSingularityDamage = Modules.Config.BindAndOptions(lucentSingularitySection, "Damage", 5f, 0f, 100f, "Damage coefficient of the detonation. 1 = 100% damage.");
            lucentSingularityProc = Modules.Config.BindAndOptions(lucentSingularitySection, "Proc Coefficient", 1f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never). Requires a restart.");
            lucentSingularityCooldown = Modules.Config.BindAndOptions(lucentSingularitySection, "Cooldown", 6f, 0f, 300f, "Cooldown in seconds. Requires a restart.");

            // ---------------- Utility: Prismatic Barrier ----------------
            string prismaticBarrierSection = "Utility - Prismatic Barrier";
            // A fraction of max health, capped at 1: with 0.35 and 200 max health, the barrier is
            // 70.
            prismaticBarrierAmount = Modules.Config.BindAndOptions(prismaticBarrierSection, "Barrier Fraction", 0.35f, 0f, 1f, "Barrier given to Lux, as a fraction of her max health (0.35 = 35%). Allies the wand passes get the same amount. Requires a restart.");
            // Range 0 to 5, so at most +500%. Unlike the cooldowns, the description asks for no
            // restart.
            prismaticBarrierSpeedBoost = Modules.Config.BindAndOptions(prismaticBarrierSection, "Speed Boost", 0.3f, 0f, 5f, "Movement speed bonus Lux gets on cast (0.3 = +30%).");
            prismaticBarrierSpeedDuration = Modules.Config.BindAndOptions(prismaticBarrierSection, "Speed Boost Duration", 4f, 0f, 30f, "How long the movement speed bonus lasts, in seconds.");
            prismaticBarrierCooldown = Modules.Config.BindAndOptions(prismaticBarrierSection, "Cooldown", 8f, 0f, 300f, "Cooldown in seconds. Requires a restart.");

            // ---------------- Special: Final Spark ----------------
            string finalSparkSection = "Special - Final Spark";
            // With the default coefficient of 12 and base damage of 12, the laser deals 144 at
            // level 1.
            finalSparkDamage = Modules.Config.BindAndOptions(finalSparkSection, "Damage", 12f, 0f, 100f, "Damage coefficient of the laser. 1 = 100% damage.");
            finalSparkProc = Modules.Config.BindAndOptions(finalSparkSection, "Proc Coefficient", 1f, 0f, 1f, "Proc coefficient: how strongly hits trigger on-hit items (1 = full chance, 0 = never).");
            // Every cooldown allows 0 up to 300 seconds.
            finalSparkCooldown = Modules.Config.BindAndOptions(finalSparkSection, "Cooldown", 12f, 0f, 300f, "Cooldown in seconds. Requires a restart.");
        }
    }
}
