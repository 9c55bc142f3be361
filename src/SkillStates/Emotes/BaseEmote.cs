using System;
using UnityEngine;
using RoR2;
using EntityStates;

namespace LuxMod.Survivors.Lux.SkillStates.Emotes
{
    /// <summary>
    /// Shared emote state. Subclasses fill animString, clipName, soundString and loop before
    /// calling base.OnEnter.
    /// </summary>
    public class BaseEmote : BaseState
    {
        protected string animString;
        protected string clipName;
        protected string soundString;
        protected bool loop = false;

        private float duration;
        private uint activePlayID;

        private Animator animator;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        // Framed on her from the front, pitch-limited so she can't be looked down at.
        // (Cameras face -Z, so idealLocalCameraPos is in front of her while the body
        // faces +Z.)
        private static readonly CharacterCameraParamsData EmoteCamera = new CharacterCameraParamsData
        {
            minPitch = -70f,
            maxPitch = 70f,
            wallCushion = 0.1f,
            pivotVerticalOffset = 1.37f,
            idealLocalCameraPos = new Vector3(0f, -0.4f, -7f)
        };

        public override void OnEnter()
        {
            base.OnEnter();

            animator = GetModelAnimator();

            if (characterBody)
            {
                characterBody.hideCrosshair = true;
            }

            if (GetAimAnimator())
            {
                GetAimAnimator().enabled = false;
            }

            SetAimLayers(0f);

            // Looping emotes get MaxValue so fixedAge never reaches it; only input or an interrupt
            // ends them.
            duration = loop ? float.MaxValue : ClipLength();

            // Passing the clip length as the duration keeps playback at normal speed for one full
            // pass.
            PlayAnimation("FullBody, Override", animString, "Emote.playbackRate", loop ? ClipLength() : duration);

            // Voice lines can be turned off in the config.
            if (!String.IsNullOrEmpty(soundString) && LuxConfig.voiceLines.Value)
            {
                // The play ID is kept so OnExit can cut the line short.
                activePlayID = Util.PlaySound(soundString, base.gameObject);
            }

            // Camera ease the moment the animation takes over.
            if (cameraTargetParams)
            {
                cameraHandle = cameraTargetParams.AddParamsOverride(
                    new CameraTargetParams.CameraParamsOverrideRequest
                    {
                        cameraParamsData = EmoteCamera,
                        priority = 0f
                    },
                    0.5f);
            }
        }

        public override void OnExit()
        {
            if (cameraTargetParams)
            {
                // The override handle is removed on exit, so the camera eases back over 0.2s.
                cameraTargetParams.RemoveParamsOverride(cameraHandle, 0.2f);
            }

            if (characterBody)
            {
                characterBody.hideCrosshair = false;
            }

            if (GetAimAnimator())
            {
                GetAimAnimator().enabled = true;
            }

            SetAimLayers(1f);

            // Clears the full-body layer so the emote pose does not linger.
            PlayAnimation("FullBody, Override", "BufferEmpty");

            if (activePlayID != 0)
            {
                AkSoundEngine.StopPlayingID(activePlayID);
            }

            base.OnExit();
        }

        // Emote keys keep working during an emote, so one emote can be swapped straight
        // into the next. The dance key is ignored while already dancing.
        public override void Update()
        {
            base.Update();

            // Emote swaps only happen on the ground, matching LuxMain.
            if (!isAuthority || !characterMotor || !characterMotor.isGrounded)
            {
                return;
            }

            BaseEmote emote = LuxMain.EmoteForKey(this is Dance);
            if (emote != null)
            {
                outer.SetInterruptState(emote, InterruptPriority.Any);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
            {
                return;
            }

            bool endEmote = false;

            // Looping emotes never run out on their own; interrupts handle them.
            if (fixedAge >= duration)
            {
                endEmote = true;
            }

            // Leaving the ground ends the emote, whatever the cause.
            if (characterMotor && !characterMotor.isGrounded)
            {
                endEmote = true;
            }

            // Any ability, jump or movement input ends it, straight back to the main state.
            if (inputBank)
            {
                if (inputBank.skill1.down || inputBank.skill2.down || inputBank.skill3.down || inputBank.skill4.down)
                {
                    endEmote = true;
                }
                if (inputBank.jump.down)
                {
                    endEmote = true;
                }
                // Any nonzero move input counts, however small.
                if (inputBank.moveVector != Vector3.zero)
                {
                    endEmote = true;
                }
            }

            if (endEmote)
            {
                outer.SetNextStateToMain();
            }
        }

        // Anything may interrupt an emote.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        // Length of the clip named clipName in the animator's controller, or 3s if it
        // isn't found.
        private float ClipLength()
        {
            if (animator && animator.runtimeAnimatorController)
            {
                foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
                {
                    if (clip && clip.name == clipName)
                    {
                        return clip.length;
                    }
                }
            }

            return 3f;
        }

        // Weight 0 mutes the aim layers, 1 restores them.
        private void SetAimLayers(float weight)
        {
            if (!animator)
            {
                return;
            }

            // Layers that are not present (index -1) are skipped.
            foreach (string layerName in new string[] { "AimPitch", "AimYaw" })
            {
                int layerIndex = animator.GetLayerIndex(layerName);
                if (layerIndex >= 0)
                {
                    animator.SetLayerWeight(layerIndex, weight);
                }
            }
        }
    }
}
