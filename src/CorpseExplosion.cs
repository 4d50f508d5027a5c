/*
 * Scatters the object's direct children. After explosionDelay, each child with a Rigidbody gets
 * gravity and an explosion force from the parent's start position, one child per frame. Each
 * child's MeshCollider turns on 0.1 s later, and five seconds after that the child is frozen and
 * scaled to zero over five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CorpseExplosion : MonoBehaviour
{
    List<GameObject> Children = new List<GameObject>();
    float radius = 10.0f;
    public float power;
    public float explosionDelay;
    private Vector3 explosionPos;
    Color colorTemp;

    void Start()
    {
        foreach (Transform child in transform)
        {
            Children.Add(child.gameObject);
        }
        explosionPos = transform.position;
        StartCoroutine("Explode");
    }

    IEnumerator Explode()
    {
        yield return new WaitForSeconds(explosionDelay);

        foreach (GameObject hit in Children)
        {
                Rigidbody rb = hit.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.useGravity = true;
                    // Radius 10 and an upwards modifier of 1, which adds lift to the push.
                    rb.AddExplosionForce(power, explosionPos, radius, 1.0f);
                }
            StartCoroutine("DelayedDestroy", hit);
            yield return null;
        }
    }

    IEnumerator DelayedDestroy(GameObject obj)
    {
        yield return new WaitForSeconds(0.1f);
        obj.GetComponent<MeshCollider>().enabled = true;
        yield return new WaitForSeconds(5f);
        obj.GetComponent<Rigidbody>().useGravity = false;
        obj.GetComponent<Rigidbody>().isKinematic = true;
        LeanTween.scale(obj, Vector3.zero, 5f);
    }
}
