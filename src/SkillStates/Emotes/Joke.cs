/*
 * One-shot joke emote; the fields are set before base.OnEnter because it reads them to time the
 * clip and play the voice.
 */
using UnityEngine;
using RoR2;
using EntityStates;

namespace LuxMod.Survivors.Lux.SkillStates.Emotes
{
    public class Joke : BaseEmote
    {
        public override void OnEnter()
        {
            animString = "Joke";

            clipName = "lux_joke";
            soundString = "Play_Lux_vo_Joke3DGeneral";

            base.OnEnter();
        }
    }
}
