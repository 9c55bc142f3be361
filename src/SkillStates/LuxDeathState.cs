using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using LuxMod;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.SkillStates
{
    public class LuxDeathState : GenericCharacterDeath
    {
		// Stop the motor so the body stays where it fell while the death clip plays.
		public override void OnEnter()
		{
			base.OnEnter();
			// Without the motor the body no longer gets moved while the clip plays.
			if (base.characterMotor)
			{
				base.characterMotor.enabled = false;
			}
		}

		public override void PlayDeathSound()
		{
			// The death cast always plays; only the voice line follows the voice toggle.
			Util.PlaySound("Play_Lux_sfx_Death3D_cast", base.gameObject);
			if (LuxConfig.voiceLines.Value)
			{
				Util.PlaySound("Play_Lux_vo_Death3D", base.gameObject);
			}
		}

		// Straight into the death clip on the body layer.
		public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
		{
			Animator modelAnimator = GetModelAnimator();
			if (!modelAnimator)
			{
				return;
			}

			// Falls back to layer 0 when there is no "Body" layer (GetLayerIndex returns -1).
			int bodyLayer = Mathf.Max(0, modelAnimator.GetLayerIndex("Body"));
			int deathStateHash = Animator.StringToHash("Death");
			// With no Death state the base class's own handling is skipped and nothing is
			// crossfaded.
			if (!modelAnimator.HasState(bodyLayer, deathStateHash))
			{
				return;
			}
			modelAnimator.CrossFadeInFixedTime(deathStateHash, crossfadeDuration, bodyLayer);

			// Blend the gesture and full-body layers out of whatever they were playing
			// (the Emote/Dance loop most visibly) while the body falls.
			int bufferEmptyStateHash = Animator.StringToHash("BufferEmpty");
			string[] upperLayerNames = new string[] { "Gesture, Override", "FullBody, Override" };
			for (int i = 0; i < upperLayerNames.Length; i++)
			{
				int layerIndex = modelAnimator.GetLayerIndex(upperLayerNames[i]);
				if (layerIndex >= 0 && modelAnimator.HasState(layerIndex, bufferEmptyStateHash))
				{
					modelAnimator.CrossFadeInFixedTime(bufferEmptyStateHash, crossfadeDuration, layerIndex);
				}
			}
		}
    }
}
