/*
 * Copies the main texture of the first MeshRenderer under storeTransform onto this particle
 * renderer's shared material after Start; setting activated to true again makes Update repeat the
 * copy on the next frame.
 */
using UnityEngine;

public class RecyclerTextureGrabParticle : MonoBehaviour
{
    public Transform storeTransform;

    public bool activated;
    private ParticleSystemRenderer particleSystemPieces;

    private void Start()
    {
        activated = true;
        particleSystemPieces = this.GetComponent<ParticleSystemRenderer>();
    }

    private void Update()
    {
        if (activated)
        {
            ChangeMaterial();
        }
    }

    public void ChangeMaterial()
    {
        if (storeTransform.GetComponentInChildren<MeshRenderer>() &&
            particleSystemPieces.sharedMaterial.HasProperty("_MainTex") &&
            storeTransform.GetComponentInChildren<MeshRenderer>().sharedMaterial.HasProperty("_MainTex"))
        {
            particleSystemPieces.sharedMaterial.mainTexture =
                storeTransform.GetComponentInChildren<MeshRenderer>().sharedMaterial.mainTexture;
        }

        // Cleared even when the copy was skipped, so a missing renderer or texture property is not
        // retried.
        activated = false;
    }
}
