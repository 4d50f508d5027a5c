/*
 * When a Player-tagged collider enters during a one-player session, this marks its character as
 * outside and sets the named music parameter to the enter value. When a Player leaves, it clears
 * the flag and applies the exit value.
 */
using UnityEngine;

public class AudioParameterTrigger : MonoBehaviour
{
    [SerializeField]
    private string parameter;

    [SerializeField]
    private float valueOnEnter;

    [SerializeField]
    private float valueOnExit;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && MultiplayerManager.instance.playerCount == 1)
        {
            other.GetComponent<PlayerCharacter>().IsOutside = true;
            AudioManager.SetMusicParameter(parameter, (valueOnEnter));
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.GetComponent<PlayerCharacter>().IsOutside = false;
            AudioManager.SetMusicParameter(parameter, (valueOnExit));
        }
    }
}
