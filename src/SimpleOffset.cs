/*
 * Scrolls a renderer's main texture offset at a steady rate per axis from a start offset. Each
 * frame the offset is rebuilt from the elapsed time rather than added to.
 */
using UnityEngine;

public class SimpleOffset : MonoBehaviour
{
    public float scrollSpeedX;
    public float scrollSpeedY;
    public float startOffsetX;
    public float startOffsetY;
    float offsetX;
    float offsetY;

    private float timer;

    private Renderer rend;

    // Use this for initialization
    void Start()
    {
        timer = 0f;
        offsetX = startOffsetX;
        offsetY = startOffsetY;
        rend = GetComponent<Renderer>();
        rend.material.SetTextureOffset("_MainTex", new Vector2(startOffsetX, startOffsetY));
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;

        // offset = time x speed + start, so speed 0.5 and start 0.2 give 1.2 after 2 s. An axis
        // with speed 0 stays at its start offset.
        if(scrollSpeedX != 0) offsetX = (timer * scrollSpeedX) + startOffsetX;
        if (scrollSpeedY != 0) offsetY = (timer * scrollSpeedY) + startOffsetY;
        rend.material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
    }
}
