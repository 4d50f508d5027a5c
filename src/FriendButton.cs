/*
 * Fills a friend-list entry from FriendData: it picks a localization key and a color for the
 * status line, then copies the friend's small Steam avatar into a sprite.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendButton : MonoBehaviour
{
	public TextMeshProUGUI friendName;

	public TextMeshProUGUI friendState;

	public Image friendAvatarImage;

	public Button button;

	public Color outOfSpaceColor;

	public Color onlineColor;

	public void Initialize(FriendData friendData, CGameID outOfSpaceId)
	{
		friendName.text = friendData.name;
		// Reset to the online color first, so only the out-of-space branch ends with a different
		// color.
		friendState.color = onlineColor;
		if (friendData.isInGame && friendData.gameInfo.m_gameID == outOfSpaceId)
		{
			// Keys go by name through Unity's SendMessage to an UpdateKey method on the status
			// text's GameObject.
			friendState.SendMessage("UpdateKey", "UI-PlayerSelect-FriendOutOfSpace");
			friendState.color = outOfSpaceColor;
		}
		else if (friendData.isInGame)
		{
			friendState.SendMessage("UpdateKey", "UI-PlayerSelect-FriendOtherGame");
		}
		else
		{
			switch (friendData.state)
			{
			case EPersonaState.k_EPersonaStateSnooze:
			case EPersonaState.k_EPersonaStateAway:
			case EPersonaState.k_EPersonaStateBusy:
				friendState.SendMessage("UpdateKey", "UI-PlayerSelect-FriendAway");
				break;
			// Any state not listed above, offline included, shows the online key.
			default:
				friendState.SendMessage("UpdateKey", "UI-PlayerSelect-FriendOnline");
				break;
			}
		}
		int smallFriendAvatar = SteamFriends.GetSmallFriendAvatar(friendData.steamId);
		int num = 8192;
		uint pnWidth = 32u;
		uint pnHeight = 32u;
		byte[] array = new byte[num];
		// If either Steam call fails, no texture is built and the image keeps its previous sprite;
		// the texture uses the size Steam reports, not the 32 defaults.
		if (SteamUtils.GetImageSize(smallFriendAvatar, out pnWidth, out pnHeight) && SteamUtils.GetImageRGBA(smallFriendAvatar, array, num))
		{
			Texture2D texture2D = new Texture2D((int)pnWidth, (int)pnHeight, TextureFormat.RGBA32, mipChain: false, linear: true);
			texture2D.LoadRawTextureData(array);
			texture2D.Apply();
			friendAvatarImage.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, pnWidth, pnHeight), new Vector2(0.5f, 0.5f));
		}
	}
}
