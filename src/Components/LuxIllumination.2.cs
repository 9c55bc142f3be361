using LuxMod.Survivors.Lux;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Server-side mark-and-burst: a skill hit marks the foe, and a later hit from a different skill
/// slot by the same attacker bursts the mark.
/// </summary>
public static class LuxIllumination
{
	public static void Init()
	{
		GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
	}

	private static void OnServerDamageDealt(DamageReport report)
	{
		if (!NetworkServer.active || report == null || report.damageInfo == null)
		{
			return;
		}
		CharacterBody attackerBody = report.attackerBody;
		CharacterBody victimBody = report.victimBody;
		// Only attackers carrying a singularity tracker mark foes, and same-team hits are skipped
		// unless either side lacks a team component.
		if ((bool)attackerBody && (bool)victimBody && (bool)victimBody.healthComponent && victimBody.healthComponent.alive && (bool)attackerBody.GetComponent<LuxSingularityTracker>() && (!victimBody.teamComponent || !attackerBody.teamComponent || victimBody.teamComponent.teamIndex != attackerBody.teamComponent.teamIndex))
		{
			// Keeps only the four skill-slot bits, so item procs and other untagged damage never
			// mark or burst.
			DamageSource damageSource = report.damageInfo.damageType.damageSource & (DamageSource.Primary | DamageSource.Secondary | DamageSource.Utility | DamageSource.Special);
			if (damageSource != 0)
			{
				LuxIlluminationMark luxIlluminationMark = ((Component)victimBody).GetComponent<LuxIlluminationMark>();
				if (!luxIlluminationMark)
				{
					luxIlluminationMark = ((Component)victimBody).gameObject.AddComponent<LuxIlluminationMark>();
				}
				// Bursts only when the live buff, the owner and a different slot all match; a
				// repeat of the same skill just refreshes the mark.
				if (victimBody.HasBuff(LuxBuffs.illuminationDebuff) && luxIlluminationMark.owner == ((Component)attackerBody).gameObject && luxIlluminationMark.source != damageSource)
				{
					Detonate(attackerBody, victimBody, report.damageInfo);
				}
				// The burst may have killed the victim, and marking a dead body would spawn a
				// stray mark effect.
				if (victimBody.healthComponent.alive)
				{
					ApplyMark(attackerBody, victimBody, luxIlluminationMark, damageSource);
				}
			}
		}
	}

	private static void ApplyMark(CharacterBody attacker, CharacterBody victim, LuxIlluminationMark mark, DamageSource source)
	{
		// Clearing first keeps one stack with a fresh 6 second timer instead of stacking timed
		// buffs.
		victim.ClearTimedBuffs(LuxBuffs.illuminationDebuff);
		victim.AddTimedBuff(LuxBuffs.illuminationDebuff, 6f);
		mark.owner = ((Component)attacker).gameObject;
		mark.source = source;
		if ((bool)LuxAssets.illuminationMarkEffect)
		{
			EffectData obj = new EffectData
			{
				origin = victim.corePosition,
				scale = LuxAssets.BodyEffectScale(victim)
			};
			obj.SetNetworkedObjectReference(((Component)victim).gameObject);
			EffectManager.SpawnEffect(LuxAssets.illuminationMarkEffect, obj, transmit: true);
		}
	}

	private static void Detonate(CharacterBody attacker, CharacterBody victim, DamageInfo triggeringHit)
	{
		// The mark is removed before dealing damage so the burst cannot count as a marked hit
		// again.
		victim.ClearTimedBuffs(LuxBuffs.illuminationDebuff);
		DamageInfo damageInfo = new DamageInfo
		{
			attacker = ((Component)attacker).gameObject,
			inflictor = ((Component)attacker).gameObject,
			damage = attacker.damage * LuxStaticValues.illuminationDamageCoefficient,
			crit = attacker.RollCrit(),
			position = victim.corePosition,
			force = Vector3.zero,
			procChainMask = triggeringHit.procChainMask,
			procCoefficient = LuxStaticValues.illuminationProcCoefficient,
			damageColorIndex = DamageColorIndex.WeakPoint,
			damageType = DamageType.Generic
		};
		victim.healthComponent.TakeDamage(damageInfo);
		// TakeDamage alone does not run on-hit items; these calls give the burst the same procs as
		// a normal hit.
		GlobalEventManager.instance.OnHitEnemy(damageInfo, ((Component)victim).gameObject);
		GlobalEventManager.instance.OnHitAll(damageInfo, ((Component)victim).gameObject);
		if ((bool)LuxAssets.illuminationPopEffect)
		{
			EffectData effectData = new EffectData
			{
				origin = victim.footPosition,
				scale = LuxAssets.BodyEffectScale(victim)
			};
			EffectManager.SpawnEffect(LuxAssets.illuminationPopEffect, effectData, transmit: true);
		}
	}
}
