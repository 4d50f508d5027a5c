/*
 * Tracks Vulnerable objects whose non-trigger colliders are inside this object's trigger. The list
 * is re-sorted by distance whenever one enters. Each frame, closestTarget is set to the first
 * listed target with no layer-12 collider between it and this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class AimAssist : MonoBehaviour
{
    public List<Vulnerable> targets;
    public Vulnerable closestTarget;

    void Update()
    {
        // Clean any null references or destroyed gameobjects
        targets.RemoveAll(obj => obj == null);
        // Clean any inactive gameobjects
        targets.RemoveAll(obj => !obj.gameObject.activeInHierarchy);

        if (targets.Count > 0)
        {
            // Only colliders on layer 12 block the line of sight. The ray stops at the target's
            // distance, so anything behind the target is ignored.
            int layerMask = 1 << 12;
            foreach (var target in targets)
            {
                var ray = new Ray(transform.position, (target.transform.position - transform.position).normalized);
                var distance = Vector3.Distance(target.transform.position, transform.position);
                if (!Physics.Raycast(ray, distance, layerMask))
                {
                    // List order comes from the sort in OnTriggerEnter, so the first clear target
                    // is the nearest as of the last entry. If none is clear, closestTarget keeps
                    // its previous value.
                    closestTarget = target;
                    break;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        var vulnScript = other.GetComponent<Vulnerable>();
        if (vulnScript != null && !other.isTrigger && !targets.Contains(vulnScript))
        {
            targets.Add(vulnScript);
            // Clean any destroyed gameobjects
            targets.RemoveAll(obj => obj == null);
            targets.Sort((x, y) => Vector3.Distance(transform.position, x.transform.position).CompareTo(Vector3.Distance(transform.position, y.transform.position)));
        }
    }

    void OnTriggerExit(Collider other)
    {
        var vulnScript = other.GetComponent<Vulnerable>();
        if (vulnScript != null && !other.isTrigger)
        {
            targets.Remove(vulnScript);
            // Update never clears closestTarget itself, so it must be cleared here when that
            // target leaves.
            if (closestTarget == vulnScript)
                closestTarget = null;
        }
    }
}
