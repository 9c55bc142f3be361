using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Keeps one root effect per parent and clears them when the target dies.
/// </summary>
public class LuxRootEffectReplacer : MonoBehaviour
{
	private bool checkedSiblings;

	private CharacterBody body;

	private void OnEnable()
	{
		checkedSiblings = false;
		body = null;
	}

	private void LateUpdate()
	{
		Transform parent = base.transform.parent;
		if (!parent)
		{
			return;
		}
		if (!body)
		{
			body = ((Component)parent).GetComponentInParent<CharacterBody>();
		}
		if (TargetDied(body))
		{
			ClearAndDestroy(base.gameObject);
			return;
		}
		if (checkedSiblings)
		{
			return;
		}
		checkedSiblings = true;
		LuxRootEffectReplacer[] componentsInChildren = ((Component)parent).GetComponentsInChildren<LuxRootEffectReplacer>();
		foreach (LuxRootEffectReplacer luxRootEffectReplacer in componentsInChildren)
		{
			// Older siblings are the ones cleared, so the newest root effect stays visible.
			if (!((Object)luxRootEffectReplacer == (Object)this) && luxRootEffectReplacer.checkedSiblings && !((Object)luxRootEffectReplacer.transform.parent != (Object)parent))
			{
				ParticleSystem[] componentsInChildren2 = luxRootEffectReplacer.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem particleSystem in componentsInChildren2)
				{
					// StopEmittingAndClear removes particles already emitted, not just new
					// emission.
					particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
				}
			}
		}
	}

	/// <summary>
	/// A missing body or health component counts as alive, so effects are not cleared early.
	/// </summary>
	public static bool TargetDied(CharacterBody body)
	{
		if ((bool)body && (bool)body.healthComponent)
		{
			return !body.healthComponent.alive;
		}
		return false;
	}

	public static void ClearAndDestroy(GameObject effect)
	{
		ParticleSystem[] componentsInChildren = effect.GetComponentsInChildren<ParticleSystem>(includeInactive: true);
		foreach (ParticleSystem particleSystem in componentsInChildren)
		{
			particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
		}
		Object.Destroy(effect);
	}
}
