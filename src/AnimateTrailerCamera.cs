/*
 * Animates a trailer shot. Awake sets the framing distance to 3 and disables the virtual camera.
 * AnimateCamera follows the first Roomba found, enables the camera, and over 90 seconds pulls the
 * distance from 3 to 40 on an ease-in curve, then disables the camera.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimateTrailerCamera : MonoBehaviour
{
    private CinemachineVirtualCamera virtualCamera;
    private CinemachineFramingTransposer transposer;
    private float initialCameraDistance = 3;
    private float finalCameraDistance = 40;
    private float easeInExpo = 3.0f;
    private float duration = 90;

    void Awake()
    {
        virtualCamera = GetComponent<CinemachineVirtualCamera>();
        transposer = virtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
        transposer.m_CameraDistance = initialCameraDistance;
        virtualCamera.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator AnimateCamera()
    {
        var r = GameObject.FindObjectOfType<Roomba>();
        if (r == null)
        {
            Debug.LogError("Roomba not found for Camera to Follow");
            // With no Roomba the camera stays disabled and its distance stays at 3.
            yield break;
        }
        virtualCamera.Follow = r.transform;
        virtualCamera.enabled = true;
        yield return 1;
        var timer = 0f;
        while (timer < duration)
        {
            yield return 1;
            timer += Time.deltaTime;
            // The cube of elapsed/duration gives the ease-in. At 45 s: 0.5³ = 0.125, so the
            // distance is 3 + 37 × 0.125 = 7.625. In the last frame the timer can pass 90, and
            // Lerp clamps the result at 40.
            transposer.m_CameraDistance = Mathf.Lerp(initialCameraDistance, finalCameraDistance, Mathf.Pow(timer / duration, easeInExpo));
        }
        virtualCamera.enabled = false;
    }
}
