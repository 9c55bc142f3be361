using JetBrains.Annotations;
using LuxMod.Survivors.Lux.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Skill that fires a singularity, or with one active, is recast to detonate it regardless of
/// cooldown.
/// </summary>
public class LuxLucentSingularitySkillDef : SkillDef
{
	private class InstanceData : BaseSkillInstanceData
	{
		public LuxSingularityTracker tracker;
	}

	public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
	{
		LuxSingularityTracker component = ((Component)skillSlot).GetComponent<LuxSingularityTracker>();
		return new InstanceData
		{
			tracker = component
		};
	}

	private static bool HasActiveSingularity(GenericSkill skillSlot)
	{
		LuxSingularityTracker luxSingularityTracker = (skillSlot.skillInstanceData as InstanceData)?.tracker;
		// The unity null check covers a tracker destroyed after it was cached.
		return (object)luxSingularityTracker != null && (bool)luxSingularityTracker && luxSingularityTracker.HasActiveSingularity;
	}

	public override bool IsReady([NotNull] GenericSkill skillSlot)
	{
		// Reports ready while a zone exists so the recast works even with no stock.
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
			skillSlot.stateMachine.SetInterruptState(new LucentSingularityDetonate(), interruptPriority);
		}
		else
		{
			base.OnExecute(skillSlot);
		}
	}
}
