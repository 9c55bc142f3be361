/*
 * Looping dance emote: with loop set, BaseEmote never times it out, so only input, leaving the
 * ground or another emote ends it.
 */
using UnityEngine;
using RoR2;
using EntityStates;

namespace LuxMod.Survivors.Lux.SkillStates.Emotes
{
    public class Dance : BaseEmote
    {
        public override void OnEnter()
        {
            animString = "Dance";

            clipName = "lux_dance_60fps";
            loop = true;

            base.OnEnter();
        }
    }
}
