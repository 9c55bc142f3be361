/*
 * Holds the tuning numbers and sound event names for the Lux skills in one place. Const fields are
 * compiled into their callers, while each property reads its LuxConfig entry on every access, so
 * LuxConfig.Init must run before any property is read; LuxSurvivor does this first. Callers that
 * copy a property once, such as the skill cooldowns and the token text, keep whatever value was
 * read at that moment.
 */
namespace LuxMod.Survivors.Lux
{
    public static class LuxStaticValues
    {
        public const float lightBindingBaseDuration = 0.75f;
        public const float lightBindingSpeed = 80f;
        public const float lightBindingLifetime = 1f;
        public const float lightBindingRadius = 1.2f;
        /// <summary>
        /// Light Binding's target cap; the skill text describes the sphere passing through the
        /// first enemy and stopping on the second.
        /// </summary>
        public const int lightBindingMaxTargets = 2;
        /// <summary>
        /// Also interpolated into the Rooting keyword text, which writes "second" when this is
        /// exactly 1 and "seconds" otherwise.
        /// </summary>
        public const float lightBindingRootDuration = 1f;
        public const float lightBindingForce = 200f;
        public static float lightBindingDamageCoefficient { get { return LuxConfig.lightBindingDamage.Value; } }
        public static float lightBindingProcCoefficient { get { return LuxConfig.lightBindingProc.Value; } }
        public const string lightBindingCastSound = "Play_Lux_sfx_LightBinding_OnCast";
        public const string lightBindingHitSound = "Play_Lux_sfx_LightBindingMis_OnBuffActivate";

        public const float lucentSingularityBaseDuration = 0.5f;
        public const float lucentSingularitySpeed = 70f;
        public const float lucentSingularityMaxRange = 60f;
        /// <summary>
        /// Hit radius; the visual radius below is set separately, so changing one does not resize
        /// the other.
        /// </summary>
        public const float lucentSingularityRadius = 6.5f;
        public const float lucentSingularityVisualRadius = 6f;
        // height the orb floats at once it stops.
        public const float lucentSingularityHoverHeight = 1.8f;
        public const float lucentSingularityZoneVisualScale = 1.25f;
        /// <summary>
        /// Shown in the skill text as the number of seconds before the orb detonates on its own.
        /// </summary>
        public const float lucentSingularityZoneDuration = 4f;
        public const float lucentSingularitySlowDuration = 0.5f;
        public const float lucentSingularityForce = 400f;
        public static float lucentSingularityDamageCoefficient { get { return LuxConfig.lucentSingularityDamage.Value; } }
        /// <summary>
        /// LuxSurvivor copies this into the secondary skill's recharge interval once, when the
        /// skill definition is built.
        /// </summary>
        public static float lucentSingularityCooldown { get { return LuxConfig.lucentSingularityCooldown.Value; } }
        public static float lucentSingularityProcCoefficient { get { return LuxConfig.lucentSingularityProc.Value; } }
        public const string lucentSingularityCastSound = "Play_Lux_sfx_LightStrikeKugel_OnCast";
        public const string lucentSingularityVoice = "Play_Lux_vo_Spell3DECast";
        public const string lucentSingularityDetonateSound = "Play_Lux_sfx_LightStrikeKugel_hit";

        public const float prismaticBarrierBaseDuration = 0.5f;
        public const float prismaticBarrierSpeed = 50f;
        public const float prismaticBarrierDistance = 30f;
        public const float prismaticBarrierRadius = 2.5f;
        public static float prismaticBarrierCooldown { get { return LuxConfig.prismaticBarrierCooldown.Value; } }
        /// <summary>
        /// A fraction of full combined health, not a flat amount; the description multiplies it by
        /// 100 to show a percentage.
        /// </summary>
        public static float prismaticBarrierFraction { get { return LuxConfig.prismaticBarrierAmount.Value; } }
        public static float prismaticBarrierSpeedBoost { get { return LuxConfig.prismaticBarrierSpeedBoost.Value; } }

        // Allies get the same barrier as the caster: a fraction of her full combined health.
        public static float BarrierAmount(RoR2.HealthComponent health, float fraction)
        {
            // A missing or destroyed HealthComponent fails Unity's bool check and yields 0.
            // Example: fullCombinedHealth 250 with fraction 0.2 gives a barrier of 50.
            return health ? health.fullCombinedHealth * fraction : 0f;
        }
        public const string prismaticBarrierCastSound = "Play_Lux_sfx_PrismaticWave_OnCast";
        public const string prismaticBarrierVoice = "Play_Lux_vo_Spell3DWCast";
        public const string prismaticBarrierShieldSound = "Play_Lux_sfx_PrismaticWaveShield_buffactivate";
        public const float prismaticBarrierWandEndOffset = 1.26f;
        public const float prismaticBarrierShieldHeightFactor = 1.15f;

        /// <summary>
        /// Shown in the Final Spark text as the channel time in seconds before the laser fires.
        /// </summary>
        public const float finalSparkChargeDuration = 1f;
        public const float finalSparkRecoveryDuration = 0.6f;
        public const float finalSparkRange = 600f;
        public const float finalSparkRadius = 3f;
        public const float finalSparkForce = 1500f;
        public const float finalSparkMoveSpeedMultiplier = 0.2f;
        public static float finalSparkDamageCoefficient { get { return LuxConfig.finalSparkDamage.Value; } }
        public static float finalSparkCooldown { get { return LuxConfig.finalSparkCooldown.Value; } }
        public static float finalSparkProcCoefficient { get { return LuxConfig.finalSparkProc.Value; } }
        public const string finalSparkChargeSound = "Play_Lux_sfx_R_OnCast";

        // Illumination passive
        public const float illuminationDuration = 6f;
        /// <summary>
        /// Scaled by 100 in the Illumination text, so a value of 1.5 reads as 150%.
        /// </summary>
        public static float illuminationDamageCoefficient { get { return LuxConfig.illuminationDamage.Value; } }
        public static float illuminationProcCoefficient { get { return LuxConfig.illuminationProc.Value; } }
        public const string illuminationPopSound = "Play_Lux_sfx_IlluminationPassive_hit";

        // Lobby chatter + death
        public const string lobbySelectVoice = "Play_Lux_vo_Move2DFirst";
        public const string deathSound = "Play_Lux_sfx_Death3D_cast";
        public const string deathVoice = "Play_Lux_vo_Death3D";

        public const float finalSparkWarningWidth = 0.5f;
        public const string finalSparkVoice = "Play_Lux_vo_Spell3DRCast";
        public const string finalSparkFireSound = "";
    }
}
