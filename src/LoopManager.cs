/*
 * Drives one match's life cycle: it loads game values, starts the match once every client has
 * reported and spawned its local players, advances the match clock, and on the master client
 * checks each frame for loss (all characters down) or win (all room cores on). Either outcome is
 * sent as an RPC, so every client shows the result screen, updates its stored totals and
 * achievements, and fires OnGameOver. Pause input, the pause-screen screenshot, Photon disconnects
 * and players leaving are also handled here. Credits and tension level are streamed from the view
 * owner to other clients through OnPhotonSerializeView.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelvoVik.OutOfSpace.UI;
using Photon.Pun;
using Photon.Realtime;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LoopManager : Singleton<LoopManager>, IPunObservable, IConnectionCallbacks, IInRoomCallbacks
{

    /// <summary>
    /// Set in Start from the component on this object; every RPC below is sent through it.
    /// </summary>
    public PhotonView photonView;

    /// <summary>
    /// Set before the end RPC is sent, so Update stops checking end conditions and each end
    /// coroutine is started only once.
    /// </summary>
    private bool gameOver;
    bool victory = false;
    private bool gamePaused;
    public bool gameSoftPaused;
    private bool gameStarted;
    private bool limitFPS;
    private bool vSync;
    private int credits;
    /// <summary>
    /// Seconds of unpaused play since ResetMatchTime, summed from frame deltas in Update.
    /// </summary>
    public float matchTime;
    public int timeSlots10min;
    /// <summary>
    /// Kept in 0..1 by AddTensionLevel and streamed to other clients together with credits.
    /// </summary>
    public float tensionLevel;

    public int matchesPlayedAllTime;
    public float allPlayedTime;
    public int timesCookedToOfferStorage;
    public int timesEnergyCoreWasAttacked;
    public bool hasCooked;
    public bool hasSleeped;
    public bool hasShopped;
    public bool hasKilled;
    public bool hasShowered;

    public List<GrabObject> criticalItems = new List<GrabObject>();

    public UnityAction OnGameOver;
    public UnityAction OnGameStarted;

    /// <summary>
    /// Filled by OpenPauseScreenWithScreenshot with the last rendered frame before the pause UI
    /// opens.
    /// </summary>
    public Texture2D screenshot;

    public int playersLoaded;
    public int bonusMaxFatigue;

    public bool GamePaused => gamePaused;
    public int Credits
    {
        get { return credits; }
        // Clamps to 0..9999, e.g. 12000 stores 9999 and -5 stores 0; code in this class that
        // writes the field directly does not pass through this clamp.
        set { credits = Mathf.Clamp(value, 0, 9999); }
    }

    [PunRPC]
    public void PlayerFinished()
    {
        // Counts PlayerFinished RPC calls received on this client.
        playersLoaded++;
    }

    protected override void Awake()
    {
        base.Awake();

        // Loaded in Awake so GameValues.Instance is set before Start and GameStart read it.
        GameValues.Instance = Resources.Load<GameValues>("GameValues");
    }

    private void OnEnable()
    {
        // Registering makes Photon call the connection and in-room callbacks below; removing it on
        // disable stops those calls reaching a disabled manager.
        PhotonNetwork.AddCallbackTarget(this);
    }
    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }
    
    void Start()
    {
        photonView = GetComponent<PhotonView>();
        tensionLevel = 0.0f;

        AudioManager.StopMusic();
        // The UI and item sound buses stay muted until GameStart unmutes them.
        AudioManager.MuteBus("Sfx/01_UI", true);
        AudioManager.MuteBus("Sfx/05_Items", true);

        UIManager.Instance.SetUIActive<TutorialUI>(true);
        // Applies a saved frame rate cap, keeping the current target when none is saved.
        Application.targetFrameRate = PlayerPrefs.GetInt("targetFrameRate", Application.targetFrameRate);
    }
    
    void Update()
    {
        // Nothing runs before WaitForPlayersCount sets gameStarted, while paused, or once an end
        // coroutine has set gameOver.
        if (!gamePaused && gameStarted && !gameOver)
        {
            // Integer division counts whole ten-minute blocks; e.g. 1250 seconds gives 2.
            timeSlots10min = (int)LoopManager.Instance.matchTime / 600;
            UpdateMatchTime(Time.deltaTime);
            // Only the master client decides loss or win; other clients learn the outcome through
            // the RPCs.
            if (PhotonNetwork.IsMasterClient)
            {
                CheckDeadPlayers();
                CheckActivatedRooms();
            }

            // justUnpaused skips the pause check for the first unpaused Update after
            // PauseGame(false), so a start press that closed the pause screen is not read again as
            // a new pause.
            if (StartButtonPressed() && !justUnpaused)
            {
                Instance.PauseGame(true);
                StartCoroutine(OpenPauseScreenWithScreenshot());
            }

            if(justUnpaused)
                justUnpaused = false;
        }
    }

    IEnumerator OpenPauseScreenWithScreenshot()
    {
        // Waiting for the end of the frame lets ReadPixels copy the finished frame; Apply then
        // uploads the pixels so the pause UI can show them.
        yield return new WaitForEndOfFrame();
        screenshot = new Texture2D(Screen.width, Screen.height);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();

        UIManager.Instance.SetUIActive<PauseUI>(true);
    }

    [PunRPC]
    public void Initialize()
    {
        // Both coroutines run side by side: GameStart does the match setup while the tutorial UI
        // runs its own start sequence.
        StartCoroutine(GameStart());
        StartCoroutine(UIManager.Instance.GetUI<TutorialUI>().StartGame());
    }

    [PunRPC]
    public void Restart(bool resetPlayerData)
    {
        MultiplayerManager.instance.Reset(resetPlayerData);
    }

    public void AddTensionLevel(float tensionLevel)
    {
        // Clamp01 keeps the sum in 0..1, e.g. 0.95 plus 0.2 stores 1 and 0.1 minus 0.3 stores 0.
        this.tensionLevel = Mathf.Clamp01(this.tensionLevel + tensionLevel);

        // The music parameter is updated only when the float remainder of the new level by 0.1 is
        // exactly zero.
        if (this.tensionLevel % 0.1f == 0)
            AudioManager.SetMusicParameter("Tension Level", this.tensionLevel);
    }

    public void CheckDeadPlayers()
    {
        // A character that is passed out, or dead and not showering, counts as down; the first one
        // still up ends the check early. Null entries are skipped.
        foreach (var player in MultiplayerManager.instance.playerCharacters)
        {
            if (player == null)
            {
                continue;
            }
            else
            {
                if (!player.dead || player.isShowering)
                {
                    if (!player.isPassedOut)
                    {
                        return;
                    }
                }
            }
        }

        // An empty list never ends the match, but a list holding only null entries does.
        if (MultiplayerManager.instance.playerCharacters.Count > 0)
        {
            StartCoroutine(GameOverDelay());
        }
    }

    /// <summary>
    /// Unlike CheckDeadPlayers, showering is ignored here: any non-null character that is neither
    /// dead nor passed out gives false, and an empty list gives true.
    /// </summary>
    public bool IsGameOver()
    {
        foreach (var player in MultiplayerManager.instance.playerCharacters)
        {
            if (player == null)
            {
                continue;
            }
            else
            {
                if (!player.dead && !player.isPassedOut)
                {
                    return false;
                }
            }
        }

        return true;
    }
    public void CheckActivatedRooms()
    {
        bool checkAllRoom = true;
        // Rooms without a core are skipped, so if no room has a core the match counts as won.
        foreach (var room in RoomManager.Instance.Rooms)
        {
            if (room.roomCore != null)
            {
                if (!room.roomCore.isOn)
                {
                    checkAllRoom = false;
                    break;
                }
            }
        }

        if (checkAllRoom)
        {
            StartCoroutine(GameWonDelay());
        }
    }

    /// <summary>
    /// Both counts grow with each BroadcastLocalPlayers call and are compared in
    /// WaitForPlayersCount against Photon's player list and the spawned characters.
    /// </summary>
    int clientsCount;
    int playersCount;

    [PunRPC]
    public void BroadcastLocalPlayers(int localPlayers)
    {
        // Each client sends this from GameStart with its local player count; e.g. clients with 2
        // and 1 local players give clientsCount 2 and playersCount 3.
        playersCount += localPlayers;
        clientsCount++;
    }

    IEnumerator WaitForPlayersCount()
    {
        // Polls every 0.2 seconds until every client has reported and every reported character
        // exists on this client.
        while (PhotonNetwork.PlayerList.Length != clientsCount || MultiplayerManager.instance.playerCharacters.Count != playersCount)
        {
            yield return new WaitForSeconds(0.2f); 
        }

        // Writes the field directly with the starting credits from GameValues, truncated to int.
        credits = (int)GameValues.Instance.InitialCredits;

        for (int i = 0; i < MultiplayerManager.instance.playerCharacters.Count; i++)
        {
            var player = MultiplayerManager.instance.playerCharacters[i];
            // Only characters this client owns are moved; spawn points are picked by index in the
            // shared character list, so there must be at least as many points as characters.
            if (player.photonView.IsMine)
            {
                player.transform.position = PlayerSpawner.Instance.playerInstantiatePos[i].transform.position;
            }
        }

        // Solo non-tutorial matches get the dog workstation as a free purchase, and every shop
        // entry whose ID contains Dog is removed.
        if (MultiplayerManager.instance.playerCount == 1 && !Spaceship.Instance.IsTutorialLevel)
        {
            ShopManager.Instance.NewPurchase(new ShopPurchase
            {
                itemID = "Furniture-Dog",
                pricePaid = 0,
                time = 25,
                timer = 25,
                prefab = Resources.Load<GameObject>("Workstation_Dog")
            });

            ShopManager.Instance.shopData.RemoveAll(x => x.ItemID.Contains("Dog"));

            if (!accessibilityMode)
                AchievementsManager.Instance.ReportAchievement("StartSoloMatch");
        }

        // Set last, so Update starts the clock and end checks only after the setup above.
        gameStarted = true;
    }

    public bool accessibilityMode
    {
        get
        {
            // Computed once and cached: offline it reads the saved setting, where any nonzero
            // value means on; online it is always false.
            if (!_accessibilityMode.HasValue)
            {
                if (PhotonNetwork.OfflineMode)
                    _accessibilityMode = PlayerPrefs.GetInt("accessibilityMode", 0) == 0 ? false : true;
                else
                    _accessibilityMode = false;
            }

            return _accessibilityMode.Value;
        }
    }

    bool? _accessibilityMode;

    IEnumerator GameStart()
    {
        bonusMaxFatigue = 0;
        timesCookedToOfferStorage = 0;
        timesEnergyCoreWasAttacked = 0;
        
        gameOver = false;
        gamePaused = false;
        gameSoftPaused = false;

        AudioManager.MuteBus("Sfx/01_UI", false);
        AudioManager.MuteBus("Sfx/05_Items", false);
        AudioManager.ChangeSnapshot(AudioSnapshot.Gameplay);
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/press_any_button");
        
        // The blink tween is created only once and loops, scaling the light strip off colour
        // between full and 0.4 brightness over 0.75 seconds each way.
        if (blinkTween == null)
        {
            blinkTween = LeanTween.value(1, 0.4f, 0.75f).setLoopPingPong().setEaseInOutQuint().setOnUpdate((float v) =>
            {
                GameValues.Instance.lightStripOffCurrentColor = GameValues.Instance.lightStripOffColor * v;
            });
        }
        
        // Resumes dispatch of queued incoming Photon messages, so RPCs such as
        // BroadcastLocalPlayers from other clients get handled.
        PhotonNetwork.IsMessageQueueRunning = true;

        yield return new WaitForSeconds(.6f);

        UIManager.Instance.SetUIActive<RefrigeratorManagerUI>(true);

        // AllViaServer delivers to everyone through the server, this client included, so each
        // client counts itself the same way it counts the others.
        photonView.RPC("BroadcastLocalPlayers", RpcTarget.AllViaServer, new object[] { MultiplayerManager.instance.LocalPlayerDatas.Count });
                
        MultiplayerManager.instance.InstantiateLocalPlayers();
        
        // WaitForPlayersCount finishes setup later and sets gameStarted; the rest of this method
        // runs without waiting for it.
        StartCoroutine(WaitForPlayersCount());
        
        ResetMatchTime();

        if (OnGameStarted != null)
        {
            OnGameStarted.Invoke();
        }

        if (Spaceship.Instance.IsTutorialLevel)
        {
            UIManager.Instance.SetUIActive<TutorialLevel>(true);
        }
        else
        {
            // Saves the room's shipSize custom property as a string preference.
            PlayerPrefs.SetString("shipSize", (string)PhotonNetwork.CurrentRoom.CustomProperties["shipSize"]);
        }

        UIManager.Instance.SetUIActive<CurrencyUI>(true);
        UIManager.Instance.SetUIActive<ShipUI>(true);
    }

    IEnumerator GameOverDelay()
    {
        // Set before the delay so Update stops calling CheckDeadPlayers and this coroutine is not
        // started again.
        gameOver = true;

        yield return new WaitForSeconds(2f);

        // RpcTarget.All runs GameOver on every client, this one included.
        photonView.RPC("GameOver", RpcTarget.All);
    }

    [PunRPC]
    private void GameOver()
    {
        // Runs on every client: each updates its own stored totals, and only the master client
        // sends the analytics event.
        SendAnalytics(false);

        AudioManager.SetMusicParameter("Progression", 5);
        UIManager.Instance.SetUIActive<GameOverUI>(true);

        if (Spaceship.Instance.IsTutorialLevel)
        {
            string title = Localization.Instance.Get("UI-Dialog-TutorialFailed");
            string description = Localization.Instance.Get("UI-Dialog-TutorialFailedDescription");

            List<DialogButton> dialogButtons = new List<DialogButton>();

            DialogButton dialogButton = new DialogButton();
            dialogButton.text = Localization.Instance.Get("UI-Dialog-YesButton");
            dialogButton.callback = RestartTutorialAction;
            dialogButtons.Add(dialogButton);

            dialogButton = new DialogButton();
            dialogButton.text = Localization.Instance.Get("UI-Dialog-ExitButton");
            dialogButtons.Add(dialogButton);

            DialogWindow.Open(title, description, dialogButtons);
        }
        else if (!accessibilityMode)
        {
            AchievementsManager.Instance.ReportAchievement("PlayFewMatches");
            AchievementsManager.Instance.ReportAchievement("PlayMoreMatches");
            // PlayOnline here needs an online room with more than one Photon player.
            if (!PhotonNetwork.OfflineMode && PhotonNetwork.CurrentRoom.PlayerCount > 1)
                AchievementsManager.Instance.ReportAchievement("PlayOnline");
                    
            AchievementsManager.Instance.SaveJsonFile();
        }

        if (OnGameOver != null)
        {
            OnGameOver.Invoke();
        }
    }

    public void RestartTutorialAction()
    {
        // Every client resets while keeping player data, then this client loads the Empty level
        // through Photon.
        photonView.RPC("Restart", RpcTarget.All, false);
        PhotonNetwork.LoadLevel("Empty");
    }

    IEnumerator GameWonDelay()
    {
        // gameOver blocks further end checks; the one-frame yield sends the RPC on the next frame.
        gameOver = true;
        yield return 0;

        photonView.RPC("GameWon", RpcTarget.All);
    }

    [PunRPC]
    private void GameWon()
    {
        SendAnalytics(true);

        UIManager.Instance.SetUIActive<VictoryUI>(true);

        if (ChallengeManager.Instance.isOn && !accessibilityMode)
        {
            string completedChallenges = PlayerPrefs.GetString("challengesCompleted", string.Empty);
            string[] completedChallengesSlipt = completedChallenges.Split('|');
            // Completed seeds are stored as one '|'-joined string, e.g. empty becomes 42 and then
            // 42|7; a seed already present reports nothing.
            if (!completedChallengesSlipt.Contains(ChallengeManager.Instance.challengeSeed.ToString()))
            {
                PlayerPrefs.SetString("challengesCompleted", completedChallenges == string.Empty ? ChallengeManager.Instance.challengeSeed.ToString() : completedChallenges + "|" + ChallengeManager.Instance.challengeSeed.ToString());

                AchievementsManager.Instance.ReportAchievement("WinWeeklyChallenge");
                AchievementsManager.Instance.ReportAchievement("WinWeeklyChallenge2");
                AchievementsManager.Instance.ReportAchievement("WinWeeklyChallenge3");
                AchievementsManager.Instance.ReportAchievement("WinWeeklyChallenge4");
                AchievementsManager.Instance.ReportAchievement("WinWeeklyChallenge5");
            }
        }

        AudioManager.SetMusicParameter("Progression", 4);

        if (Spaceship.Instance.IsTutorialLevel)
        {
            AchievementsManager.Instance.ReportAchievement("CompleteTutorial");
        }

        if (!accessibilityMode)
        {
            AchievementsManager.Instance.ReportAchievement("PlayFewMatches");
            AchievementsManager.Instance.ReportAchievement("PlayMoreMatches");
            // Unlike GameOver, this checks for at least one player beyond this client's local
            // ones.
            if (!PhotonNetwork.OfflineMode && MultiplayerManager.instance.playerCount > MultiplayerManager.instance.localPlayersCount)
                AchievementsManager.Instance.ReportAchievement("PlayOnline");

            // differenciate between ship sizes
            if (Spaceship.Instance.generator.GetShipSize() == Spaceship.Instance.generator.numberOfRoomsSmall)
            {
                AchievementsManager.Instance.ReportAchievement("WinSmallShip");
            }
            else if ((Spaceship.Instance.generator.GetShipSize() == Spaceship.Instance.generator.numberOfRoomsMedium))
            {
                AchievementsManager.Instance.ReportAchievement("WinMediumShip");
            }
            else if ((Spaceship.Instance.generator.GetShipSize() == Spaceship.Instance.generator.numberOfRoomsLarge))
            {
                AchievementsManager.Instance.ReportAchievement("WinLargeShip");
            }

            // The win-without achievements are reported only on ships with more rooms than the
            // small size.
            if (Spaceship.Instance.generator.GetShipSize() > Spaceship.Instance.generator.numberOfRoomsSmall)
            {
                if(!hasCooked)
                    AchievementsManager.Instance.ReportAchievement("WinWithoutCooking");
                if (!hasSleeped)
                    AchievementsManager.Instance.ReportAchievement("WinWithoutSleeping");
                if (!hasShopped)
                    AchievementsManager.Instance.ReportAchievement("WinWithoutShopAppliances");
                if (!hasKilled)
                    AchievementsManager.Instance.ReportAchievement("WinWithoutKillingAliens");
                if (!hasShowered)
                    AchievementsManager.Instance.ReportAchievement("WinWithoutShowering");
            }

            AchievementsManager.Instance.SaveJsonFile();
        }

        if (OnGameOver != null)
        {
            OnGameOver.Invoke();
        }
    }

    public IEnumerator ExitToMainMenuRoutine(bool fromMatch = false)
    {
        // When leaving an online room from a match, FriendInviteListener is told to keep the
        // previous room and set up its connection string before the disconnect below.
        if (fromMatch && PhotonNetwork.IsConnected && PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode)
        {
            FriendInviteListener.Instance.keepPreviousRoom = true;
            FriendInviteListener.Instance.SetupConnectionString(true);
        }

        ScreenFadeManager.Instance.AnimateFadeOut();
        // Called directly, not as an RPC, so only this client resets, with player data cleared.
        Restart(true);

        if (!PhotonNetwork.OfflineMode)
            NetworkConnect.instance.Disconnect();

        // The one-second wait gives the fade-out time to play before the menu scene loads.
        yield return new WaitForSeconds(1f);

        SceneManager.LoadScene("0_MainMenu");
    }

    void SendAnalytics(bool matchWon)
    {
        // Lifetime match count and play time are read, increased and written back to PlayerPrefs
        // on each call.
        matchesPlayedAllTime = PlayerPrefs.GetInt("matchesPlayedAllTime", 0);
        matchesPlayedAllTime++;

        PlayerPrefs.SetInt("matchesPlayedAllTime", matchesPlayedAllTime);

        allPlayedTime = PlayerPrefs.GetFloat("allPlayedTime", 0);
        allPlayedTime += matchTime;

        PlayerPrefs.SetFloat("allPlayedTime", allPlayedTime);

        if (PhotonNetwork.IsMasterClient)
        {
            Dictionary<string, object> mapDimensions = new Dictionary<string, object>()
            {
                { "Win", matchWon},
              { "NumberOfPlayers", MultiplayerManager.instance.playerCount },
              { "SpaceshipRoomCount", RoomManager.Instance.RoomCount },
              { "SpaceshipRoomOnCount", RoomManager.Instance.RoomOnCount },
              { "Online", !PhotonNetwork.OfflineMode },
            };

            AnalyticsManager.SendAnalytics("MatchEnded", mapDimensions);
        }
    }

    /// <summary>
    /// Set on every unpause request, even one that changes nothing, and cleared by Update.
    /// </summary>
    bool justUnpaused;
    public void PauseGame(bool pause)
    {
        if (!pause)
        {
            justUnpaused = true;
        }

        // A full pause happens only when the state changes and MultiplayerManager reports IsLocal;
        // then every GameObject gets OnPauseGame or OnResumeGame, with no error for objects
        // lacking a handler.
        if (gamePaused != pause && MultiplayerManager.instance != null && MultiplayerManager.instance.IsLocal)
        {
            if (pause)
            {
                AudioManager.PlayOneShot("event:/02_UI/01_General_UI/info_screen_open");
            }
            else
            {
                AudioManager.PlayOneShot("event:/02_UI/01_General_UI/info_screen_close");
            }

            gamePaused = gameSoftPaused = pause;
            
            // FindObjectsOfType returns only active objects, so inactive ones do not get the
            // message.
            Object[] objs = FindObjectsOfType(typeof(GameObject));

            foreach (GameObject go in objs)
            {
                if (pause)
                {
                    go.SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    go.SendMessage("OnResumeGame", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            // In every other case the clock keeps running: gamePaused is cleared and only the
            // soft-pause flag follows the request.
            gamePaused = false;
            gameSoftPaused = pause;
        }
    }

    public void ResetMatchTime()
    {
        matchTime = 0.0f;
    }

    public void UpdateMatchTime(float value)
    {
        matchTime += value;
    }

    #region Accessibility Control

    bool StartButtonPressed()
    {
        // Any Rewired player's START button, or Escape on the keyboard, pressed this frame counts.
        foreach (var player in ReInput.players.Players)
        {
            if (player.GetButtonDown((int)GameAction.START))
            {
                return true;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            return true;
        }

        return false;
    }

    #endregion

    LTDescr blinkTween;
    
    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The owner writes credits then tension, and receivers must read them in that same order;
        // the read sets the credits field directly.
        if (stream.IsWriting)
        {
            stream.SendNext(credits);
            stream.SendNext(tensionLevel);
        }
        else
        {
            credits = (int)stream.ReceiveNext();
            tensionLevel = (float)stream.ReceiveNext();
        }
    }

    #region PUN CALLBACK
    void IConnectionCallbacks.OnConnected()
    {
    }

    void IConnectionCallbacks.OnConnectedToMaster()
    {
    }

    void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
    {
        // Every disconnect pauses, but only disconnects not started by client logic show the
        // dialog, with the cause added to its text.
        PauseGame(true);
        if (cause != DisconnectCause.DisconnectByClientLogic)
        {
            string title = Localization.Instance.Get("UI-Dialog-DisconnectTitle");
            string description = Localization.Instance.Get("UI-Dialog-DisconnectDescription") + " " + cause;

            List<DialogButton> dialogButtons = new List<DialogButton>();

            DialogButton dialogButton = new DialogButton();
            dialogButton.text = Localization.Instance.Get("UI-Dialog-DisconnectOKButton");
            dialogButton.callback = DisconnectedAction;
            dialogButtons.Add(dialogButton);

            DialogWindow.Open(title, description, dialogButtons);
        }
    }

    void DisconnectedAction()
    {
        // Resets with player data cleared, and loads the main menu only if it is not already
        // loaded.
        Restart(true);
        if (!SceneManager.GetSceneByName("0_MainMenu").isLoaded)
        {
            SceneManager.LoadScene("0_MainMenu");
        }
    }

    void IConnectionCallbacks.OnRegionListReceived(RegionHandler regionHandler)
    {
    }

    void IConnectionCallbacks.OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    void IConnectionCallbacks.OnCustomAuthenticationFailed(string debugMessage)
    {
    }

    public void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
    }

    public void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        foreach (var player in MultiplayerManager.instance.playerCharacters)
        {
            if (player == null)
                continue;

            // Characters owned by the leaving player, or with no owner, drop what they hold and
            // free any module they were using.
            if (player.photonView.Owner == otherPlayer || player.photonView.Owner == null)
            {
                if (player.isGrabbing)
                    player.grabbing.Ungrab();

                foreach (var module in ModuleManager.Instance.Modules)
                {
                    if (module.WhoIsUsing == player)
                        module.CancelProcessing();
                }
            }
        }
    }

    public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
    }

    public void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
    }

    public void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
    }
    #endregion
}
