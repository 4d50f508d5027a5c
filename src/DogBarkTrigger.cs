/*
 * Plays the alien dog sound twice at the object's position, a quarter second apart, when Bark is
 * called.
 */
using System.Collections;
using UnityEngine;

public class DogBarkTrigger : MonoBehaviour
{
	public void Bark()
	{
		StartCoroutine(BarkTwice());
	}

	private IEnumerator BarkTwice()
	{
		PlayBarkSound();
		// The second bark is skipped if the object is deactivated during this wait, because Unity
		// stops its coroutines then.
		yield return new WaitForSeconds(0.25f);
		PlayBarkSound();
	}

	private void PlayBarkSound()
	{
		AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_alien", transform.position);
	}
}
