using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Client visual for the mark that removes itself when the target dies or the debuff lapses, and
/// keeps one instance per parent.
/// </summary>
public class LuxIlluminationMarkVisual : MonoBehaviour
{
	private CharacterBody body;

	private bool checkedDuplicates;

	private float age;

	private void OnEnable()
	{
		checkedDuplicates = false;
		age = 0f;
		body = null;
	}

	private void LateUpdate()
	{
		age += Time.deltaTime;
		Transform parent = base.transform.parent;
		if (!parent)
		{
			// An unparented visual is given one second to be attached before it is removed.
			if (age > 1f)
			{
				Object.Destroy(base.gameObject);
			}
		}
		else
		{
			if (!body)
			{
				body = ((Component)parent).GetComponent<CharacterBody>();
			}
			if (LuxRootEffectReplacer.TargetDied(body))
			{
				LuxRootEffectReplacer.ClearAndDestroy(base.gameObject);
			}
			else
			{
				// Runs once; a newer copy yields to one that has already checked, so the oldest
				// visual survives.
				if (!checkedDuplicates)
				{
					checkedDuplicates = true;
					LuxIlluminationMarkVisual[] componentsInChildren = ((Component)parent).GetComponentsInChildren<LuxIlluminationMarkVisual>();
					foreach (LuxIlluminationMarkVisual luxIlluminationMarkVisual in componentsInChildren)
					{
						if ((Object)luxIlluminationMarkVisual != (Object)this && (Object)luxIlluminationMarkVisual.transform.parent == (Object)parent && luxIlluminationMarkVisual.checkedDuplicates)
						{
							Object.Destroy(base.gameObject);
							return;
						}
					}
				}
				// The 0.5 second grace lets the buff replicate to clients before its absence
				// removes the visual.
				if (age > 0.5f && (!body || !body.HasBuff(LuxBuffs.illuminationDebuff)))
				{
					Object.Destroy(base.gameObject);
				}
			}
		}
	}
}
