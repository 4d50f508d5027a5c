/*
 * On every enable, aims this virtual camera's Follow and LookAt at the first player character, so
 * that list must already hold an entry.
 */
using Cinemachine;
using UnityEngine;

public class FollowFirstPlayerCharacter : MonoBehaviour
{
	private void OnEnable()
	{
		GetComponent<CinemachineVirtualCamera>().Follow = MultiplayerManager.instance.playerCharacters[0].transform;
		GetComponent<CinemachineVirtualCamera>().LookAt = MultiplayerManager.instance.playerCharacters[0].transform;
	}
}
