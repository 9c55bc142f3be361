using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Orb that flies out, returns to its owner and gives barrier to allies it passes on each leg.
/// </summary>
[RequireComponent(typeof(ProjectileController))]
public class LuxPrismaticBarrierProjectile : MonoBehaviour
{
	public float speed = 50f;

	public float maxDistance = 30f;

	public float radius = 2.5f;

	public float barrierFraction = 0.2f;

	public GameObject shieldEffectPrefab;

	private ProjectileController controller;

	private Rigidbody rigidBody;

	private Vector3 startPosition;

	private bool returning;

	private float age;

	private readonly HashSet<HealthComponent> shieldedThisPass = new HashSet<HealthComponent>();

	private void Awake()
	{
		controller = ((Component)this).GetComponent<ProjectileController>();
		rigidBody = ((Component)this).GetComponent<Rigidbody>();
	}

	private void Start()
	{
		startPosition = ((Component)this).transform.position;
	}

	private void FixedUpdate()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		float fixedDeltaTime = Time.fixedDeltaTime;
		age += fixedDeltaTime;
		Vector3 position = rigidBody.position;
		Vector3 vector;
		if (!returning)
		{
			vector = ((Component)this).transform.forward;
			// A wall just ahead or reaching maxDistance turns it back; the set is cleared so
			// allies can be shielded again on the way back.
			if (Physics.Raycast(position, vector, speed * fixedDeltaTime + 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) || (position - startPosition).sqrMagnitude >= maxDistance * maxDistance)
			{
				returning = true;
				shieldedThisPass.Clear();
			}
		}
		GameObject owner = controller.owner;
		if (returning)
		{
			CharacterBody characterBody = (owner ? owner.GetComponent<CharacterBody>() : null);
			// Timeout is 3 × 30 / 50 + 2 = 3.8 seconds by default, or immediately if the owner is
			// gone.
			if (!characterBody || age > 3f * maxDistance / Mathf.Max(speed, 1f) + 2f)
			{
				Object.Destroy(((Component)this).gameObject);
				return;
			}
			Vector3 vector2 = characterBody.corePosition - position;
			if (vector2.magnitude <= Mathf.Max(1.5f, speed * fixedDeltaTime))
			{
				// Final pass at arrival; the owner itself is always excluded.
				ShieldAlliesAround(position, owner);
				Object.Destroy(((Component)this).gameObject);
				return;
			}
			vector = vector2.normalized;
		}
		else
		{
			vector = ((Component)this).transform.forward;
		}
		rigidBody.velocity = vector * speed;
		((Component)this).transform.rotation = Util.QuaternionSafeLookRotation(vector);
		ShieldAlliesAround(position, owner);
	}

	private void ShieldAlliesAround(Vector3 position, GameObject owner)
	{
		TeamMask teams = default(TeamMask);
		teams.AddTeam(controller.teamFilter.teamIndex);
		SphereSearch sphereSearch = new SphereSearch
		{
			origin = position,
			radius = radius,
			mask = LayerIndex.entityPrecise.mask,
			queryTriggerInteraction = QueryTriggerInteraction.Collide
		};
		HurtBox[] hurtBoxes = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(teams).FilterCandidatesByDistinctHurtBoxEntities()
			.GetHurtBoxes();
		foreach (HurtBox hurtBox in hurtBoxes)
		{
			HealthComponent healthComponent = hurtBox.healthComponent;
			if ((bool)healthComponent && healthComponent.alive && !(((Component)healthComponent).gameObject == owner) && shieldedThisPass.Add(healthComponent))
			{
				// Barrier is 20% of full combined health by default, given once per ally per leg.
				healthComponent.AddBarrier(healthComponent.fullCombinedHealth * barrierFraction);
				CharacterBody body = healthComponent.body;
				if ((bool)shieldEffectPrefab && (bool)body)
				{
					EffectData obj = new EffectData
					{
						origin = body.corePosition,
						scale = LuxAssets.PrismaticBarrierShieldScale(body)
					};
					obj.SetNetworkedObjectReference(((Component)body).gameObject);
					EffectManager.SpawnEffect(shieldEffectPrefab, obj, transmit: true);
				}
			}
		}
	}
}
