/*
 * Awake gathers every child TrailRenderer and silences it. OnEnable spawns a separate world-space
 * clone of each one. LateUpdate then moves each clone to its source, and OnDisable stops emission
 * and destroys the clones once their trails have faded. The trails and sources lists share
 * indices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuxMod.Survivors.Lux.Components
{
    // Each child TrailRenderer is replaced by an unparented clone that follows its source's
    // position, so the trail is drawn in world space. The first placement emits nothing.
    public class LuxTrailFollower : MonoBehaviour
    {
        private readonly List<TrailRenderer> trails = new List<TrailRenderer>();
        private TrailRenderer[] sources;
        private bool placed;

        private void Awake()
        {
            sources = GetComponentsInChildren<TrailRenderer>(true);
            foreach (var s in sources) { s.emitting = false; s.enabled = false; }
        }

        private void OnEnable()
        {
            trails.Clear();
            placed = false;
            foreach (var s in sources)
            {
                // A null slot keeps trails aligned with sources by index for LateUpdate.
                if (!s) { trails.Add(null); continue; }
                var clone = Object.Instantiate(s.gameObject, s.transform.position, s.transform.rotation);
                // The clone has no parent, so this scale is its world scale.
                clone.transform.localScale = Vector3.one;
                var trail = clone.GetComponent<TrailRenderer>();
                // The source's scale is carried over into the clone's width.
                trail.widthMultiplier = s.widthMultiplier * Mathf.Abs(s.transform.lossyScale.x);
                trail.enabled = true;
                trail.emitting = true;
                trail.Clear();
                trails.Add(trail);
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < trails.Count; i++)
            {
                var trail = trails[i];
                if (!trail || !sources[i]) continue;
                trail.transform.position = sources[i].transform.position;
                // Clearing after the first move stops a streak from being drawn from the clone's
                // spawn point.
                if (!placed) trail.Clear();
            }
            placed = true;
        }

        private void OnDisable()
        {
            foreach (var trail in trails)
            {
                if (!trail) continue;
                trail.emitting = false;
                // Waiting the trail time plus 0.1 seconds lets the remaining trail fade out before
                // the clone is removed.
                Destroy(trail.gameObject, trail.time + 0.1f);
            }
            trails.Clear();
        }
    }
}
