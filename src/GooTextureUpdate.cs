using UnityEngine;

/// <summary>
/// Every frame, copies the other renderer's main texture into this material's _GooMap, so goo
/// changes show here too.
/// </summary>
public class GooTextureUpdate : MonoBehaviour
{
    public MeshRenderer gooRenderer;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (gooRenderer.material.mainTexture != null)
        {
            this.GetComponent<MeshRenderer>().material.SetTexture("_GooMap", gooRenderer.material.mainTexture);
        }
    }
}
