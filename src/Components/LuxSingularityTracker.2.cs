using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Tracks the owner's live singularities; destroyed entries are pruned when they are read.
/// </summary>
public class LuxSingularityTracker : MonoBehaviour
{
	private readonly List<LuxLucentSingularityProjectile> active = new List<LuxLucentSingularityProjectile>();

	public bool HasActiveSingularity
	{
		get
		{
			active.RemoveAll((LuxLucentSingularityProjectile p) => !p);
			return active.Count > 0;
		}
	}

	public void Register(LuxLucentSingularityProjectile singularity)
	{
		if (!active.Contains(singularity))
		{
			active.Add(singularity);
		}
	}

	public void Unregister(LuxLucentSingularityProjectile singularity)
	{
		active.Remove(singularity);
	}

	public void DetonateAll()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		// A copy, since detonation destroys projectiles whose removal changes the list.
		LuxLucentSingularityProjectile[] array = active.ToArray();
		foreach (LuxLucentSingularityProjectile luxLucentSingularityProjectile in array)
		{
			if ((bool)luxLucentSingularityProjectile)
			{
				luxLucentSingularityProjectile.RequestDetonate();
			}
		}
	}
}
