using System.Collections;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;

/// <summary>
/// Main menu screen. The Rewired player who last pressed a button on it controls the menus, and
/// only that player drives the UI input module.
/// </summary>
public class MainMenu : Singleton<MainMenu>
{
    public Player controllingPlayer;
    public RewiredStandaloneInputModule rewiredInputModule;
    public GameObject gameCreditsUI;

    private void OnEnable()
    {
        // Until someone presses a button, the keyboard and mouse owner controls the menu.
        if (controllingPlayer == null)
        {
            controllingPlayer = ReInput.players.GetPlayer(PlayerPrefs.GetInt("keyboardPlayer", 0));
        }

        // A pending invite or a room to return to goes straight to player selection, which joins it.
        if (!string.IsNullOrEmpty(Singleton<FriendInviteListener>.Instance.connectionParam))
        {
            StartCoroutine(OpenPlayerSelect());
        }
    }

    private IEnumerator OpenPlayerSelect()
    {
        // Waits a frame, since this object cannot be hidden while it is being enabled.
        yield return null;
        Singleton<StartScreenManager>.Instance.StartGame();
    }

    private void Update()
    {
        foreach (Player player in ReInput.players.Players)
        {
            if (player.GetAnyButtonDown())
            {
                controllingPlayer = player;
                rewiredInputModule.RewiredPlayerIds = new int[] { player.id };
            }
        }
    }
}
