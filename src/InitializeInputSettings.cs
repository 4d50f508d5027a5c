using System.Collections.Generic;
using System.Linq;
using System;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;

/// <summary>
/// Handles controller glyphs, keyboard ownership, UI navigation with a controller, removal of idle
/// players and cursor visibility.
/// </summary>
public class InitializeInputSettings : MonoBehaviour
{
    float timer = 0f;
    float sceneCheckTimer = 0f; // Below when we check every second the name of the scene. If we are on the game scene, make this true.
    bool onGame = false;

    /// <summary>
    /// Default navigation object when controller is managing the UI
    /// </summary>
    public Selectable defaultButton;

    /// <summary>
    /// Reference to Glyphs CSV file
    /// </summary>
    public List<Dictionary<string, string>> glyphsData;

    /// <summary>
    /// Dictionary that holds all glyph references
    /// </summary>
    public Dictionary<Guid, Dictionary<string, Sprite>> glyphsDictionary = new Dictionary<Guid, Dictionary<string, Sprite>>();

    /// <summary>
    /// Dictionary that holds players and their AFK status
    /// </summary>
    Dictionary<int, float> inactivePlayers = new Dictionary<int, float>();

    /// <summary>
    /// Last controller used on the device
    /// </summary>
    public Controller lastController;

    /// <summary>
    /// Base keyboard button sprite
    /// </summary>
    Sprite keyboardKey;

    /// <summary>
    /// Window when player has been inactive for too long
    /// </summary>
    DialogWindow AFKWindow;

    /// <summary>
    /// Load and uses glyphs that players can interact with
    /// </summary>
    void LoadAllGlyphs()
    {
        keyboardKey = Resources.Load<Sprite>("Interface/KeyboardButtonTemplate");

        glyphsData = CSVReader.Read("ControllerGlyphs");

        foreach (Dictionary<string, string> data in glyphsData)
        {
            // A malformed GUID throws here and stops loading the remaining rows.
            Guid guid = new Guid(data["GUID"]);
            if (string.IsNullOrEmpty(data["Glyph"]))
            {
                continue;
            }

            if (!glyphsDictionary.ContainsKey(guid))
            {
                glyphsDictionary[guid] = new Dictionary<string, Sprite>();
            }

            // For indexed rows the Glyph field has the form "sheet_index": the part before the
            // underscore names a sprite sheet and the part after it is the sprite position in that
            // sheet.
            if (data["Index"] != "null")
            {
                string[] glyphInfo = data["Glyph"].Split('_');
                int index = int.Parse(glyphInfo[1]);
                Sprite[] playstationButtons = Resources.LoadAll<Sprite>("Interface/" + glyphInfo[0]);
                glyphsDictionary[guid][data["IdentifierId"]] = playstationButtons[index];
            }
            else
            {
                glyphsDictionary[guid][data["IdentifierId"]] = Resources.Load<Sprite>("Interface/" + data["Glyph"]);
            }
        }
    }

    /// <summary>
    /// Returns glyph sprite by player controller and action
    /// </summary>
    /// <param name="p"> Player</param>
    /// <param name="controller">Player Controller</param>
    /// <param name="actionName">Rewired action name</param>
    /// <returns></returns>
    public Sprite GetGlyph(Player p, Controller controller, string actionName)
    {
        if (p == null || controller == null)
        {
            return null;
        }

        // Uses a keyboard button
        Sprite glyphSprite = null;
        // Keyboard and mouse always get the generic key template, whatever the action.
        if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
        {
            glyphSprite = keyboardKey;
        }

        // Uses a controller glyph
        else
        {
            if (controller.type == ControllerType.Joystick)
            {
                ActionElementMap actionElementMap = p.controllers.maps.GetFirstElementMapWithAction(controller, actionName, true);
                if (actionElementMap == null)
                {
                    return null;
                }

                // Returns null when the joystick hardware or its element has no entry in the
                // table.
                if (glyphsDictionary.ContainsKey((controller as Joystick).hardwareTypeGuid))
                {
                    if (glyphsDictionary[(controller as Joystick).hardwareTypeGuid].ContainsKey(actionElementMap.elementIdentifierId.ToString()))
                    {
                        glyphSprite = glyphsDictionary[(controller as Joystick).hardwareTypeGuid][actionElementMap.elementIdentifierId.ToString()];
                    }
                }
            }
        }

        return glyphSprite;
    }

    void Awake()
    {
        LoadAllGlyphs();
        int keyboardOwner = PlayerPrefs.GetInt("keyboardPlayer", 0); // Keyboard player (hack used because Rewired doesn't know PID)
        // Only one of the four Rewired players owns the keyboard and mouse, chosen by the saved
        // keyboardPlayer index, which defaults to 0.
        for (int i = 0; i < 4; i++) // For number of players (4), reinitialize the keyboards.
        {
            ReInput.players.Players[i].controllers.hasKeyboard = i == keyboardOwner;
            ReInput.players.Players[i].controllers.hasMouse = i == keyboardOwner;
        }
    }

