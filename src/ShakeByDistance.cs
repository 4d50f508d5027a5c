/*
 * Runs one sustained camera shake whose strength falls linearly with the Player's distance, e.g.
 * Distance 10 and dist 4 give 0.6, and 0 at 10 or more.
 */
using EZCameraShake;
using UnityEngine;

public class ShakeByDistance : MonoBehaviour
{
    public GameObject Player;
    private CameraShakeInstance shakeInstance;
    public float Distance = 10;

    private void Start()
    {
        shakeInstance = CameraShaker.Instance.StartShake(2, 14, 0);
    }

    private void Update()
    {
        float dist = Vector3.Distance(Player.transform.position, transform.position);
        shakeInstance.ScaleMagnitude = 1 - Mathf.Clamp01(dist / Distance);
    }
}
