using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Server-driven bolt that sweeps from its last to its current position each step, so fast movement
/// cannot tunnel past targets.
/// </summary>
[RequireComponent(typeof(ProjectileController))]
public class LuxLightBindingProjectile : MonoBehaviour
{
	public float radius = 1.2f;

	public int maxTargets = 2;

	public float rootDuration = 1f;

	public GameObject rootEffectPrefab;

	public float rootEffectReferenceRadius = 1.17f;

	public GameObject worldImpactEffectPrefab;

	private ProjectileController controller;

	private ProjectileDamage projectileDamage;

	private Vector3 lastPosition;

	private readonly List<HealthComponent> hitTargets = new List<HealthComponent>();

	private void Awake()
	{
		controller = ((Component)this).GetComponent<ProjectileController>();
		projectileDamage = ((Component)this).GetComponent<ProjectileDamage>();
	}

	private void Start()
	{
		lastPosition = ((Component)this).transform.position;
	}

	private void FixedUpdate()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		Vector3 vector = ((Component)this).transform.position;
		Vector3 vector2 = vector - lastPosition;
		float magnitude = vector2.magnitude;
		if (magnitude > 0.0001f)
		{
			Vector3 direction = vector2 / magnitude;
			float num = magnitude;
			// A thin world cast, a quarter of the radius, limits the entity sweep to before the
			// wall, so foes behind walls are not hit.
			bool flag = Physics.SphereCast(lastPosition, radius * 0.25f, direction, out var hitInfo, magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
			if (flag)
			{
				num = hitInfo.distance;
			}
			RaycastHit[] array = Physics.SphereCastAll(lastPosition, radius, direction, num, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
			// SphereCastAll returns hits in no set order; sorting makes maxTargets take the
			// nearest foes along the path.
			Array.Sort(array, (RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
			RaycastHit[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				RaycastHit raycastHit = array2[i];
				HurtBox hurtBox = (raycastHit.collider ? ((Component)raycastHit.collider).GetComponent<HurtBox>() : null);
				if (!hurtBox)
				{
					continue;
				}
				HealthComponent healthComponent = hurtBox.healthComponent;
				// Each health component is hit once, and the owner and blocked friendly targets
				// are skipped.
				if ((bool)healthComponent && healthComponent.alive && !hitTargets.Contains(healthComponent) && (!controller.owner || !(((Component)healthComponent).gameObject == controller.owner)) && FriendlyFireManager.ShouldDirectHitProceed(healthComponent, controller.teamFilter.teamIndex))
				{
					hitTargets.Add(healthComponent);
					// A zero distance means the sphere started overlapping, where the hit point is
					// not usable, so the hurtbox position is taken instead.
					Vector3 point = ((raycastHit.distance > 0f) ? raycastHit.point : ((Component)hurtBox).transform.position);
					HitTarget(healthComponent, point, direction);
					// The bolt is destroyed at the cap; with the default of 2 it roots at most two
					// foes.
					if (hitTargets.Count >= maxTargets)
					{
						Object.Destroy(((Component)this).gameObject);
						return;
					}
				}
			}
			if (flag)
			{
				if ((bool)worldImpactEffectPrefab)
				{
					EffectData effectData = new EffectData
					{
						origin = hitInfo.point,
						rotation = Util.QuaternionSafeLookRotation(-direction)
					};
					EffectManager.SpawnEffect(worldImpactEffectPrefab, effectData, transmit: true);
				}
				Object.Destroy(((Component)this).gameObject);
				return;
			}
		}
		// Only moved forward after a full sweep, so the next step starts where this one ended.
		lastPosition = vector;
	}

	private void HitTarget(HealthComponent healthComponent, Vector3 point, Vector3 direction)
	{
		DamageInfo damageInfo = new DamageInfo
		{
			attacker = controller.owner,
			inflictor = ((Component)this).gameObject,
			damage = projectileDamage.damage,
			crit = projectileDamage.crit,
			force = direction * projectileDamage.force,
			procChainMask = controller.procChainMask,
			procCoefficient = controller.procCoefficient,
			position = point,
			damageColorIndex = projectileDamage.damageColorIndex,
			damageType = projectileDamage.damageType
		};
		healthComponent.TakeDamage(damageInfo);
		GlobalEventManager.instance.OnHitEnemy(damageInfo, ((Component)healthComponent).gameObject);
		GlobalEventManager.instance.OnHitAll(damageInfo, ((Component)healthComponent).gameObject);
		CharacterBody body = healthComponent.body;
		// A foe killed by the hit gets no root or effect.
		if (!body || !healthComponent.alive)
		{
			return;
		}
		if (rootDuration > 0f)
		{
			body.AddTimedBuff(RoR2Content.Buffs.Entangle, rootDuration);
		}
		if ((bool)rootEffectPrefab)
		{
			EffectData obj = new EffectData
			{
				origin = body.footPosition,
				scale = Mathf.Clamp(body.radius / Mathf.Max(rootEffectReferenceRadius, 0.01f), 0.6f, 6f)
			};
			obj.SetNetworkedObjectReference(((Component)body).gameObject);
			EffectManager.SpawnEffect(rootEffectPrefab, obj, transmit: true);
		}
	}
}
