using System;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Zone that flies to a landing point, hovers, slows enemies and bursts on expiry or when recast.
/// </summary>
[RequireComponent(typeof(ProjectileController))]
public class LuxLucentSingularityProjectile : MonoBehaviour
{
	public float speed = 70f;

	public float maxRange = 60f;

	public float hoverHeight = 1.8f;

	public float radius = 6.5f;

	public float zoneDuration = 4f;

	public float slowInterval = 0.2f;

	public float slowDuration = 0.5f;

	public GameObject detonationEffectPrefab;

	public float detonationEffectScale = 1f;

	private ProjectileController controller;

	private ProjectileDamage projectileDamage;

	private Rigidbody rigidBody;

	private LuxSingularityTracker tracker;

	private Vector3 target;

	private bool landed;

	private bool detonated;

	private float age;

	private float zoneAge;

	private float slowTimer;

	private void Awake()
	{
		controller = ((Component)this).GetComponent<ProjectileController>();
		projectileDamage = ((Component)this).GetComponent<ProjectileDamage>();
		rigidBody = ((Component)this).GetComponent<Rigidbody>();
	}

	private void Start()
	{
		if ((bool)controller.owner)
		{
			tracker = controller.owner.GetComponent<LuxSingularityTracker>();
			if ((bool)tracker)
			{
				// Registering with the owner's tracker is what lets a recast detonate this zone
				// instead of firing a new one.
				tracker.Register(this);
			}
		}
		if (NetworkServer.active)
		{
			target = FindLandingPoint();
		}
	}

	private void OnDestroy()
	{
		if ((bool)tracker)
		{
			tracker.Unregister(this);
		}
	}

	private Vector3 FindLandingPoint()
	{
		Vector3 position = ((Component)this).transform.position;
		Vector3 forward = ((Component)this).transform.forward;
		Vector3 vector = position + forward * maxRange;
		// Looks for the first world or entity hit along the aim, ignoring the owner's own
		// hurtboxes.
		RaycastHit[] array = Physics.RaycastAll(position, forward, maxRange, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore);
		Array.Sort(array, (RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
		RaycastHit[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			RaycastHit raycastHit = array2[i];
			HurtBox component = ((Component)raycastHit.collider).GetComponent<HurtBox>();
			if (!(bool)component || !(bool)component.healthComponent || !(((Component)component.healthComponent).gameObject == controller.owner))
			{
				vector = raycastHit.point;
				break;
			}
		}
		return HoverAboveGround(vector);
	}

	private Vector3 HoverAboveGround(Vector3 point)
	{
		// Casts from 0.5 above the point down to hoverHeight + 2, so the zone hovers over nearby
		// floor and stays put over deep drops.
		if (Physics.Raycast(point + Vector3.up * 0.5f, Vector3.down, out var hitInfo, hoverHeight + 2f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
		{
			return hitInfo.point + Vector3.up * hoverHeight;
		}
		return point;
	}

	private void FixedUpdate()
	{
		if (!NetworkServer.active || detonated)
		{
			return;
		}
		float fixedDeltaTime = Time.fixedDeltaTime;
		age += fixedDeltaTime;
		if (!landed)
		{
			Vector3 position = rigidBody.position;
			Vector3 vector = target - position;
			float magnitude = vector.magnitude;
			float num = speed * fixedDeltaTime;
			Vector3 vector2 = ((magnitude > 0.001f) ? (vector / magnitude) : ((Component)this).transform.forward);
			// The cast is capped to this step's travel so the zone lands just off the wall it
			// would have crossed.
			if (Physics.Raycast(position, vector2, out var hitInfo, Mathf.Min(num, magnitude), LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
			{
				Land(HoverAboveGround(hitInfo.point + hitInfo.normal * 0.3f));
			}
			else if (magnitude <= num || age > maxRange / Mathf.Max(speed, 1f) + 1f)
			{
				Land(target);
			}
			else
			{
				rigidBody.velocity = vector2 * speed;
			}
		}
		else
		{
			zoneAge += fixedDeltaTime;
			// The timer starts at zero, so the first slow is applied on the first step after
			// landing.
			slowTimer -= fixedDeltaTime;
			if (slowTimer <= 0f)
			{
				slowTimer = slowInterval;
				SlowEnemies();
			}
			if (zoneAge >= zoneDuration)
			{
				Detonate();
			}
		}
	}

	private void Land(Vector3 point)
	{
		landed = true;
		rigidBody.velocity = Vector3.zero;
		// Kinematic so physics cannot push the landed zone away.
		rigidBody.isKinematic = true;
		rigidBody.position = point;
		((Component)this).transform.position = point;
		// Keeps only the yaw, so the landed zone sits level.
		Vector3 vector = Vector3.ProjectOnPlane(((Component)this).transform.forward, Vector3.up);
		((Component)this).transform.rotation = ((vector.sqrMagnitude > 0.0001f) ? Quaternion.LookRotation(vector) : Quaternion.identity);
	}

	private static Quaternion YawOnly(Quaternion rotation)
	{
		Vector3 vector = Vector3.ProjectOnPlane(rotation * Vector3.forward, Vector3.up);
		if (!(vector.sqrMagnitude > 0.0001f))
		{
			return Quaternion.identity;
		}
		return Quaternion.LookRotation(vector);
	}

	private void SlowEnemies()
	{
		SphereSearch sphereSearch = new SphereSearch
		{
			origin = ((Component)this).transform.position,
			radius = radius,
			mask = LayerIndex.entityPrecise.mask,
			queryTriggerInteraction = QueryTriggerInteraction.Collide
		};
		TeamMask enemyTeams = TeamMask.GetEnemyTeams(controller.teamFilter.teamIndex);
		HurtBox[] hurtBoxes = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(enemyTeams).FilterCandidatesByDistinctHurtBoxEntities()
			.GetHurtBoxes();
		foreach (HurtBox hurtBox in hurtBoxes)
		{
			CharacterBody characterBody = (hurtBox.healthComponent ? hurtBox.healthComponent.body : null);
			if ((bool)characterBody)
			{
				characterBody.AddTimedBuff(RoR2Content.Buffs.Slow50, slowDuration);
			}
		}
	}

	/// <summary>
	/// Ignored on clients; detonation is server-only.
	/// </summary>
	public void RequestDetonate()
	{
		if (NetworkServer.active)
		{
			Detonate();
		}
	}

	private void Detonate()
	{
		// Guard so the expiry and a recast in the same step cannot burst twice.
		if (!detonated)
		{
			detonated = true;
			new BlastAttack
			{
				attacker = controller.owner,
				inflictor = ((Component)this).gameObject,
				teamIndex = controller.teamFilter.teamIndex,
				baseDamage = projectileDamage.damage,
				baseForce = projectileDamage.force,
				position = ((Component)this).transform.position,
				radius = radius,
				falloffModel = BlastAttack.FalloffModel.None,
				crit = projectileDamage.crit,
				procCoefficient = controller.procCoefficient,
				procChainMask = controller.procChainMask,
				damageColorIndex = projectileDamage.damageColorIndex,
				damageType = projectileDamage.damageType,
				attackerFiltering = AttackerFiltering.NeverHitSelf
			}.Fire();
			if ((bool)detonationEffectPrefab)
			{
				EffectData effectData = new EffectData
				{
					origin = ((Component)this).transform.position,
					rotation = YawOnly(((Component)this).transform.rotation),
					scale = detonationEffectScale
				};
				EffectManager.SpawnEffect(detonationEffectPrefab, effectData, transmit: true);
			}
			Object.Destroy(((Component)this).gameObject);
		}
	}
}
