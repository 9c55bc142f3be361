using UnityEngine;

namespace LuxMod.Survivors.Lux.Components;

/// <summary>
/// Enables the zone visual when the projectile ghost settles after moving, or after 0.6 seconds if
/// it barely moves.
/// </summary>
public class LuxSingularityGhostSwitcher : MonoBehaviour
{
	public GameObject zone;

	public float stillTimeToLand = 0.08f;

	private Vector3 lastPosition;

	private float stillTime;

	private float age;

	private float travelled;

	private bool switched;

	private void OnEnable()
	{
		switched = false;
		stillTime = 0f;
		age = 0f;
		travelled = 0f;
		lastPosition = ((Component)this).transform.position;
		if ((bool)zone)
		{
			zone.SetActive(false);
		}
	}

	private void Update()
	{
		if (switched)
		{
			return;
		}
		Vector3 position = ((Component)this).transform.position;
		float magnitude = (position - lastPosition).magnitude;
		lastPosition = position;
		age += Time.deltaTime;
		travelled += magnitude;
		// Any frame with movement of 0.01 or more resets the stillness count.
		stillTime = ((magnitude < 0.01f) ? (stillTime + Time.deltaTime) : 0f);
		bool flag = travelled > 0.5f;
		if ((flag && stillTime >= stillTimeToLand) || (!flag && age > 0.6f))
		{
			switched = true;
			if ((bool)zone)
			{
				zone.SetActive(true);
			}
		}
	}
}
