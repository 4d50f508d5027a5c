/*
 * Awake tags this object "Module" and caches the nearest Constructable on itself or a parent.
 */
using UnityEngine;

public class ActivationTrigger : MonoBehaviour
{
    public Constructable constructable;

    private Collider colliderCollided;

    void Awake()
    {
        gameObject.tag = "Module";
        constructable = GetComponentInParent<Constructable>();
    }

}
