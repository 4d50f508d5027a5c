/*
 * Component holding two inspector-set strings: an FMOD event path chosen through the EventRef
 * picker, and an FSM event name.
 */
using FMOD.Studio;
using Sirenix.OdinInspector;
using UnityEngine;
using STOP_MODE = FMOD.Studio.STOP_MODE;

public class SoundTriggerWhenPlayerNearby : MonoBehaviour
{
    [SerializeField] [FMODUnity.EventRef]
    [FoldoutGroup("Audio", 1)]
    private string soundEvent;

    [SerializeField] private string fsmEvent;
}
