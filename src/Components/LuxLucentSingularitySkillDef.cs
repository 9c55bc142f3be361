using System;
using JetBrains.Annotations;
using LuxMod.Survivors.Lux.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Skill that fires a singularity, or with one active, is recast to detonate it regardless of
/// cooldown.
/// Secondary skill: the first press summons the singularity; while one is up the same skill becomes
/// the detonation trigger. The skill shows ready on that second press regardless of its cooldown.
/// </summary>
public class LuxLucentSingularitySkillDef : SkillDef
{
	/// <summary>Per-slot state: which Lucent Singularity tracker this skill watches.</summary>
	private class InstanceData : BaseSkillInstanceData
	{
		public LuxSingularityTracker tracker;
	}

	public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
	{
		// The tracker is looked up once, when the skill is assigned. If the body has no
		// LuxSingularityTracker, the skill behaves like a plain SkillDef.
		return new InstanceData
		{
			tracker = skillSlot.GetComponent<LuxSingularityTracker>()
		};
	}

	private static bool HasActiveSingularity(GenericSkill skillSlot)
	{
		LuxSingularityTracker luxSingularityTracker = (skillSlot.skillInstanceData as InstanceData)?.tracker;
		// The unity null check covers a tracker destroyed after it was cached.
		// Unity's null check also treats a destroyed tracker as absent.
		return luxSingularityTracker && luxSingularityTracker.HasActiveSingularity;
	}

	public override bool IsReady([NotNull] GenericSkill skillSlot)
	{
		// Reports ready while a zone exists so the recast works even with no stock.
		// While a singularity is up, the skill reports ready even with no stock or an
		// unfinished cooldown.
		if (HasActiveSingularity(skillSlot))
		{
			return true;
		}
		return base.IsReady(skillSlot);
	}

	public override bool CanExecute([NotNull] GenericSkill skillSlot)
	{
		if (!HasActiveSingularity(skillSlot))
		{
			return base.CanExecute(skillSlot);
		}
		// While a singularity is up, the skill only needs to be able to interrupt into the detonate state.
		EntityStateMachine stateMachine = skillSlot.stateMachine;
		if (!stateMachine)
		{
			return false;
		}
		// A pending state blocks the recast so two requests cannot stack in one frame.
		if (!stateMachine.HasPendingState())
		{
			return stateMachine.CanInterruptState(interruptPriority);
		}
		return false;
	}

	public override void OnExecute([NotNull] GenericSkill skillSlot)
	{
		if (HasActiveSingularity(skillSlot))
		{
			// base.OnExecute is skipped here, so the detonate press spends no stock and does
			// not enter the skill's normal activation state.
			skillSlot.stateMachine.SetInterruptState(new LucentSingularityDetonate(), interruptPriority);
		}
		else
		{
			base.OnExecute(skillSlot);
		}
	}
}
