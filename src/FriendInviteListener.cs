/*
 * Turns Steam rich-presence join requests into a stored connection string, and builds or parses
 * that string for Photon rooms. A request calls NetworkConnect's Disconnect and stores the string,
 * then loads the main menu after a fade or, if it is already loaded, restarts the MainMenu object.
 * Fields are separated by '|' and read back by index.
 */
using System.Collections;
using Photon.Pun;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FriendInviteListener : Singleton<FriendInviteListener>
{
	private Callback<GameRichPresenceJoinRequested_t> GameRichPresenceJoinRequested;

	public string connectionParam;

	public bool isSendingInvite;

	public bool invitedFromCommandLine;

	public bool keepPreviousRoom;

	private void OnEnable()
	{
		// Held in a field so the Steam callback stays registered while this object lives.
		GameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnInviteReceived);
		ResetFriendInvite();
		DontDestroySingleton();
	}

	private void OnInviteReceived(GameRichPresenceJoinRequested_t pCallback)
	{
		NetworkConnect.instance.Disconnect();
		if (Singleton<StartScreenManager>.SingletonInScene != null && Singleton<StartScreenManager>.Instance.playerSelectUI != null)
		{
			Singleton<StartScreenManager>.Instance.playerSelectUI.gameObject.SetActive(value: false);
		}
		// Stored before the scene load or menu restart, so the string is already set when the menu
		// comes back.
		connectionParam = pCallback.m_rgchConnect;
		if (!SceneManager.GetSceneByName("0_MainMenu").isLoaded)
		{
			StartCoroutine(LoadScene());
			return;
		}
		// Disabling then enabling re-runs the menu's OnDisable and OnEnable handlers.
		Singleton<MainMenu>.Instance.gameObject.SetActive(value: false);
		Singleton<MainMenu>.Instance.gameObject.SetActive(value: true);
	}

	private IEnumerator LoadScene()
	{
		Singleton<ScreenFadeManager>.Instance.AnimateFadeOut();
		yield return new WaitForSeconds(1f);
		SceneManager.LoadScene("0_MainMenu");
	}

	public void SetupConnectionString(bool returningFromMenu = false)
	{
		connectionParam = GetConnectionString(returningFromMenu);
	}

	public string GetConnectionString(bool returningFromMenu = false)
	{
		if (PhotonNetwork.IsConnected && PhotonNetwork.InRoom && SteamManager.Initialized)
		{
			if (!returningFromMenu)
			{
				// Room abc, region eu and version 1.0 give abc|eu|1.0| followed by the hash of the
				// local Steam ID.
				return PhotonNetwork.CurrentRoom.Name + "|" + PhotonNetwork.CloudRegion + "|" + PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion + "|" + SteamUser.GetSteamID().GetHashCode();
			}
			// The room name gets its first character appended and the user field is empty: abc
			// becomes abca|eu|1.0|.
			return PhotonNetwork.CurrentRoom.Name + PhotonNetwork.CurrentRoom.Name[0] + "|" + PhotonNetwork.CloudRegion + "|" + PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion + "|";
		}
		return string.Empty;
	}

	public string GetInviteRoomName()
	{
		if (!string.IsNullOrEmpty(connectionParam))
		{
			// Index getters need that many '|' separators; an empty string returns empty without
			// splitting.
			return connectionParam.Split('|')[0];
		}
		return string.Empty;
	}

	public string GetInviteRegion()
	{
		if (!string.IsNullOrEmpty(connectionParam))
		{
			return connectionParam.Split('|')[1];
		}
		return string.Empty;
	}

	public string GetInviteVersion()
	{
		if (!string.IsNullOrEmpty(connectionParam))
		{
			return connectionParam.Split('|')[2];
		}
		return string.Empty;
	}

	public string GetInviteUserId()
	{
		if (!string.IsNullOrEmpty(connectionParam))
		{
			return connectionParam.Split('|')[3];
		}
		return string.Empty;
	}

	public void ResetFriendInvite()
	{
		// invitedFromCommandLine is left as it is.
		connectionParam = string.Empty;
		isSendingInvite = false;
		keepPreviousRoom = false;
	}
}
