/*
 * Main character state with emote hotkeys added: on the grounded authority, each frame asks
 * EmoteForKey for a pressed key and interrupts into that emote. BaseEmote calls the same method,
 * so the key checks are kept in one place.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using LuxMod.Survivors.Lux.SkillStates.Emotes;

namespace LuxMod.Survivors.Lux.SkillStates
{
    public class LuxMain : GenericCharacterMain
    {
		public override void Update()
		{
			base.Update();

			// Emote keys only work while grounded.
			if (!isAuthority || !characterMotor || !characterMotor.isGrounded)
			{
				return;
			}

			BaseEmote emote = EmoteForKey(false);
			if (emote != null)
			{
				outer.SetInterruptState(emote, InterruptPriority.Any);
			}
		}

		/// <summary>
		/// Keys are tested in the order taunt, joke, laugh, dance, so the first one pressed this
		/// frame wins; null when there is no local user or the UI has focus.
		/// </summary>
		internal static BaseEmote EmoteForKey(bool alreadyDancing)
		{
			LocalUser primary = LocalUserManager.GetFirstLocalUser();
			if (primary == null || primary.isUIFocused)
			{
				return null;
			}

			if (Input.GetKeyDown(LuxConfig.tauntKeybind.Value))
			{
				return new Taunt();
			}
			if (Input.GetKeyDown(LuxConfig.jokeKeybind.Value))
			{
				return new Joke();
			}
			if (Input.GetKeyDown(LuxConfig.laughKeybind.Value))
			{
				return new Laugh();
			}
			// Called from here, alreadyDancing is false; BaseEmote passes true while a Dance runs.
			if (Input.GetKeyDown(LuxConfig.danceKeybind.Value) && !alreadyDancing)
			{
				return new Dance();
			}
			return null;
		}
    }
}
