using System;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace LuxMod.Survivors.Lux.SkillStates
{
    /// <summary>
    /// Charged ultimate: tracks the aim for ChargeDuration, fires once, then holds through
    /// RecoveryDuration before returning to the main state.
    /// </summary>
    public class FinalSpark : BaseSkillState
    {
		public static float ChargeDuration = LuxStaticValues.finalSparkChargeDuration;
		public static float RecoveryDuration = LuxStaticValues.finalSparkRecoveryDuration;
		public static string MuzzleName = "Muzzle";

		// The beam is world-space and fires straight down the cast ray from a point just in
		// front of the muzzle — not along the (offset) muzzle forward — so the damage volume,
		// the windup warning and the visible laser all stay in line with where the player
		// actually aims.
		private const float BeamStartMin = 0.6f;

		private Ray beamRay;
		private bool hasFired;
		private bool warningOn = true;
		private float previousWalkPenalty;
		private GameObject beamInstance;
		private GameObject groundInstance;
		private Transform muzzle;
		private GameObject warningInstance;
		private LineRenderer warningLine;
		private float warningFlashTimer;

		public override void OnEnter()
		{
			base.OnEnter();
			beamRay = GetAimRay();
			muzzle = FindModelChild(MuzzleName);
			// Keeps the body aimed for the whole cast plus a second after it.
			characterBody.SetAimTimer(ChargeDuration + RecoveryDuration + 1f);
			PlayAnimation("FullBody, Override", "Spell4", "Spell4.playbackRate", ChargeDuration + RecoveryDuration);
			Util.PlaySound("Play_Lux_sfx_R_OnCast", base.gameObject);
			Util.PlaySound("Play_Lux_vo_Spell3DRCast", base.gameObject);

			// Slowed down while the beam is charging and firing.
			if (characterMotor)
			{
				// Saved so OnExit can put back whatever penalty was in force before the cast.
				previousWalkPenalty = characterMotor.walkSpeedPenaltyCoefficient;
				characterMotor.walkSpeedPenaltyCoefficient = LuxStaticValues.finalSparkMoveSpeedMultiplier;
			}

			SpawnLocalEffects();
		}

		private void SpawnLocalEffects()
		{
			if (LuxAssets.finalSparkBeamPrefab)
			{
				Ray visual = VisualRay();
				beamInstance = UnityEngine.Object.Instantiate(LuxAssets.finalSparkBeamPrefab, visual.origin, Util.QuaternionSafeLookRotation(visual.direction));
			}

			if (LuxAssets.finalSparkGroundPrefab)
			{
				groundInstance = UnityEngine.Object.Instantiate(LuxAssets.finalSparkGroundPrefab, characterBody.footPosition, YawOf(beamRay.direction));
			}

			if (LuxAssets.finalSparkWarningLaserPrefab)
			{
				warningInstance = UnityEngine.Object.Instantiate(LuxAssets.finalSparkWarningLaserPrefab);
				warningLine = warningInstance.GetComponentInChildren<LineRenderer>();
				if (warningLine)
				{
					warningLine.useWorldSpace = true;
					warningLine.positionCount = 2;
				}
				UpdateWarning();
			}

			if (LuxAssets.finalSparkCastEffect)
			{
				EffectManager.SpawnEffect(LuxAssets.finalSparkCastEffect, new EffectData
				{
					origin = muzzle ? muzzle.position : beamRay.origin,
					rotation = Util.QuaternionSafeLookRotation(beamRay.direction)
				}, false);
			}
		}

		// World point the beam (and its damage volume/ground) runs from — just in front of the
		// muzzle, or a short way out along the ray if the muzzle sits behind the cast ray.
		private Vector3 BeamStart()
		{
			float beamStart = BeamStartMin;
			if (muzzle)
			{
				// Projection of the muzzle onto the cast ray; the start is never nearer than
				// BeamStartMin. Example: a muzzle 1.2m along the ray starts the beam at 1.2m, one
				// 0.3m along starts it at 0.6m.
				beamStart = Mathf.Max(beamStart, Vector3.Dot(muzzle.position - beamRay.origin, beamRay.direction));
			}
			return beamRay.GetPoint(beamStart);
		}

		// Ray the visible beam travels along: from BeamStart down the (muzzle-corrected) cast ray.
		private Ray VisualRay()
		{
			return new Ray(BeamStart(), beamRay.direction);
		}

		private void PlaceVisuals()
		{
			if (beamInstance)
			{
				Ray visual = VisualRay();
				beamInstance.transform.SetPositionAndRotation(visual.origin, Util.QuaternionSafeLookRotation(visual.direction));
			}
			if (groundInstance)
			{
				groundInstance.transform.SetPositionAndRotation(characterBody.footPosition, YawOf(beamRay.direction));
			}
		}

		// The windup warning laser: a line from the beam's start out to the first world
		// surface it would hit (or 600m out). It widens with the charge, then flashes on/off
		// for the last moments before firing.
		private void UpdateWarning()
		{
			if (!warningLine)
			{
				return;
			}

			Vector3 start = BeamStart();
			Vector3 end = beamRay.GetPoint(LuxStaticValues.finalSparkRange);
			RaycastHit hit;
			// Only world geometry stops the warning line; characters do not shorten it.
			if (Physics.Raycast(beamRay, out hit, LuxStaticValues.finalSparkRange, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
			{
				end = hit.point;
			}
			warningLine.SetPosition(0, start);
			warningLine.SetPosition(1, end);

			float width;
			// With ChargeDuration 1, the width ramps for the first 0.7s and flashes for the last
			// 0.3s.
			if (ChargeDuration - age > 0.3f)
			{
				// Building up: narrow now, fills in with the charge.
				width = Mathf.Clamp01(age / ChargeDuration);
			}
			else
			{
				// Time.deltaTime because this runs from Update, not FixedUpdate.
				warningFlashTimer -= Time.deltaTime;
				if (warningFlashTimer <= 0)
				{
					warningOn = !warningOn;
					// Toggles roughly every 1/30s, so one on/off cycle takes about two frames at
					// 30 fps.
					warningFlashTimer = 0.033333335f;
				}
				width = warningOn ? 1f : 0f;
			}
			width *= LuxStaticValues.finalSparkWarningWidth;
			warningLine.startWidth = width;
			warningLine.endWidth = width;
		}

		// Yaw-only rotation so the beam and the splash fans line up with the body without
		// tilting into the ground when the player aims steeply.
		private static Quaternion YawOf(Vector3 direction)
		{
			Vector3 flat = Vector3.ProjectOnPlane(direction, Vector3.up);
			// A straight-up or straight-down aim has no horizontal part, so identity is used
			// instead of LookRotation on a near-zero vector.
			if (flat.sqrMagnitude <= 0.0001f)
			{
				return Quaternion.identity;
			}
			return Quaternion.LookRotation(flat);
		}

		public override void Update()
		{
			base.Update();
			// Once fired the beam stays put; until then it tracks the aim every frame.
			if (hasFired)
			{
				return;
			}
			beamRay = GetAimRay();
			PlaceVisuals();
			UpdateWarning();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// hasFired guards this so Fire runs only once, even though fixedAge keeps growing
			// through recovery.
			if (!hasFired && fixedAge >= ChargeDuration)
			{
				Fire();
			}
			if (fixedAge >= ChargeDuration + RecoveryDuration && isAuthority)
			{
				outer.SetNextStateToMain();
			}
		}

		private void Fire()
		{
			hasFired = true;
			// The aim is re-read at the moment of firing, so the shot matches the last frame's
			// aim, not the last Update's.
			beamRay = GetAimRay();
			PlaceVisuals();

			if (groundInstance)
			{
				Vector3 beamStart = BeamStart();
				// Includes inactive children, so burn strips under disabled objects still get
				// shaped.
				foreach (LuxMod.Survivors.Lux.Components.LuxGroundBurn burn in groundInstance.GetComponentsInChildren<LuxMod.Survivors.Lux.Components.LuxGroundBurn>(true))
					burn.Conform(beamStart, beamRay.direction);
			}

			if (warningInstance)
			{
				UnityEngine.Object.Destroy(warningInstance);
			}

			if (beamInstance)
			{
				LuxMod.Survivors.Lux.Components.LuxSparkVolume volume = beamInstance.GetComponentInChildren<LuxMod.Survivors.Lux.Components.LuxSparkVolume>();
				if (volume)
				{
					volume.Fire();
				}
			}

			// Visuals above run on every client; only the authority deals the damage.
			if (!isAuthority)
			{
				return;
			}

			AddRecoil(-2f, -3f, -1f, 1f);
			BulletAttack bulletAttack = new BulletAttack
			{
				owner = base.gameObject,
				weapon = base.gameObject,
				origin = beamRay.origin,
				aimVector = beamRay.direction,
				minSpread = 0f,
				maxSpread = 0f,
				bulletCount = 1U,
				damage = LuxStaticValues.finalSparkDamageCoefficient * damageStat,
				force = LuxStaticValues.finalSparkForce,
				falloffModel = BulletAttack.FalloffModel.None,
				maxDistance = LuxStaticValues.finalSparkRange,
				// Broad sweep: the beam reads as a ~6m fan at the target so it actually hits.
				radius = LuxStaticValues.finalSparkRadius,
				smartCollision = true
			};
			// An empty stopper mask lets the shot pass through everything along its full 600m.
			bulletAttack.stopperMask = default(LayerMask);
			bulletAttack.hitMask = LayerIndex.entityPrecise.mask;
			bulletAttack.procCoefficient = LuxStaticValues.finalSparkProcCoefficient;
			bulletAttack.isCrit = RollCrit();
			bulletAttack.damageType = DamageTypeCombo.GenericSpecial;
			bulletAttack.hitEffectPrefab = LuxAssets.finalSparkHitEffect;
			bulletAttack.Fire();
		}

		public override void OnExit()
		{
			if (warningInstance)
			{
				UnityEngine.Object.Destroy(warningInstance);
			}
			// If something interrupted the charge before it fired, nothing fires — clean up the
			// local previews. (Once fired, the shot effects finish out on their own emitters.)
			if (!hasFired)
			{
				if (beamInstance)
				{
					UnityEngine.Object.Destroy(beamInstance);
				}
				if (groundInstance)
				{
					UnityEngine.Object.Destroy(groundInstance);
				}
			}
			if (characterMotor)
			{
				characterMotor.walkSpeedPenaltyCoefficient = previousWalkPenalty;
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Before firing only a PrioritySkill or higher can break the charge; after firing a
			// Skill-level interrupt is enough.
			return hasFired ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
		}
    }
}
