using UnityEngine;

/// <summary>
/// Takes an FMOD event reference so that an FMOD one-shot is played from the current object's location.
/// 
/// Note: can be used to avoid making an FMOD event reference public in the various other audio scripts.
/// </summary>
public class AudioAnimationEvent : MonoBehaviour
{
    /// <summary>
    /// Private, but animation events find it by name. An empty path plays nothing.
    /// </summary>
    private void PlayAudio(string eventPath)
    {
        AudioManager.PlayOneShot(eventPath, this.transform.position);
    }

}
