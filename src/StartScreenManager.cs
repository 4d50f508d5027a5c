/*
 * A singleton driving the start screen. Start shows the main menu and hides player selection.
 * StartGame plays a join sound, swaps the two views, and sets every controller glyph under player
 * selection to the last active controller. LocalPlayersCount forwards to the player-select UI.
 * AnyButtonPressed polls every Rewired player.
 */
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using Rewired;
using Photon.Pun;

public class StartScreenManager : Singleton<StartScreenManager>
{
    public int LocalPlayersCount { get { return playerSelectUI.localPlayersCount; } }
    public GameObject mainMenuUI;
    public PlayerSelectUI playerSelectUI;
    public VideoController videoController;

    public NetworkStatus networkStatus;

    private float timer;
    private float idleTime = 60f;
        
    // Start is called before the first frame update
    void Start()
    {
        
        timer = idleTime;
        // The menu objects are null-checked here before being toggled.
        if(mainMenuUI != null)
        {
            mainMenuUI.SetActive(true);
        }
        if(playerSelectUI != null)
        {
            playerSelectUI.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void StartGame()
    {
        AudioManager.PlayUISound(UISound.Join);
        mainMenuUI.SetActive(false);
        playerSelectUI.gameObject.SetActive(true);
        // The glyphs are refreshed after the player-select object is activated, so the search
        // covers the newly shown UI.
        var glyphs = playerSelectUI.GetComponentsInChildren<ControllerGlyph>();
        foreach (var glyph in glyphs) {
            glyph.SetLastActiveControllerGlyph();
        }
    }

    /// <summary>
    /// Returns true at the first Rewired player holding any button, and false when no player does
    /// or none exist.
    /// </summary>
    bool AnyButtonPressed()
    {
        foreach (var player in ReInput.players.Players)
        {
            if (player.GetAnyButton())
            {
                return true;
            }
        }
        return false;
    }
}
