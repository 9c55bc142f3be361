/*
 * Passes the Lux skill, death, main-body and emote state types to Content.AddEntityState so they
 * are registered together; LuxSurvivor.InitializeCharacter calls Init once, after the base
 * character setup and before the skill definitions that name these types are built.
 */
using UnityEngine;
using EntityStates;
using LuxMod.Survivors.Lux.SkillStates;
using LuxMod.Modules;

namespace LuxMod.Survivors.Lux
{
    public static class LuxStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(LightBinding));
            Content.AddEntityState(typeof(LucentSingularity));
            Content.AddEntityState(typeof(LucentSingularityDetonate));
            Content.AddEntityState(typeof(PrismaticBarrier));
            Content.AddEntityState(typeof(FinalSpark));
            Content.AddEntityState(typeof(LuxDeathState));
            Content.AddEntityState(typeof(LuxMain));

            Content.AddEntityState(typeof(SkillStates.Emotes.Taunt));
            Content.AddEntityState(typeof(SkillStates.Emotes.Joke));
            Content.AddEntityState(typeof(SkillStates.Emotes.Laugh));
            Content.AddEntityState(typeof(SkillStates.Emotes.Dance));
        }
    }
}
