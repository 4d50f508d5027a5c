using EZCameraShake;
using UnityEngine;

public class ShakeOnTrigger : MonoBehaviour
{
	private CameraShakeInstance shakeInstance;

	private void Start()
	{
		shakeInstance = CameraShaker.Instance.StartShake(2, 15, 2f);
		// The shake is faded out at once, so it stays silent until the player enters the area.
		shakeInstance.StartFadeOut(0);
		shakeInstance.DeleteOnInactive = false;
	}

	private void OnTriggerEnter(Collider c)
	{
		if (c.CompareTag("Player"))
		{
			// Fades in over 1 second on entering and fades out over 3 seconds on leaving.
			shakeInstance.StartFadeIn(1);
		}
	}

	private void OnTriggerExit(Collider c)
	{
		if (c.CompareTag("Player"))
		{
			shakeInstance.StartFadeOut(3);
		}
	}

	// The shaker keeps the instance while it is inactive, so it is let go here.
	private void OnDestroy()
	{
		shakeInstance.StartFadeOut(0);
		shakeInstance.DeleteOnInactive = true;
	}
}