    void Update ()
    {
        // Last controller used on device
        lastController = ReInput.controllers.GetLastActiveController();

        // Check the scene name every second instead of at Update
        if (sceneCheckTimer > 1f)
        {
            // onGame is refreshed only about once a second, so it can be stale for up to a second
            // after a scene change.
            onGame = SceneManager.GetActiveScene().name.Contains("Game");
            sceneCheckTimer = 0f;
        }
        else
            sceneCheckTimer += Time.deltaTime;
        // Onscreen keyboard / mouse
        if (!onGame || LoopManager.Instance.GamePaused)
        {
            foreach (Player p in ReInput.players.Players)
            {
                // Any vertical stick movement past half deflection restores focus to the default
                // button when nothing is selected, so a controller can always navigate menus.
                if (Mathf.Abs(p.GetAxis("MoveVertical")) > 0.5f) // If there's any movement. Set it to time period.
                {
                    if (EventSystem.current?.currentSelectedGameObject == null)
                    {
                        if (defaultButton)
                        {
                            defaultButton.Select();
                            defaultButton.OnSelect(null); // Required to stop reset of back button my behaviour script
                        }
                    }
                }
            }
        }

        if (onGame)
        {
            // In online play the idle check keeps running even while paused.
            if (!LoopManager.Instance.GamePaused || !PhotonNetwork.OfflineMode)
            {
                // Check for inactive players
                if (MultiplayerManager.instance.playerCharacters.Count > 1)
                {
                    // Iterates backwards because entries may be removed inside the loop.
                    for (int i = MultiplayerManager.instance.playerCharacters.Count - 1; i >= 0; i--)
                    {
                        PlayerCharacter pc = MultiplayerManager.instance.playerCharacters[i];

                        // Only check players that have an active controller
                        if (pc.rewiredPlayer?.controllers?.GetLastActiveController() != null)
                        {
                            float lastTimeActive = pc.rewiredPlayer.controllers.GetLastActiveController().GetLastTimeActive();
                            float currentTime = ReInput.time.unscaledTime;
                            float inactiveTime = currentTime - lastTimeActive;

                            // If player is active then remove from AFK
                            if (inactiveTime < 1f && inactivePlayers.ContainsKey(pc.rewiredPlayer.id))
                            {
                                inactivePlayers.Remove(pc.rewiredPlayer.id);
                            }
                            // Remove player from game if inactive for too long
                            else if (inactiveTime > (PhotonNetwork.OfflineMode ? 60f : 300f))
                            {
                                // Start timer
                                if (!inactivePlayers.ContainsKey(pc.rewiredPlayer.id))
                                {
                                    // The 30 s countdown is only started online, so offline
                                    // players are never removed here.
                                    if (!PhotonNetwork.OfflineMode)
                                        inactivePlayers[pc.rewiredPlayer.id] = 30f;
                                }
                                // Remove player from game
                                else if (inactivePlayers[pc.rewiredPlayer.id] <= 0f)
                                {
                                    MultiplayerManager.instance.localPlayersCount--;
                                    MultiplayerManager.instance.playerCharacters.RemoveAt(i);
                                    inactivePlayers.Remove(pc.rewiredPlayer.id);
                                    if (pc.dead && pc.playerDeadObject)
                                    {
                                        PhotonNetwork.Destroy(pc.playerDeadObject.photonView);
                                    }
                                    PhotonNetwork.Destroy(pc.photonView);
                                    // Once no local characters are left online, the game returns
                                    // to the main menu.
                                    if (!MultiplayerManager.instance.playerCharacters.Any(pl => pl.photonView.IsMine) && !PhotonNetwork.OfflineMode)
                                        StartCoroutine(LoopManager.Instance.ExitToMainMenuRoutine());
                                }
                                else
                                {
                                    inactivePlayers[pc.rewiredPlayer.id] -= Time.deltaTime;
                                }
                            }
                        }
                    }

                    // Close timer window 
                    if (inactivePlayers.Count == 0 && AFKWindow && AFKWindow.enabled)
                    {
                        AFKWindow.Close();
                    }

                    // Update affected players timer
                    if (AFKWindow)
                    {
                        string text = string.Empty;
                        foreach (KeyValuePair<int, float> player in inactivePlayers)
                        {
                            // Shows each countdown as one-based player number and whole seconds,
                            // e.g. id 0 at 12.7 s becomes "P1: 12s".
                            text += $"P{player.Key + 1}: {(int)player.Value}s ";
                        }
                        AFKWindow.text.fontSize = 24f;
                        AFKWindow.text.text = text;
                    }
                    // Open timer window
                    else if (inactivePlayers.Count > 0)
                    {
                        AFKWindow = DialogWindow.Open(Localization.Instance.Get("UI-Dialog-InactivityTimer"), string.Empty, new List<DialogButton>());
                    }
                }
            }

            // Cursor is showed on game when Keyboard/Mouse is used, else hide it
            if (lastController == null || lastController.type == ControllerType.Keyboard || lastController.type == ControllerType.Mouse)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                timer = 0f;
            }
            else
            {
                timer += Time.deltaTime;
                // In game the cursor is hidden only after 5 s of non-keyboard input, so brief
                // controller use does not hide it.
                if (timer >= 5f)
                {
                    timer = 0f;
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
            }
        }
        else
        {
            if (lastController != null && lastController.type != ControllerType.Keyboard && lastController.type != ControllerType.Mouse)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
    }
}
