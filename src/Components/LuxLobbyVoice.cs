/*
 * Plays the sound named by soundString on this object each time it is enabled, unless the name is
 * null or empty.
 */
using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components;

public class LuxLobbyVoice : MonoBehaviour
{
	public string soundString = "Play_Lux_vo_Move2DFirst";

	private void OnEnable()
	{
		if (!string.IsNullOrEmpty(soundString))
		{
			Util.PlaySound(soundString, gameObject);
		}
	}
}
