/*
 * Data-only Unity component holding a public GameObject reference and RoR2 DamageSource.
 */
using RoR2;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components;

public class LuxIlluminationMark : MonoBehaviour
{
	public GameObject owner;

	public DamageSource source;
}
