/*
 * Shows one of four goo dirt levels on every mesh under this object's parent. Start gathers the
 * parent's renderer materials, and a level change sent through Photon to all clients starts one
 * tween. While that tween runs, Update copies its value into the _Dirtiness of every gathered
 * material. Levels 2 and 3 also play flies and smoke particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class GooDirtyManager : MonoBehaviour
{
    List<Material> materialList = new List<Material>();
    public ParticleSystem gooSmokeParticle;
    public ParticleSystem gooFliesParticle;

    public Transform gooRenderer;

    private SkinnedMeshRenderer[] gooSkinnedMeshMaterial;
    private MeshRenderer[] gooMeshMaterial;

    float gooTextureValue;

    /// <summary>
    /// True only while a tween runs, so Update skips writing materials when nothing changes.
    /// </summary>
    bool dirtUpdate;

    /// <summary>
    /// Id of the running dirt tween, or -1, so a new level can cancel the old tween.
    /// </summary>
    int gooTweenId = -1;

    IEnumerator Start()
    {
        // The true argument includes inactive children, so hidden goo meshes are updated as well.
        gooSkinnedMeshMaterial = transform.parent.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        gooMeshMaterial = transform.parent.GetComponentsInChildren<MeshRenderer>(true);

        foreach (var item in gooSkinnedMeshMaterial)
        {
            materialList.Add(item.material);
            item.material.EnableKeyword("_Dirtiness");
        }

        foreach (var item in gooMeshMaterial)
        {
            materialList.Add(item.material);
            item.material.EnableKeyword("_Dirtiness");
        }
        // The first reset to level 0 runs after the first frame, on this client only.
        yield return new WaitForEndOfFrame();

        ChangeDirtRPC(0);

    }
    void Update()
    {
        if (dirtUpdate)
        {
            foreach (var item in materialList)
            {
                item.SetFloat("_Dirtiness", gooTextureValue);
            }
        }
    }

    public void ChangeDirt(int d)
    {
        // AllViaServer sends the call through the server to every client, this one included, so
        // all clients apply the same level in the same order.
        GetComponent<PhotonView>().RPC("ChangeDirtRPC", RpcTarget.AllViaServer, d);

    }

    [PunRPC]
    public void ChangeDirtRPC(int d)
    {
        // Targets: 0 gives 0, 1 and 2 give 0.75, and 3 gives 1, each over 1 s. Any other value
        // does nothing.
        switch (d)
        {
            case 0:
                foreach (var item in materialList)
                {
                    // Only the first material with _Dirtiness supplies the start value; break ends
                    // the search and the tween drives all materials.
                    if (item.HasProperty("_Dirtiness"))
                    {
                        MoveGooTexture(item.GetFloat("_Dirtiness"), 0f, 1f);
                        break;
                    }
                }
                gooFliesParticle.Stop();
                gooSmokeParticle.Stop();
                break;
            case 1:
                foreach (var item in materialList)
                {
                    if (item.HasProperty("_Dirtiness"))
                    {
                        MoveGooTexture(item.GetFloat("_Dirtiness"), 0.75f, 1f);
                        break;
                    }
                }
                gooFliesParticle.Stop();
                gooSmokeParticle.Stop();
                break;
            case 2:
                foreach (var item in materialList)
                {
                    if (item.HasProperty("_Dirtiness"))
                    {
                        MoveGooTexture(item.GetFloat("_Dirtiness"), 0.75f, 1f);
                        break;
                    }
                }
                gooFliesParticle.Play();
                gooSmokeParticle.Play();
                break;
            case 3:
                foreach (var item in materialList)
                {
                    if (item.HasProperty("_Dirtiness"))
                    {
                        MoveGooTexture(item.GetFloat("_Dirtiness"), 1f, 1f);
                        break;
                    }
                }
                gooFliesParticle.Play();
                gooSmokeParticle.Play();
                break;
        }
    }

    /// <summary>
    /// With no yield inside, this runs at once when called and its returned null is ignored; it is
    /// not started as a coroutine.
    /// </summary>
    IEnumerator MoveGooTexture(float from, float to, float duration)
    {
        if (gooTweenId >= 0) LeanTween.cancel(gooTweenId);
        DirtUpdate(true);
        gooTweenId = LeanTween.value(from, to, duration).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            gooTextureValue = obj;
        }).setOnComplete(()=> {
            // Ending the tween turns off the per-frame material writes.
            DirtUpdate(false);
        }).id;

        return null;
    }

    void DirtUpdate(bool b)
    {
        dirtUpdate = b;
    }


}
