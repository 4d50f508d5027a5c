/*
 * Asset holding debug switches, created from the asset menu; it only stores values for other code
 * to read.
 */
using UnityEngine;

[CreateAssetMenu]
public class DebugOptions : ScriptableObject
{
	[Tooltip("Force offline mode.")]
	public bool ForceOffline;
	[Tooltip("Mute all game audio from the start. Only activated in Unity Editor.")]
	public bool MuteAudio;
	public bool NoJoystick;
	public bool NoInfoScreen = true;
}
