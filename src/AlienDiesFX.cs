/*
 * Plays a death effect. StartAnimation disables the Vulnerable and NavMeshAgent components, then
 * raises the material's _Implosion value from 0 toward 1 over 1/implosionSpeed seconds (0.5 s at
 * the default 2). After that it spawns the explosion parts and hides the renderer.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class AlienDiesFX : MonoBehaviour {

    public float implosionSpeed = 2.0f;
    public GameObject explosionParts;

    // private variables
    private float implosionCounter = 0;

    private Material mat;

    public void StartAnimation()
    {
        // Renderer.material gives this object its own material instance, so setting _Implosion
        // leaves other objects unchanged.
        mat = GetComponentInChildren<Renderer>().material;
        GetComponent<Vulnerable>().enabled = false;
        GetComponent<NavMeshAgent>().enabled = false;
        StartCoroutine(Implode());

        implosionCounter = 0;
    }

    IEnumerator Implode()
    {
        yield return StartCoroutine(ImplodeCoroutine());
    }

    IEnumerator ImplodeCoroutine()
    {
        // Lerp between 0 and 1 returns the counter clamped to that range.
        mat.SetFloat("_Implosion", Mathf.Lerp(0.0f, 1.0f, implosionCounter));
        implosionCounter += Time.deltaTime * implosionSpeed;

        // switch to new coroutine and new animation frame
        if (implosionCounter >= 1.0f)
        {
            yield return StartCoroutine(Explode());
        }
        else
        {
            // wait for next frame
            yield return 1;
            // Each frame starts a fresh coroutine instead of looping. The chain ends once the
            // counter reaches 1.
            StartCoroutine(ImplodeCoroutine());
        }
    }

    IEnumerator Explode()
    {
        // add explosion
        yield return 1;

        if(explosionParts)
        {
            // The explosion parts are placed 0.1 below this object and given a random spin about
            // the vertical axis.
            GameObject ep = Instantiate(explosionParts, this.transform.position + Vector3.down * 0.1f, this.transform.rotation);
            ep.transform.Rotate(new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f));

        }

        GetComponentInChildren<Renderer>().enabled = false;
    }
}
