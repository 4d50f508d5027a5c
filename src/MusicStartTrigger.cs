/*
 * Fires once: a Player-tagged collider entering starts gameplay music with zeroed parameters,
 * lowers tension by one, then destroys this trigger.
 */
using UnityEngine;

public class MusicStartTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Starting Fmod logic:
            AudioManager.StartMusic("event:/01_Music/Gameplay");
            AudioManager.SetMusicParameter("Exterior", 0);
            AudioManager.SetMusicParameter("Progression", 0);
            AudioManager.SetMusicParameter("Tension Level", 0);

            // Starting tension logic:
            Singleton<LoopManager>.Instance.AddTensionLevel(-1);

            // Destroying the trigger prevents a second start.
            Destroy(gameObject);
        }
    }
}
