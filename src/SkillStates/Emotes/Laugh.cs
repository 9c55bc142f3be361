/*
 * One-shot laugh emote that runs for its clip's length, or the 3s fallback, with a voice line the
 * config can mute.
 */
using UnityEngine;
using RoR2;
using EntityStates;

namespace LuxMod.Survivors.Lux.SkillStates.Emotes
{
    public class Laugh : BaseEmote
    {
        public override void OnEnter()
        {
            animString = "Laugh";

            clipName = "lux_laugh_60fps";
            soundString = "Play_Lux_vo_Laugh3DGeneral";

            // Must stay last: BaseEmote.OnEnter looks up clipName and soundString as soon as it
            // runs.
            base.OnEnter();
        }
    }
}
