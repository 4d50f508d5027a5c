/*
 * Moves a renderer's main texture offset upward in steps: after a randomized wait it scrolls to
 * the next stepsY value, snaps there exactly, and returns to the first step after the last. Each
 * pass of UpdateOffset starts the next pass, so the cycle repeats on its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleOffsetStepsY : MonoBehaviour
{
    public float scrollSpeedY;
    public float waitingTime;
    public float waitingTimeVariant;
    public float[] stepsY;
    public float offsetX;
    public float offsetY;

    private Renderer rend;
    public float timeCounter;

    public int actualStep;

    void OnEnable()
    {
        rend = GetComponent<Renderer>();
        timeCounter = waitingTime;
        // stepsY needs at least two values, since the first pass reads stepsY[1].
        rend.material.SetTextureOffset("_MainTex", new Vector2(0, stepsY[0]));
        offsetY = stepsY[0];
        actualStep = 0;

        StartCoroutine(UpdateOffset());
    }

    IEnumerator UpdateOffset()
    {
        // Waits waitingTime plus a random amount in ±waitingTimeVariant.
        yield return new WaitForSeconds(waitingTime + Random.Range(-waitingTimeVariant, waitingTimeVariant));

        actualStep++;
        while (offsetY < stepsY[actualStep])
        {
            // The speed is added once per frame, so steps {0, 0.25} at speed 0.05 take 5 frames. A
            // target below the current offset skips the loop.
            offsetY += scrollSpeedY;
            rend.material.SetTextureOffset("_MainTex", new Vector2(0, offsetY));

            yield return null;
        }
        // When the last step is reached, the offset jumps back to the first step.
        if (actualStep == stepsY.Length - 1)
        {
            rend.material.SetTextureOffset("_MainTex", new Vector2(0, stepsY[0]));
            offsetY = stepsY[0];
            actualStep = 0;
        }
        else
        {
            rend.material.SetTextureOffset("_MainTex", new Vector2(0, stepsY[actualStep]));
            offsetY = stepsY[actualStep];
        }
        StartCoroutine(UpdateOffset());
    }
}
