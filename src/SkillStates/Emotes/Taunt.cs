/*
 * One-shot taunt emote whose duration comes from the named clip; the voice line plays only while
 * voice lines are enabled.
 */
using UnityEngine;
using RoR2;
using EntityStates;

namespace LuxMod.Survivors.Lux.SkillStates.Emotes
{
    public class Taunt : BaseEmote
    {
        public override void OnEnter()
        {
            animString = "Taunt";

            clipName = "lux_taunt";
            soundString = "Play_Lux_vo_Taunt3DGeneral";

            base.OnEnter();
        }
    }
}
