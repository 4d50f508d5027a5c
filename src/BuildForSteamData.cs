/*
 * An asset holding a username, a password and a steamcmd path; it is created from the
 * ScriptableObjects menu and has no logic.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildData", menuName = "ScriptableObjects/Create Build Data", order = 1)]
public class BuildForSteamData : ScriptableObject
{
	
	public string username;
	public string password;
	
	public string steamcmdPath;
	
	
}
