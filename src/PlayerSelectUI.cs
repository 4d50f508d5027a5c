/*
 * Runs the player selection screen. Players join locally with any controller, pick heads and get
 * ready, can go online through Photon to share a room, and then start the game together. Input is
 * read through Rewired each frame in UpdateRoutine and Update, and on-screen buttons change local
 * state. Both broadcast Photon events that OnEvent applies on every client, so ready flags and
 * colors change only when the event arrives, even on the client that sent it. The master client
 * decides when every occupied slot is ready, runs the countdown, writes the seed and ship size
 * into room properties and loads the level. NetworkConnect status updates and PUN callbacks decide
 * which buttons are active, greyed out or hidden for host and guests, and OnEnable resets every
 * slot and list before the controlling player is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Steamworks;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Registered as a PUN callback target in OnEnable and removed in OnDisable, so the explicit
/// interface callbacks at the end fire only while the screen is enabled. playerUIs is a fixed set
/// of slots; players lists everyone shown in them, local and remote, matched to slots by id.
/// </summary>
public class PlayerSelectUI : MonoBehaviourPun, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, IOnEventCallback
{
    /// <summary>
    /// One on-screen player slot: its model, name label, arrows, kick, host and ready icons, and
    /// the heads it can show. A slot counts as free when its playerModel is inactive, and the outer
    /// class finds a slot by comparing PlayerId with PlayerData.Id; ShowPlayerUI fills and clears
    /// slots.
    /// </summary>
    [Serializable]
    public class PlayertUI
    {
        /// <summary>
        /// True when the slot belongs to a player on this machine; only such slots react to head
        /// scrolling, and the host resends only their heads to late joiners.
        /// </summary>
        public bool isLocal;
        public GameObject playerSelectUI;
        public TextMeshProUGUI confirmLabel;
        public GameObject leftArrow;
        public GameObject rightArrow;
        public GameObject kickIcon;
        public Image readyImage;
        public Image managerImage;
        public GameObject playerModel;
        public List<Renderer> playerRenderers;

        public string PlayerId { get;set; }

        /// <summary>
        /// Name of the head child currently shown, kept in step by both SetHead overloads so
        /// OnPlayerEnteredRoom can resend it.
        /// </summary>
        public string headId;
        /// <summary>
        /// Parent of the head objects; children whose names contain "Character" are never listed as
        /// heads and are never hidden by SetHead.
        /// </summary>
        [SerializeField] private Transform headsParent;
        /// <summary>
        /// Heads this slot can cycle through, rebuilt from scratch by every SetLocal call.
        /// </summary>
        private List<GameObject> playerHeads;

        /// <summary>
        /// Read by CheckReadyPlayers and UpdateRoutine; written only through SetReady so the icon
        /// always matches.
        /// </summary>
        public bool isReady;

        /// <summary>
        /// Clears the host and ready icons and shows the localized join prompt; OnEnable calls this
        /// on every slot after freeing the slots of a previous visit.
        /// </summary>
        public void Initialize()
        {
            SetHost(false);
            SetReady(false);
            confirmLabel.text = Singleton<Localization>.Instance.Get("UI-PlayerSelect-AnyKey");
        }

        /// <summary>
        /// Must run before any head call, because it creates playerHeads afresh. A local slot lists
        /// only unlocked heads: a child whose name contains Slug, Bucket, Fox, Shark or Sloth is
        /// skipped unless its award is achieved, and every other non-Character child is always
        /// offered. A remote slot lists every non-Character head, so any head id sent by another
        /// player can be shown.
        /// </summary>
        public void SetLocal(bool status)
        {
            isLocal = status;
            playerHeads = new List<GameObject>();
            if (status == true)
            {
                foreach (Transform child in headsParent)
                {
                    if (child.name.Contains("Character"))
                        continue;

                    if (child.name.Contains("Slug") && !Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadSlug))
                        continue;

                    if (child.name.Contains("Bucket") && !Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadAlien))
                        continue;
                        
                    if (child.name.Contains("Fox") && !Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadFox))
                        continue;

                    if (child.name.Contains("Shark") && !Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadShark))
                        continue;

                    if (child.name.Contains("Sloth") && !Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadSloth))
                        continue;
                    playerHeads.Add(child.gameObject);
                }
            }
            else
            {
                foreach (Transform child in headsParent)
                {
                    if (child.name.Contains("Character"))
                        continue;
                    playerHeads.Add(child.gameObject);
                }
            }
        }

        /// <summary>
        /// The model's active state is the occupied marker GetFirstOpenPlayerSlot reads. The kick
        /// icon follows show only on the master client; on every other client it is always hidden.
        /// </summary>
        public void ShowUIElements(bool show = true)
        {
            playerModel.SetActive(show);

            if (kickIcon != null && PhotonNetwork.IsMasterClient)
            {
                kickIcon.SetActive(show);
            }
            else if (kickIcon != null)
            {
                kickIcon.SetActive(false);
            }
        }

        /// <summary>
        /// Puts the same material on every renderer of the slot. colorId indexes playerMaterials
        /// directly; ChangeColor checks the range before calling, and AddLocalPlayer passes the
        /// controller id.
        /// </summary>
        public void SetColor(int colorId, List<Material> playerMaterials)
        {
            foreach (var render in playerRenderers)
            {
                render.material = playerMaterials[colorId];
            }
        }

        /// <summary>
        /// Picks a name from playerHeads at random and shows it through SetHead(string), returning
        /// the name so AddLocalPlayer can store it in PlayerData.HeadId; SetLocal must already have
        /// filled playerHeads.
        /// </summary>
        public string SetRandomHead()
        {
            var headId = playerHeads[UnityEngine.Random.Range(0, playerHeads.Count - 1)].name;
            return SetHead(headId);
        }

        /// <summary>
        /// Hides every non-Character child, then activates each listed head whose name equals
        /// headId. A null or unknown id leaves no head visible but is still stored; ShowPlayerUI
        /// passes null for a new local player just before SetRandomHead picks a real head. No sound
        /// plays, so this suits heads arriving from the network.
        /// </summary>
        public string SetHead(string headId)
        {
            foreach (Transform child in headsParent)
            {
                if (child.name.Contains("Character"))
                    continue;
                child.gameObject.SetActive(false);
            }
            foreach (var head in playerHeads)
            {
                if (head.name.Equals(headId))
                {
                    head.SetActive(true);
                }
            }
            this.headId = headId;

            return headId;
        }

        /// <summary>
        /// Index form used while scrolling: plays the scroll sound, hides all non-Character
        /// children and shows playerHeads[headIndex], which must be in range; NextHead and
        /// PreviousHead guarantee that by wrapping.
        /// </summary>
        public string SetHead(int headIndex)
        {
            AudioManager.PlayUISound(UISound.HeadScroll);
            foreach (Transform child in headsParent)
            {
                if (child.name.Contains("Character"))
                    continue;
                child.gameObject.SetActive(false);
            }
            
            playerHeads[headIndex].SetActive(true);
            headId = playerHeads[headIndex].name;

            return playerHeads[headIndex].name;
        }
        
        /// <summary>
        /// One head forward with wraparound: with 4 heads and the current at index 3 the index
        /// becomes 4 and wraps to 0. An id not in the list makes FindIndex return -1, so the
        /// increment lands on the first head.
        /// </summary>
        public string NextHead(string currentHeadId)
        {
            var index = playerHeads.FindIndex(obj => obj.name.Equals(currentHeadId));
            if (++index >= playerHeads.Count)
                index = 0;
            return SetHead(index);
        }
        
        /// <summary>
        /// One head back with wraparound: index 0 becomes -1 and wraps to Count - 1. An unknown id
        /// gives -1, then -2, which also wraps to the last head.
        /// </summary>
        public string PreviousHead(string currentHeadId)
        {
            var index = playerHeads.FindIndex(obj => obj.name.Equals(currentHeadId));
            if (--index < 0)
                index = playerHeads.Count - 1;
            return SetHead(index);
        }

        /// <summary>
        /// Only the manager icon changes; PlayerData.IsHost is set separately in OnJoinedRoom.
        /// </summary>
        public void SetHost(bool isHost)
        {
            managerImage.gameObject.SetActive(isHost);
        }

        public void SetReady(bool isReady)
        {
            this.isReady = isReady;
            readyImage.gameObject.SetActive(isReady);
        }

        
    }

    /// <summary>
    /// How SetButtonState shows a button. Active is visible and clickable with white text, Inactive
    /// is visible with grey text and cannot be clicked, and Hidden is switched off.
    /// </summary>
    private enum ButtonState
    {
        Active = 0,
        Inactive = 1,
        Hidden = 2
    }

    /// <summary>
    /// Scene the master loads in StartGame; the other clients follow because StartGame turns on
    /// AutomaticallySyncScene first.
    /// </summary>
    public const string LevelName = "1_Game";
    public TextMeshProUGUI continueText;
    public TextMeshProUGUI offlineModeText;
    public TextMeshProUGUI notificationText;
    public RectTransform notificationImage;
    

    public FriendInviteUI friendInviteWindow;
    public LoadingUI loadingUI;
    public CarouselUI shipSizeCarousel;
    

    /// <summary>
    /// Last status pushed by NetworkConnect through UpdateNetworkStatus. Disconnected allows local
    /// join and leave in UpdateRoutine, JoinedRoom drives the start button and the countdown, and
    /// any other value runs the inactivity timer in Update.
    /// </summary>
    public NetworkStatus networkStatus = NetworkStatus.Disconnected;
    public TextMeshProUGUI regionText;

    /// <summary>
    /// Label colors SetButtonState uses: white for Active, grey for Inactive and Hidden.
    /// </summary>
    private Color activeTextColor = new Color(1, 1, 1);
    private Color inactiveTextColor = new Color(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// The slot index doubles as the color index the master sends in UpdatePlayerColors.
    /// </summary>
    public List<PlayertUI> playerUIs = new List<PlayertUI>();
    /// <summary>
    /// Everyone shown in a slot, local and remote; local entries are also in
    /// MultiplayerManager.instance.LocalPlayerDatas.
    /// </summary>
    public List<PlayerData> players = new List<PlayerData>();
    public List<PlayerData> localPlayers = new List<PlayerData>();
    public List<Material> playerMaterials;

    /// <summary>
    /// Result of the latest CheckReadyPlayers pass, read one second later by
    /// WaitForReadyFeedbackAndStart.
    /// </summary>
    private bool canStartGame = false;
    /// <summary>
    /// Set once the first local player exists; ShowPlayerUI uses the change from false to true to
    /// start the pulsing continue text only once.
    /// </summary>
    private bool canStartMatchmaking = false;

    /// <summary>
    /// True between a start-countdown event carrying true and one carrying false. While set, head
    /// scrolling and local join and leave stop, and Cancel cancels the countdown.
    /// </summary>
    private bool gameIsStarting = false;
    
    
    /// <summary>
    /// Seconds left in the countdown. It is reset to countdown (8) whenever a countdown starts or
    /// stops and lowered every frame in UpdateRoutine. The master fires the start-game event when
    /// it reaches animationTimer (2), so about 6 seconds are counted before the jump animation.
    /// </summary>
    private float startTimer = 0;
    private const float countdown = 8;
    private const float animationTimer = 2;
    private float idleTimer;
    /// <summary>
    /// Next whole second that plays a tick. UpdateRoutine lowers it whenever the rounded timer
    /// equals it, so ticks play at 5, 4, 3, 2, 1 and 0, after which the clamped timer can no longer
    /// match -1.
    /// </summary>
    private int countdownTemp = 5;
    private float timeReturnMainMenu = 15;

    public int localPlayersCount;

    /// <summary>
    /// Last frame's stick state, so AnyLeftButtonPressed and AnyRightButtonPressed report one press
    /// per push rather than one per frame.
    /// </summary>
    private bool inputWasRight;
    private bool inputWasLeft;
    /// <summary>
    /// Room type for the next lobby entry: UpdateNetworkStatus joins a random public room when
    /// false, and a private or invited room when true.
    /// </summary>
    public bool isPrivate;
    private bool offline;
    public CharacterSelectionVFXManager scenarioVFXManager;
    public GameObject playersInfo;

    public GameObject buttonWeeklyChallenge;
    public GameObject buttonShipSize;
    public GameObject buttonStartMatchmaking;
    public GameObject buttonCancelMatchmaking;
    public GameObject buttonGoOffline;
    public GameObject buttonMakePrivate;
    public GameObject buttonMakePublic;
    public GameObject buttonInviteFriends;
    public GameObject buttonStartMatch;
    public GameObject buttonBackToMenu;
    public GameObject buttonBackToSelection;
    public GameObject buttonCancelCountdown;
    public Toggle challengeToggle;
    public GameObject challengeBalloon;
    public TextMeshProUGUI challengeBaloonTitle;
    public TextMeshProUGUI challengeBaloonText;
    public Color challengeButtonHighlightColor;
    public Color challengeButtonBGColor;
    public Color originalButtonColor;

    /// <summary>
    /// Read from the DebugOptions resource in OnEnable; when set, SetInitialButtons greys out
    /// inviting and online matchmaking.
    /// </summary>
    private bool forceOffline;
    /// <summary>
    /// Handles of the looping warp and warp-cancel sounds, kept so each loop can be stopped when
    /// the other starts, and both when the game starts.
    /// </summary>
    private int warpSoundId;
    private int warpCancelSoundId;

    /// <summary>
    /// Event codes this screen raises and OnEvent dispatches on. Payloads are object arrays:
    /// countdown {bool}, head {playerId, headName}, color {playerId, slotIndex}, ship size {size},
    /// ready {playerId, bool} and challenge {bool}; start game carries no data.
    /// </summary>
    private readonly byte StartGamePhotonEvent = 1;
    private readonly byte StartCountdownPhotonEvent = 0;
    private readonly byte ChangeHeadPhotonEvent = 2;
    private readonly byte ChangeColorPhotonEvent = 3;
    private readonly byte ChangeShipSizePhotonEvent = 4;
    private readonly byte SetReadyPhotonEvent = 5;
    private readonly byte WeeklyChallengeEvent = 6;

    /// <summary>
    /// Countdown dialog shown from 150 seconds of inactivity, and the notice opened after the
    /// automatic disconnect at 180.
    /// </summary>
    private DialogWindow AFKWindow;
    private DialogWindow disconnectedWindow;
    /// <summary>
    /// Seconds since any Rewired button press, counted only while networkStatus is not
    /// Disconnected.
    /// </summary>
    private float AFKTimer;
    /// <summary>
    /// Room visibility saved when a countdown begins, because UpdateRoutine hides the room during
    /// the countdown; a cancelled countdown puts this value back.
    /// </summary>
    private bool roomWasVisible = true;

    /// <summary>
    /// Sounds are wired here, once per lifetime, rather than in OnEnable, so re-enabling the screen
    /// does not give each button a second EventTrigger.
    /// </summary>
    private void Awake()
    {
        StartCoroutine(CreateHoverAudio());
    }

    /// <summary>
    /// Adds an EventTrigger to every Button under this object, inactive ones included, and waits a
    /// frame after each one, so the setup spreads over as many frames as there are buttons.
    /// </summary>
    private IEnumerator CreateHoverAudio()
    {
        var buttons = GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            if (!button)
                continue;

            var trigger = button.gameObject.AddComponent<EventTrigger>();

            // The wait falls between adding the trigger and filling it, so a button's sounds start
            // working only from the frame after its trigger appeared.
            yield return 1;
            
            //On Select (Click, Pressing Arrow Keys)
            //On Pointer Enter (Mouse Hover)
            var entries = new List<EventTriggerType>() {EventTriggerType.Select, EventTriggerType.PointerEnter};
            
            foreach (var entryType in entries)
            {
                var entry = new EventTrigger.Entry();
                entry.eventID = entryType;
                // Selecting the hovered button keeps mouse and controller focus on the same
                // control. Buttons whose names contain "Arrow" still play the hover sound but keep
                // focus where it was.
                entry.callback.AddListener((data) =>
                {
                    AudioManager.PlayUISound(UISound.HoverOver);
                    
                    if (EventSystem.current && !button.gameObject.name.Contains("Arrow")) //Exclude custom arrows
                    {
                        button.Select();
                        button.OnSelect(null); //this is just here to force the "OnSelect('baseEventData')" UnityEvent on the button
                    }
                });
                trigger.triggers.Add(entry);
            }

            //On Submit (Enter Key)
            var submitEntry = new EventTrigger.Entry();
            submitEntry.eventID = EventTriggerType.Submit;
            submitEntry.callback.AddListener((data) => { AudioManager.PlayUISound(UISound.StandardClick); });
            trigger.triggers.Add(submitEntry);
        }
    }

    /// <summary>
    /// Prepares a fresh visit, and the order matters. First the buttons and carousel are set up,
    /// any existing connection is dropped and callbacks are registered. Next the nickname and auth
    /// user id are set, then the previous visit's slots are freed and the lists cleared. Only after
    /// that is the controlling player added. The auth user id set here is the prefix of every local
    /// player id built in AddLocalPlayer.
    /// </summary>
    private void OnEnable()
    {
        
        // StartGame later calls ActivateChallenges again with the toggle's final state.
        ChallengeManager.Instance.ActivateChallenges(true);

        challengeBaloonText.text = ChallengeManager.Instance.GetWeeklyChallengeText();
        challengeBaloonTitle.text = ChallengeManager.Instance.GetWeeklyChallengeTitle();
        forceOffline = Resources.Load<DebugOptions>("DebugOptions").ForceOffline;



        SetInitialButtons();
        
        InitializeCarrousel();
        
        // SendMessage calls UpdateKey on the label's components, resetting the start button label
        // to the Get Ready key.
        buttonStartMatch.GetComponentInChildren<TextMeshProUGUI>()
            .SendMessage("UpdateKey", "UI-PlayerSelect-GetReady");
        

        if (PhotonNetwork.IsConnected)
        {
            NetworkConnect.instance.Disconnect();
        }

        PhotonNetwork.AddCallbackTarget(this);
        NetworkConnect.instance.OnNetworkStatusUpdate += UpdateNetworkStatus;
        shipSizeCarousel.OnChangeCallback += CheckForShipSizeChange;

        challengeBalloon.SetActive(false);
        // Runs after SetInitialButtons has made the challenge button active, so the hidden state
        // sticks until the award is achieved.
        if (!Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.WeeklyChallenge))
        {
            SetButtonState(buttonWeeklyChallenge, ButtonState.Hidden);
        }



        if (SteamManager.Initialized)
        {
            PhotonNetwork.LocalPlayer.NickName = SteamFriends.GetPersonaName();
            // The Steam id becomes the Photon user id, which KickPlayer matches against and which
            // prefixes local player ids.
            PhotonNetwork.AuthValues = new AuthenticationValues(SteamUser.GetSteamID().ToString());
        }
        else
        {
            PhotonNetwork.LocalPlayer.NickName = GetRandomName();
            PhotonNetwork.AuthValues =
                new AuthenticationValues(PhotonNetwork.LocalPlayer
                    .NickName);
        }

        // Slots are freed by id before players.Clear, since afterwards the ids needed to find them
        // would be gone.
        foreach (var playerData in players)
        {
            ShowPlayerUI(playerData.Id, false);
        }
        
        foreach (var playertUI in playerUIs)
        {
            playertUI.Initialize();
        }

        players.Clear();

        MultiplayerManager.instance.LocalPlayerDatas.Clear();

        offlineModeText.SendMessage("UpdateKey", "UI-PlayerSelect-PrivateGame");
        WaitingForPlayersUI();

        localPlayersCount = 0;
        idleTimer = timeReturnMainMenu;

        canStartMatchmaking = false;
        canStartGame = false;
        gameIsStarting = false;

        isPrivate = false;

        networkStatus = NetworkStatus.Disconnected;

        // The player who opened the screen from the main menu always joins first and takes the
        // first free slot.
        AddLocalPlayer(Singleton<MainMenu>.Instance.controllingPlayer);

        // UpdateRoutine is the per-frame input and status loop; CheckForInvite waits a frame, then
        // follows any pending friend invite.
        StartCoroutine(UpdateRoutine());
        StartCoroutine(CheckForInvite());
    }

    /// <summary>
    /// Offers ship sizes by award: SMALL only, SMALL/MEDIUM/ANY after SizeMedium, or all four after
    /// SizeLarge. It then restores the size saved under the shipSize preference, defaulting to
    /// SMALL. It runs again when leaving matchmaking or going offline, because ChangeShipSize
    /// narrows a guest's carousel to the host's single value.
    /// </summary>
    private void InitializeCarrousel()
    {
        if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.SizeLarge))
        {
            shipSizeCarousel.Initialize("SMALL", new List<string> { "SMALL", "MEDIUM", "LARGE", "ANY" });
        }
        else if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.SizeMedium))
        {
            shipSizeCarousel.Initialize("SMALL", new List<string> { "SMALL", "MEDIUM", "ANY"});
        }
        else
        {
            shipSizeCarousel.Initialize("SMALL", new List<string>{ "SMALL"});
        }
        shipSizeCarousel.SetValue(PlayerPrefs.GetString("shipSize", "SMALL"));
    }

    /// <summary>
    /// The one-frame wait lets OnEnable finish first. A non-empty connectionParam then marks the
    /// session private and starts online matchmaking, and UpdateNetworkStatus enters the invite
    /// room once the lobby is reached.
    /// </summary>
    private IEnumerator CheckForInvite()
    {
        yield return 1;
        if (!string.IsNullOrEmpty(Singleton<FriendInviteListener>.Instance.connectionParam))
        {
            isPrivate = true;
            StartMatchmaking();
        }
    }

    /// <summary>
    /// Undoes the registrations made in OnEnable and resets any pending invite, checking first that
    /// FriendInviteListener exists in the scene.
    /// </summary>
    public void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
        NetworkConnect.instance.OnNetworkStatusUpdate -= UpdateNetworkStatus;
        shipSizeCarousel.OnChangeCallback -= CheckForShipSizeChange;

        if (Singleton<FriendInviteListener>.SingletonInScene)
        {
            Singleton<FriendInviteListener>.Instance.ResetFriendInvite();
        }
    }

    /// <summary>
    /// PUN calls this for each event while the screen is registered, including this client's own
    /// events raised to ReceiverGroup.All. It dispatches by code to a handler that unpacks the
    /// object array; unknown codes are ignored.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        byte eventCode = photonEvent.Code;
        if (eventCode == StartCountdownPhotonEvent)
        {
            StartCountdown(photonEvent);
        }
        else if (eventCode == StartGamePhotonEvent)
        {
            StartCoroutine(StartGame());
        }
        else if (eventCode == ChangeHeadPhotonEvent)
        {
            ChangeHead(photonEvent);
        }
        else if (eventCode == ChangeColorPhotonEvent)
        {
            ChangeColor(photonEvent);
        }
        else if (eventCode == ChangeShipSizePhotonEvent)
        {
            ChangeShipSize(photonEvent);
        }
        else if (eventCode == SetReadyPhotonEvent)
        {
            SetReady(photonEvent);
        }
        else if (eventCode == WeeklyChallengeEvent)
        {
            SetWeeklyChallengeEvent(photonEvent);
        }
    }

    /// <summary>
    /// Fallback nickname when Steam is not initialized. It always returns "Player", which OnEnable
    /// also uses as the Photon auth user id.
    /// </summary>
    private string GetRandomName()
    {
        return "Player";
    }

    public void OpenFriendList()
    {
        friendInviteWindow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Gives focus to the invite button so controller navigation has a selected control again once
    /// the list closes.
    /// </summary>
    public void CloseFriendList()
    {
        friendInviteWindow.gameObject.SetActive(false);
        if (EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(buttonInviteFriends);
        }
    }

    /// <summary>
    /// Puts the screen into its waiting look. It clears gameIsStarting, resets the timer to 8,
    /// stops the loading animation and shows the player info and carousel. The waiting text appears
    /// only when connected online.
    /// </summary>
    private void WaitingForPlayersUI()
    {
        gameIsStarting = false;
        if (PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode)
            continueText.SendMessage("UpdateKey", "UI-PlayerSelect-WaitingPlayers");
        else
            continueText.text = String.Empty;
        startTimer = countdown;

        scenarioVFXManager.AnimateLoading(false);
        playersInfo.gameObject.SetActive(true);
        shipSizeCarousel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Requests to hide the challenge explanation are ignored while the challenge toggle is on, so
    /// the explanation stays up for an active challenge.
    /// </summary>
    public void ShowChallengeBalloon(bool show)
    {
        if (!show && challengeToggle.isOn)
            return;

        challengeBalloon.SetActive(show);
    }

    /// <summary>
    /// Applies the host's challenge state on receiving clients through the same SetWeeklyChallenge
    /// path the host uses.
    /// </summary>
    public void SetWeeklyChallengeEvent(EventData photonEvent)
    {
        var data = (object[])photonEvent.CustomData;
        var value = (bool)data[0];
        challengeToggle.isOn = value;
        SetWeeklyChallenge();
    }

    /// <summary>
    /// Flips the toggle locally. On the master it then broadcasts the new state, plus a forced
    /// LARGE size, before updating this client's own look.
    /// </summary>
    public void ToggleWeeklyChallenge()
    {
        challengeToggle.isOn = !challengeToggle.isOn;
        CheckForWeeklyChallengeActivation();
        SetWeeklyChallenge();
    }

    /// <summary>
    /// When on, forces LARGE, locks the size choice and recolors the start button. When off, it
    /// unlocks the size and restores the original color, hiding the balloon unless the challenge
    /// button holds focus; that check reads EventSystem.current, so an EventSystem must exist.
    /// </summary>
    public void SetWeeklyChallenge()
    {
        if (challengeToggle.isOn)
        {
            //Show Explanation Bubble
            challengeBalloon.SetActive(true);
            //Force Large Map
            shipSizeCarousel.SetValue("LARGE");
            //Lock Map Size choice
            SetButtonState(buttonShipSize, ButtonState.Inactive);
            // ColorBlock is a struct, so it is copied, changed and assigned back for the new
            // highlight color to apply.
            ColorBlock cb = buttonStartMatch.GetComponent<Button>().colors;
            cb.highlightedColor = challengeButtonHighlightColor;
            buttonStartMatch.GetComponent<Button>().colors = cb;
            buttonStartMatch.GetComponentInChildren<Image>().color = challengeButtonBGColor;
        }
        else
        {
            if (EventSystem.current.currentSelectedGameObject != buttonWeeklyChallenge)
            {
                challengeBalloon.SetActive(false);
            }
            
            //Allow Map Size choice
            SetButtonState(buttonShipSize, ButtonState.Active);
            ColorBlock cb = buttonStartMatch.GetComponent<Button>().colors;
            cb.highlightedColor = originalButtonColor;
            buttonStartMatch.GetComponent<Button>().colors = cb;
            buttonStartMatch.GetComponentInChildren<Image>().color = originalButtonColor;
        }
    }

    private void GameIsStartingUI()
    {
        startTimer = countdown;
        gameIsStarting = true;

        scenarioVFXManager.AnimateLoading(true);
        AudioManager.PlayOneShot("event:/02_UI/02_Main_Menu/warp", transform.position);
        //Mute items in order for warp engine not to make clicky clicks
        AudioManager.MuteBus("Sfx/05_Items", true);
        playersInfo.gameObject.SetActive(false);
        shipSizeCarousel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs every frame while the screen is enabled; Unity stops it when the GameObject is
    /// deactivated. Each pass refreshes the region label, handles join and leave while
    /// disconnected, handles Cancel, updates the privacy label and buttons, and forwards head and
    /// carousel input. In a joined room it also manages the start button and runs the countdown.
    /// </summary>
    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            yield return 1;


            // Shows the live cloud region when online, else the region saved in the photonRegion
            // preference, else nothing. The region code is upper-cased into a localization key, so
            // region "eu" reads the key UI-Settings-Region-EU.
            if (PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode && !string.IsNullOrEmpty(PhotonNetwork.CloudRegion))
            {
                regionText.text = Singleton<Localization>.Instance.Get("UI-Settings-Region") + ": " +
                    Singleton<Localization>.Instance.Get("UI-Settings-Region-" +
                        PhotonNetwork.CloudRegion.ToUpper());
            }
            else if (PlayerPrefs.HasKey("photonRegion"))
            {
                regionText.text = Singleton<Localization>.Instance.Get("UI-Settings-Region") + ": " +
                    Singleton<Localization>.Instance.Get("UI-Settings-Region-" +
                        PlayerPrefs.GetString("photonRegion").ToUpper());
            }
            else
            {
                regionText.text = string.Empty; 
            }
            
            // Appends the ping NetworkConnect measured for the current region, looked up by the
            // lower-cased code, giving for example " ( 42 ms )".
            if (PhotonNetwork.IsConnected && !String.IsNullOrEmpty(PhotonNetwork.CloudRegion) && NetworkConnect.pings.ContainsKey(PhotonNetwork.CloudRegion.ToLower()))
            {
                regionText.text += " ( " + NetworkConnect.pings[PhotonNetwork.CloudRegion.ToLower()] + " ms )";
            }

            // Computed before any input is handled, so Cancel this frame acts on the ready state
            // as it stood at the start of the frame.
            var ready = playerUIs.Find(o => o.isReady && o.isLocal) != null;
            if (networkStatus == NetworkStatus.Disconnected)
            {
                LookForLocalPlayers();
            }
            
            // Cancel from the menu's controlling player works in priority order: close the friend
            // list, cancel a running countdown, or toggle every local player's ready state.
            if (Singleton<MainMenu>.Instance.controllingPlayer.GetButtonDown("Cancel"))
            {
                if (friendInviteWindow.gameObject.activeSelf)
                {
                    CloseFriendList();
                }
                else if (gameIsStarting)
                {
                    CancelCountdown();
                }
                else if(ready)
                {
                    foreach (PlayerData pd in MultiplayerManager.instance.LocalPlayerDatas)
                    {
                        SetReady(pd.ControllerId);
                    }
                }
            }

            // Cancel from any of Rewired players 0 to 3, joined or not, plays the return sound and
            // also cancels a running countdown.
            if (ButtonPressedAnyPlayer("Cancel"))
            {
                AudioManager.PlayUISound(UISound.Return);
                if (gameIsStarting)
                {
                    CancelCountdown();
                }
            }
            
            
            // The label follows the connection: local when offline or in offline mode, public or
            // private from the current room's visibility.
            if (!PhotonNetwork.IsConnected || PhotonNetwork.OfflineMode)
            {
                offlineModeText.SendMessage("UpdateKey",
                    "UI-PlayerSelect-LocalGame");
            }
            else if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.IsVisible && !PhotonNetwork.OfflineMode)
            {
                offlineModeText.SendMessage("UpdateKey",
                    "UI-PlayerSelect-PublicGame");
            }
            else if (PhotonNetwork.InRoom && !PhotonNetwork.CurrentRoom.IsVisible && !PhotonNetwork.OfflineMode)
            {
                offlineModeText.SendMessage("UpdateKey",
                    "UI-PlayerSelect-PrivateGame");
            }

            CheckPrivacyButtonsVisibility();

            if (!gameIsStarting)
            {
                CheckForChangeCategoryInput();
            }

            // Stick pushes go to a CarouselUI under the selected object, so the ship size can
            // change without using its arrow buttons.
            if (AnyLeftButtonPressed() && EventSystem.current.currentSelectedGameObject != null)
            {
                var carousel = EventSystem.current.currentSelectedGameObject.GetComponentInChildren<CarouselUI>();
                if (carousel != null)
                {
                    carousel.InputLeft();
                }
            }

            if (AnyRightButtonPressed() && EventSystem.current.currentSelectedGameObject != null)
            {
                var carousel = EventSystem.current.currentSelectedGameObject.GetComponentInChildren<CarouselUI>();
                if (carousel != null)
                {
                    carousel.InputRight();
                }
            }
            
            

            // Online, a single player cannot start: while the room holds one player the start
            // button is greyed out with a waiting message, and it comes back when someone joins.
            // The interactable checks make each switch happen once rather than every frame.
            if (networkStatus == NetworkStatus.JoinedRoom)
            {
                if (buttonStartMatch.activeSelf && !PhotonNetwork.OfflineMode)
                {
                    if (PhotonNetwork.CurrentRoom.PlayerCount <= 1)
                    {
                        if (buttonStartMatch.GetComponent<Button>().interactable)
                        {
                            SetButtonState(buttonStartMatch, ButtonState.Inactive);
                            continueText.text = Singleton<Localization>.Instance.Get(
                                "UI-PlayerSelect-WaitingForAtLeastOnePlayer");
                        }
                    }
                    else
                    {
                        if (!buttonStartMatch.GetComponent<Button>().interactable)
                        {
                            SetButtonState(buttonStartMatch, ButtonState.Active);
                            continueText.text = Singleton<Localization>.Instance.Get("UI-PlayerSelect-WaitingPlayers");
                        }
                    }
                }
                
                // During the countdown every client closes and hides the room so no one joins
                // mid-start. Each client counts down locally and shows whole seconds, so 7.6 shows
                // as 8. At 2 seconds the cancel button is greyed out.
                if (gameIsStarting)
                {
                    PhotonNetwork.CurrentRoom.IsOpen = false;
                    PhotonNetwork.CurrentRoom.IsVisible = false;
                    startTimer = Mathf.Clamp(startTimer - Time.deltaTime, 0, 20);
                    continueText.text = Singleton<Localization>.Instance.Get("UI-PlayerSelect-GameStarting")
                        .Replace("{x}", startTimer.ToString("0"));
                    if (startTimer <= (animationTimer))
                    {
                        SetButtonState(buttonCancelCountdown, ButtonState.Inactive);
                    }

                    // Only the master raises the start-game event, to all clients including
                    // itself. It then stays in the inner loop for good: outer-loop input handling
                    // stops on this client, and only the timer text and tick sounds keep updating
                    // until the screen is left.
                    if (PhotonNetwork.IsMasterClient && startTimer <= animationTimer)
                    {
                        PhotonNetwork.RaiseEvent(StartGamePhotonEvent, null,
                            new RaiseEventOptions() {Receivers = ReceiverGroup.All},
                            new SendOptions() {Reliability = true});
                        while (true)
                        {
                            yield return 1;
                            //animate the game starting
                            startTimer =
                                Mathf.Clamp(startTimer - Time.deltaTime, 0,
                                    20); //recalculated start timer so it doesn't get desynchronized by lag
                            continueText.text = Singleton<Localization>.Instance.Get("UI-PlayerSelect-GameStarting")
                                .Replace("{x}", startTimer.ToString("0"));
                            if (countdownTemp == Mathf.RoundToInt(startTimer))
                            {
                                countdownTemp--;
                                AudioManager.PlayUISound(UISound.Countdown);
                            }
                        }
                    }

                    //game starting countdown sound triggering
                    if (countdownTemp == Mathf.RoundToInt(startTimer))
                    {
                        countdownTemp--;
                        AudioManager.PlayUISound(UISound.Countdown);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every button change goes through here, and null buttons are ignored. A child named "[CTN]
    /// Carousel" has its inner buttons made clickable only when Active, and the label color follows
    /// the state. selectButton moves focus to the button and fires its OnSelect. Each call also
    /// resets the challenge balloon text to the active color.
    /// </summary>
    private void SetButtonState(GameObject button, ButtonState state = ButtonState.Active, bool selectButton = false)
    {
        
        

        if (button == null)
            return;

        var carousel = button.transform.Find("[CTN] Carousel");
        if (carousel)
        {
            var buttons = carousel.GetComponentsInChildren<Button>();
            foreach (var b in buttons)
            {
                b.interactable = state == ButtonState.Active;
            }
        }

        var b_TMP = button.GetComponentInChildren<TextMeshProUGUI>(true);
        var b_Button = button.GetComponent<Button>();
        switch (state)
        {
            case ButtonState.Active:
                button.SetActive(true);
                b_Button.interactable = true;
                b_TMP.color = activeTextColor;
                break;
            case ButtonState.Inactive:
                button.SetActive(true);
                b_Button.interactable = false;
                b_TMP.color = inactiveTextColor;
                break;
            case ButtonState.Hidden:
                button.SetActive(false);
                b_Button.interactable = false;
                b_TMP.color = inactiveTextColor;
                break;
        }

        challengeBalloon.GetComponentInChildren<TextMeshProUGUI>(true).color = activeTextColor;

        if (selectButton)
        {
            b_Button.Select();
            b_Button.OnSelect(null);
        }
    }

    /// <summary>
    /// Only the master in an online room sees a privacy button, and only the one that changes the
    /// current state: Make Private while visible, Make Public while hidden. Running every frame, it
    /// overrides any other show or hide call for these two buttons.
    /// </summary>
    private void CheckPrivacyButtonsVisibility()
    {
        if (PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom &&
            PhotonNetwork.IsMasterClient)
        {
            SetButtonState(buttonMakePrivate,
                PhotonNetwork.CurrentRoom.IsVisible ? ButtonState.Active : ButtonState.Hidden);
            SetButtonState(buttonMakePublic,
                PhotonNetwork.CurrentRoom.IsVisible ? ButtonState.Hidden : ButtonState.Active);
        }
        else
        {
            SetButtonState(buttonMakePrivate, ButtonState.Hidden);
            SetButtonState(buttonMakePublic, ButtonState.Hidden);
        }
    }

    /// <summary>
    /// Baseline layout for an offline start. Online actions are open unless forceOffline, room and
    /// countdown controls are hidden, and ship size is focused and registered as
    /// InitializeInputSettings' default button. Handlers that need a different layout call this
    /// first and then adjust.
    /// </summary>
    private void SetInitialButtons()
    {
        FindObjectOfType<InitializeInputSettings>().defaultButton = buttonShipSize.GetComponent<Button>();
        if (forceOffline)
        {
            SetButtonState(buttonInviteFriends, ButtonState.Inactive);
            SetButtonState(buttonStartMatchmaking, ButtonState.Inactive);
        }
        else
        {
            SetButtonState(buttonInviteFriends, ButtonState.Active);
            SetButtonState(buttonStartMatchmaking, ButtonState.Active);
        }
        SetButtonState(buttonGoOffline, ButtonState.Hidden);
        SetButtonState(buttonMakePublic, ButtonState.Hidden);
        SetButtonState(buttonMakePrivate, ButtonState.Hidden);
        SetButtonState(buttonCancelMatchmaking, ButtonState.Hidden);
        SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
        SetButtonState(buttonShipSize, ButtonState.Active, true);
        SetButtonState(buttonWeeklyChallenge, ButtonState.Active);
        SetButtonState(buttonBackToMenu, ButtonState.Active);
        SetButtonState(buttonStartMatch, ButtonState.Active);
    }

    /// <summary>
    /// Does nothing unless the cancel countdown button is active and enabled. It toggles every
    /// local player's ready state, and SetReady, finding a ready player during the countdown,
    /// broadcasts the stop-countdown event. Offline, the connection is also dropped.
    /// </summary>
    public void CancelCountdown()
    {
        if (buttonCancelCountdown.GetComponent<Button>().IsActive())
        {
            foreach (var pd in MultiplayerManager.instance.LocalPlayerDatas)
            {
                SetReady(pd.ControllerId);
            }

            if (PhotonNetwork.OfflineMode)
            {
                NetworkConnect.instance.Disconnect();
            }
        }
    }
    

    /// <summary>
    /// On guests, replaces the carousel options with the single size the host sent, so the size is
    /// shown but cannot be changed; InitializeCarrousel later restores the full list.
    /// </summary>
    private void ChangeShipSize(EventData photonEvent)
    {
        var data = (object[])photonEvent.CustomData;
        var shipSize = (string)data[0];
        shipSizeCarousel.Initialize(shipSize, new List<string>{shipSize});
    }

    /// <summary>
    /// Applies a ready change to the matching slot on every client. The master, or this client
    /// alone when offline, then checks whether every occupied slot is ready.
    /// </summary>
    private void SetReady(EventData photonEvent)
    {
        var data = (object[])photonEvent.CustomData;
        var playerId = (string)data[0];
        var isReady = (bool)data[1];
        foreach (var playertUI in playerUIs)
        {
            if (playertUI.PlayerId == playerId)
            {
                playertUI.SetReady(isReady);
            }
        }

        //Additional conditions are on this method because the masterclient before the change might've triggered play, but players are not ready
        if (PhotonNetwork.IsMasterClient || PhotonNetwork.OfflineMode)
        {
            CheckReadyPlayers();
        }
    }

    /// <summary>
    /// Handles the countdown event on every client. True opens the warp, swaps the sound loops,
    /// hides player info and leaves Cancel Countdown as the only usable control. False reverses
    /// this, reopens the room and rebuilds the buttons, with guests getting the restricted guest
    /// layout.
    /// </summary>
    private void StartCountdown(EventData photonEvent)
    {
        var data = (object[])photonEvent.CustomData;
        var value = (bool)data[0];
        if (value)
        {
            scenarioVFXManager.OpenWarpStart();
            AudioManager.StopLoop(warpCancelSoundId);
            warpSoundId = AudioManager.PlayLoop("event:/02_UI/02_Main_Menu/warp", transform);
            
            playersInfo.gameObject.SetActive(false);
            startTimer = countdown;
            // Saved only on the first true event; a repeat arriving mid-countdown would otherwise
            // store the hidden state UpdateRoutine has set.
            if (!gameIsStarting)
                roomWasVisible = PhotonNetwork.CurrentRoom.IsVisible;
            gameIsStarting = true;
            if (PhotonNetwork.OfflineMode)
            {
                SetButtonState(buttonGoOffline, ButtonState.Hidden);
                SetButtonState(buttonStartMatchmaking, ButtonState.Inactive);
            }
            else
            {
                SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
                SetButtonState(buttonGoOffline, ButtonState.Inactive);
            }

            SetButtonState(buttonStartMatch, ButtonState.Hidden);
            SetButtonState(buttonShipSize, ButtonState.Inactive);
            SetButtonState(buttonWeeklyChallenge, ButtonState.Inactive);
            SetButtonState(buttonInviteFriends, ButtonState.Inactive);
            SetButtonState(buttonBackToMenu, ButtonState.Inactive);
            SetButtonState(buttonCancelCountdown, ButtonState.Active, true);
        }
        else
        {
            scenarioVFXManager.CloseWarpStart();
            AudioManager.StopLoop(warpSoundId);
            warpCancelSoundId = AudioManager.PlayLoop("event:/02_UI/02_Main_Menu/warp_cancelled", transform);
            
            playersInfo.gameObject.SetActive(true);
            if (PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode)
            {
                continueText.SendMessage("UpdateKey", "UI-PlayerSelect-WaitingPlayers");
            }
            else
            {
                continueText.text = String.Empty;
            }

            startTimer = countdown;
            gameIsStarting = false;
            PhotonNetwork.CurrentRoom.IsOpen = true;
            // Putting back the saved visibility keeps a private room private after a cancelled
            // start.
            PhotonNetwork.CurrentRoom.IsVisible = roomWasVisible;

            SetInitialButtons();

            // Online, both host and guests can go offline or invite again after a cancel; guests
            // additionally lose ship size, challenge and countdown controls.
            if (!PhotonNetwork.OfflineMode)
            {
                SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
                SetButtonState(buttonGoOffline, ButtonState.Active);
                SetButtonState(buttonInviteFriends, ButtonState.Active);
                if (!PhotonNetwork.IsMasterClient)
                {
                    SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
                    SetButtonState(buttonCancelMatchmaking, ButtonState.Hidden);
                    SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
                    SetButtonState(buttonShipSize, ButtonState.Inactive);
                    SetButtonState(buttonWeeklyChallenge, ButtonState.Inactive);
                    challengeBalloon.GetComponentInChildren<TextMeshProUGUI>().color = activeTextColor;
                    SetButtonState(buttonGoOffline, ButtonState.Active, true);
                    SetButtonState(buttonBackToMenu, ButtonState.Active);
                }
            }
        }
    }

    /// <summary>
    /// Edge detector over all Rewired players. It returns true only on the frame the combined state
    /// first passes -0.5 on MoveHorizontal, and rearms once no player pushes left. Two players
    /// pushing together count as one press.
    /// </summary>
    private bool AnyLeftButtonPressed()
    {
        var pressed = false;
        foreach (Rewired.Player player in ReInput.players.Players)
        {
            if (player.GetAxis("MoveHorizontal") < -0.5f)
            {
                pressed = true;
            }
        }

        if (pressed && !inputWasLeft)
        {
            inputWasLeft = true;
            return true;
        }

        if (!pressed)
        {
            inputWasLeft = false;
        }

        return false;
    }

    /// <summary>
    /// Mirror of AnyLeftButtonPressed for values above 0.5, using its own inputWasRight flag.
    /// </summary>
    private bool AnyRightButtonPressed()
    {
        var pressed = false;
        foreach (Rewired.Player player in ReInput.players.Players)
        {
            if (player.GetAxis("MoveHorizontal") > 0.5f)
            {
                pressed = true;
            }
        }

        if (pressed && !inputWasRight)
        {
            inputWasRight = true;
            return true;
        }

        if (!pressed)
        {
            inputWasRight = false;
        }

        return false;
    }

    /// <summary>
    /// Checks Rewired players 0 to 3 for a press this frame, whether or not they have joined.
    /// </summary>
    private bool ButtonPressedAnyPlayer(string actionName)
    {
        for (int i = 0; i < 4; i++)
        {
            var rewiredPlayer = ReInput.players.GetPlayer(i);
            if (rewiredPlayer != null && rewiredPlayer.GetButtonDown(actionName))
            {
                return true;
            }
        }

        return false;
    }

    private bool ButtonPressedByActivePlayer(string actionName)
    {
        for (int i = 0; i < 4; i++)
        {
            var rewiredPlayer = ReInput.players.GetPlayer(i);
            if (rewiredPlayer != null && rewiredPlayer.GetButtonDown(actionName) &&
                MultiplayerManager.instance.LocalPlayerDatas.Exists(obj => obj.ControllerId == rewiredPlayer.id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Asks for confirmation, then closes the connection of the room member whose UserId matches
    /// the slot. Slot ids are userId + "-" + (controller id + 1), so dropping the last two
    /// characters recovers the user id: "abc-2" gives "abc". All local players of that machine
    /// share the user id and leave together. Either choice returns focus to the start button.
    /// </summary>
    public void KickPlayer(int playerUIIndex)
    {
        var steamID = playerUIs[playerUIIndex].PlayerId;
        steamID = steamID.Substring(0, steamID.Length - 2); //progamatically remove the "-X" where X is the player number.
        DialogWindow.Open(Singleton<Localization>.Instance.Get("UI-Dialog-KickTitle"), Singleton<Localization>.Instance.Get("UI-Dialog-KickDescription")+ "\n" + playerUIs[playerUIIndex].confirmLabel.text,
            new List<DialogButton>{
                new DialogButton(){text = Singleton<Localization>.Instance.Get("UI-Dialog-YesButton"), callback = () => {
                    foreach (Photon.Realtime.Player p in PhotonNetwork.CurrentRoom.Players.Values)
                        {
                            if (p != null && p.UserId.Equals(steamID))
                            {
                                // PUN honours CloseConnection only from the master client, which
                                // matches the kick icon being shown only there.
                                PhotonNetwork.CloseConnection(p);
                                SetButtonState(buttonStartMatch, ButtonState.Active, true);
                            break;
                            }
                        }
                    }},
                new DialogButton(){text = Singleton<Localization>.Instance.Get("UI-Dialog-CancelButton"), defaultBackBtn = true, callback = () => {SetButtonState(buttonStartMatch, ButtonState.Active, true);}}
            });
    }

    /// <summary>
    /// Switches Photon to offline mode before disconnecting when online. It also tells the invite
    /// listener not to reuse the previous room, then fades back to the main menu.
    /// </summary>
    public void BackToMainMenuButton()
    {
        if (!PhotonNetwork.OfflineMode)
        {
            PhotonNetwork.OfflineMode = true;
            NetworkConnect.instance.Disconnect();
        }
        
        Singleton<FriendInviteListener>.Instance.keepPreviousRoom = false;
        StartCoroutine(OpenMainMenuScreenRoutine());
    }

    /// <summary>
    /// Fades out, waits one second for the fade, shows the main menu and fades in. It then
    /// deactivates this screen, which runs OnDisable and stops its coroutines.
    /// </summary>
    private IEnumerator OpenMainMenuScreenRoutine()
    {
        Singleton<ScreenFadeManager>.Instance.AnimateFadeOut();
        yield return new WaitForSeconds(1);
        Singleton<MainMenu>.Instance.gameObject.SetActive(true);
        Singleton<ScreenFadeManager>.Instance.AnimateFadeIn();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The first press opens the friend list; pressing again while it is open refreshes it instead.
    /// </summary>
    public void InviteFriend()
    {
        if (!friendInviteWindow.gameObject.activeSelf)
        {
            OpenFriendList();
        }
        else
        {
            friendInviteWindow.RefreshFriendList();
        }
    }

    /// <summary>
    /// Hides the current room from matchmaking and remembers privacy for the next lobby entry; it
    /// writes CurrentRoom, so it needs a room.
    /// </summary>
    public void MakePrivate()
    {
        isPrivate = true;
        PhotonNetwork.CurrentRoom.IsVisible = false;
    }

    public void MakePublic()
    {
        isPrivate = false;
        PhotonNetwork.CurrentRoom.IsVisible = true;
    }

    /// <summary>
    /// From disconnected or from inside a room, it switches to the matchmaking layout with Cancel
    /// Matchmaking focused and connects online. In any other network state the call only makes the
    /// room private. In accessibility mode a warning dialog opens, but matchmaking still goes
    /// ahead.
    /// </summary>
    public void StartMatchmaking()
    {

        if(networkStatus == NetworkStatus.Disconnected || networkStatus == NetworkStatus.JoinedRoom)
        {
            if (PlayerPrefs.GetInt("accessibilityMode", 0) != 0){
                DialogWindow.Open("", Singleton<Localization>.Instance.Get("UI-Settings-AccessibilityMode-OnlineWarning"), new List<DialogButton>{new DialogButton(){text = Singleton<Localization>.Instance.Get("UI-Dialog-OKButton"), callback = ()=>{
                    /* Do nothing */
                    }},});
            }
            SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
            SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
            SetButtonState(buttonShipSize, ButtonState.Inactive);
            SetButtonState(buttonGoOffline, ButtonState.Hidden);
            SetButtonState(buttonInviteFriends, ButtonState.Inactive);
            SetButtonState(buttonStartMatch, ButtonState.Inactive);
            SetButtonState(buttonBackToMenu, ButtonState.Inactive);
            SetButtonState(buttonCancelMatchmaking, ButtonState.Active, true);
            Matchmake(true);
        }
        else
        {
            MakePrivate();
        }
        
    }

    /// <summary>
    /// Clears the matchmaking text, drops the connection and returns to the offline buttons and the
    /// full carousel.
    /// </summary>
    public void CancelMatchmaking()
    {
        continueText.text = String.Empty;
        NetworkConnect.instance.Disconnect();
        SetInitialButtons();
        InitializeCarrousel();
    }

    /// <summary>
    /// Asks for confirmation only when others share the room; a lone player goes offline at once.
    /// </summary>
    public void MakeOffline()
    {
        if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.PlayerCount > 1)
        {
            DialogWindow.Open(Singleton<Localization>.Instance.Get("UI-Dialog-GoOfflineTitle"), Singleton<Localization>.Instance.Get("UI-Dialog-GoOfflineDescription"),
                new List<DialogButton>{
                    new DialogButton(){text = Singleton<Localization>.Instance.Get("UI-Dialog-GoOfflineOKButton"), callback = MakeOfflineAction},
                    new DialogButton(){text = Singleton<Localization>.Instance.Get("UI-Dialog-CancelButton")
                    }});
        }
        else
        {
            MakeOfflineAction();
        }
    }

    /// <summary>
    /// Drops the connection, forgets invites and privacy, rebuilds the offline buttons and
    /// carousel, and clears every host icon. Update also calls it after 180 seconds of inactivity.
    /// </summary>
    public void MakeOfflineAction()
    {
        continueText.text = String.Empty;
        NetworkConnect.instance.Disconnect();
        Singleton<FriendInviteListener>.Instance.ResetFriendInvite();
        isPrivate = false;
        SetInitialButtons();
        InitializeCarrousel();

        foreach (var playertUI in playerUIs)
        {
            playertUI.SetHost(false);
        }
    }

    /// <summary>
    /// When disconnected, starts an offline connection, and UpdateNetworkStatus toggles ready once
    /// the lobby is entered. When connected, toggles ready for every local player, which doubles as
    /// unready since SetReady switches the label between Get Ready and Cancel Ready.
    /// </summary>
    public void StartMatch()
    {
        //Start Matchmaking first if player is on Offline mode
        if (networkStatus == NetworkStatus.Disconnected)
        {
            Matchmake(false);
        }
        else
        {
            foreach (PlayerData pd in MultiplayerManager.instance.LocalPlayerDatas)
            {
                SetReady(pd.ControllerId);
            }
        }
    }

    /// <summary>
    /// CategoryRight and CategoryLeft from each Rewired player page the friend list tabs while it
    /// is open, and otherwise scroll that player's own head; UpdateRoutine skips this while the
    /// game is starting.
    /// </summary>
    private void CheckForChangeCategoryInput()
    {
        foreach (Rewired.Player player in ReInput.players.Players)
        {
            if (player.GetButtonDown("CategoryRight"))
            {
                if (friendInviteWindow.gameObject.activeSelf)
                {
                    friendInviteWindow.OnNextFriendTab();
                }
                else
                {
                    NextHead(player.id);
                }
                
            }
            else if (player.GetButtonDown("CategoryLeft"))
            {
                if (friendInviteWindow.gameObject.activeSelf)
                {
                    friendInviteWindow.OnPreviousFriendTab();
                }
                else
                {
                    PreviousHead(player.id);
                }
                
            }
        }
    }

    /// <summary>
    /// Inactivity guard while not disconnected: any button from any Rewired player resets the
    /// timer. From 150 seconds a dialog counts down to 180, so at 162.4 it shows (int)17.6 = 17,
    /// and its button resets the timer. Past 180 the screen goes offline and opens a notice. Below
    /// 150 any countdown dialog closes, which is how a button press dismisses it.
    /// </summary>
    private void Update()
    {
        if(networkStatus != NetworkStatus.Disconnected)
        {
            foreach (Rewired.Player player in ReInput.players.Players)
            {
                if (player.GetAnyButtonDown())
                {
                    AFKTimer = 0;
                }
            }

            AFKTimer += Time.deltaTime;
            if(AFKTimer > 180f){
                UnityEngine.Debug.Log("INACTIVE, DISCONNECTING...");
                MakeOfflineAction();
                if (AFKWindow) AFKWindow.Close();
                AFKWindow = null;
                AFKTimer = 0;
                disconnectedWindow = DialogWindow.Open("", Singleton<Localization>.Instance.Get("UI-Dialog-InactivityDisconnected"), new List<DialogButton>(){new DialogButton{text = Singleton<Localization>.Instance.Get("UI-Dialog-NoConnectionOKButton"), callback = () => {
                    disconnectedWindow.Close();
                }}});
                disconnectedWindow.text.fontSize = 24f;
            }
            else if(AFKTimer > 150f)
            {
                if (AFKWindow == null)
                {
                    AFKWindow = DialogWindow.Open(Singleton<Localization>.Instance.Get("UI-Dialog-InactivityTimer"), ""+(int)(180f - AFKTimer), new List<DialogButton>(){new DialogButton{text = Singleton<Localization>.Instance.Get("UI-Dialog-InactivityTimerButton"), callback = () => {
                        AFKTimer = 0;
                    }}});
                }  
                else
                {
                    AFKWindow.text.fontSize = 24f;
                    AFKWindow.text.text = ""+(int)(180f - AFKTimer);
                }
            }
            else
            {
                if (AFKWindow) AFKWindow.Close();
                AFKWindow = null;
            }
        }
    }

    /// <summary>
    /// Only the master broadcasts, to the others: the toggle state and, when on, a LARGE size so
    /// guests' carousels match the forced size.
    /// </summary>
    private void CheckForWeeklyChallengeActivation()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            var data = new object[] { challengeToggle.isOn };
            PhotonNetwork.RaiseEvent(WeeklyChallengeEvent, data, new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                new SendOptions { Reliability = true });

            if (challengeToggle.isOn)
            {
                //Force Large Map Size
                var data2 = new object[] { "LARGE" };
                PhotonNetwork.RaiseEvent(ChangeShipSizePhotonEvent, data2,
                new RaiseEventOptions { Receivers = ReceiverGroup.Others }, new SendOptions { Reliability = true });
            }
        }
    }

    /// <summary>
    /// Carousel change callback and late-join sync. The master sends its current size to the
    /// others, who narrow their carousels to it in ChangeShipSize.
    /// </summary>
    private void CheckForShipSizeChange()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            var data = new object[] { shipSizeCarousel.GetCurrentValue()};

            PhotonNetwork.RaiseEvent(ChangeShipSizePhotonEvent, data,
                new RaiseEventOptions {Receivers = ReceiverGroup.Others}, new SendOptions {Reliability = true});
        }
    }

    /// <summary>
    /// Master-only color assignment by slot: each slot's player id is sent with the slot index to
    /// all clients, the master included. Empty slots are sent with an empty id, and the player in
    /// slot 2 gets material 2.
    /// </summary>
    private void UpdatePlayerColors()
    {
        for (int i = 0; i < playerUIs.Count; i++)
        {
            var data = new object[] { playerUIs[i].PlayerId, i };
            
                PhotonNetwork.RaiseEvent(ChangeColorPhotonEvent, data,
                new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions { Reliability = true });
        }
    }

    /// <summary>
    /// Ignores indices outside playerMaterials. It then paints the matching slot and, if the player
    /// is local, records the color in its PlayerData.
    /// </summary>
    private void ChangeColor(EventData photonEvent)
    {
        var data = (object[])photonEvent.CustomData;
        var playerId = (string)data[0];
        var colorId = (int)data[1];
        if (colorId < 0 || colorId >= playerMaterials.Count)
            return;
        foreach (var playertUI in playerUIs)
        {
            if (playertUI.PlayerId == playerId)
            {
                playertUI.SetColor(colorId, playerMaterials);
            }
        }
        foreach (var ld in MultiplayerManager.instance.LocalPlayerDatas)
        {
            if (ld.Id == playerId)
            {
                ld.ColorId = colorId;
            }
        }
    }

    /// <summary>
    /// Shows the sent head on the matching slot. The sender has already changed its own slot before
    /// raising the event, so for that client this is a repeat.
    /// </summary>
    private void ChangeHead(EventData photonEvent)
    {
        var data = (object[])photonEvent.CustomData;
        var playerId = (string)data[0];
        var headId = (string)data[1];

        foreach (var playertUI in playerUIs)
        {
            if (playertUI.PlayerId == playerId)
            {
                playertUI.SetHead(headId);
            }
        }
    }

    /// <summary>
    /// Only a joined controller whose slot is local can scroll. The new head is stored in
    /// PlayerData.HeadId and sent to all clients so remote copies of the slot follow.
    /// </summary>
    private void NextHead(int controllerId)
    {
        var playerData = players.Find(obj => obj.ControllerId == controllerId);

        if (playerData == null)
            return;

        var playertUI = playerUIs.Find(obj => obj.PlayerId == playerData.Id);
        if (!playertUI.isLocal)
            return;

        playerData.HeadId = playertUI.NextHead(playerData.HeadId);

        var data = new object[] { playerData.Id, playerData.HeadId};
        PhotonNetwork.RaiseEvent(ChangeHeadPhotonEvent, data,
            new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions { Reliability = true });
    }

    /// <summary>
    /// Same as NextHead but one step back.
    /// </summary>
    private void PreviousHead(int controllerId)
    {
        var playerData = players.Find(obj => obj.ControllerId == controllerId);

        if (playerData == null)
            return;

        var playertUI = playerUIs.Find(obj => obj.PlayerId == playerData.Id);
        if (!playertUI.isLocal)
            return;

        playerData.HeadId = playertUI.PreviousHead(playerData.HeadId);

        var data = new object[] { playerData.Id, playerData.HeadId};
        PhotonNetwork.RaiseEvent(ChangeHeadPhotonEvent, data,
            new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions { Reliability = true });
    }

    /// <summary>
    /// Toggle request for one local player; it never changes the slot directly. It relabels the
    /// start button (Get Ready when about to unready, Cancel Ready otherwise) and raises the ready
    /// event, to all clients, with the opposite of the slot's current flag. Controller ids without
    /// a joined player are ignored.
    /// </summary>
    private void SetReady(int controllerId)
    {
        var playerData = players.Find(obj => obj.ControllerId == controllerId);

        if (playerData == null)
            return;

        var playertUI = playerUIs.Find(obj => obj.PlayerId == playerData.Id);

        SetButtonState(buttonStartMatch, ButtonState.Active);
        
        if (playertUI.isReady)
        {
            buttonStartMatch.GetComponentInChildren<TextMeshProUGUI>()
                .SendMessage("UpdateKey", "UI-PlayerSelect-GetReady");
        }
        else
        {
            buttonStartMatch.GetComponentInChildren<TextMeshProUGUI>()
                .SendMessage("UpdateKey", "UI-PlayerSelect-CancelReady");
        }

        // Unreadying during the countdown also stops the countdown for everyone, raised before the
        // ready event.
        if (playertUI.isReady && gameIsStarting)
        {
            var data2 = new object[] { false };
            PhotonNetwork.RaiseEvent(StartCountdownPhotonEvent, data2,
                new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions { Reliability = true });
        }
        
        var data = new object[] { playerData.Id, !playertUI.isReady };
        PhotonNetwork.RaiseEvent(SetReadyPhotonEvent, data,
            new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions { Reliability = true });
    }
    
    
    

    /// <summary>
    /// Plays the join sound and asks NetworkConnect to connect online or offline. Online, slots
    /// from players.Count upward show Searching, which relies on current players filling the first
    /// slots: with 2 players, slots 2 and up change.
    /// </summary>
    private void Matchmake(bool online)
    {
        AudioManager.PlayUISound(UISound.Join);
        NetworkConnect.instance.Connect(online);
        if (PhotonNetwork.OfflineMode)
        {
            continueText.text = String.Empty;
        }
        else
        {
            continueText.SendMessage("UpdateKey", "UI-PlayerSelect-Matchmaking");
            for (int i = players.Count; i < playerUIs.Count; i++)
            {
                playerUIs[i].confirmLabel.text = Singleton<Localization>.Instance.Get("UI-PlayerSelect-Searching");
            }
        }
    }

    /// <summary>
    /// Subscribed to NetworkConnect in OnEnable. Entering the lobby online registers PlayerData for
    /// Photon serialization, which the players array in custom properties needs, then picks a room.
    /// That is a random public room, a new private room when an invite is being sent and the old
    /// room need not be kept, or the invite's room by name. Offline, entering the lobby toggles
    /// ready for all local players, leading to the countdown once all are ready.
    /// </summary>
    public void UpdateNetworkStatus(NetworkStatus status)
    {
        networkStatus = status;
        UnityEngine.Debug.Log($"Network status: {networkStatus}");
        if (networkStatus == NetworkStatus.EnteredLobby)
        {
            if (!PhotonNetwork.OfflineMode)
            {
                // Must happen before OnJoinedRoom publishes the players array and before other
                // clients' arrays are read.
                PhotonPeer.RegisterType(typeof(PlayerData), 0, PlayerData.Serialize, PlayerData.Deserialize);
                if (!isPrivate)
                {
                    NetworkConnect.instance.ConnectRandomRoom(players);
                }
                else if(Singleton<FriendInviteListener>.Instance.isSendingInvite && !Singleton<FriendInviteListener>.Instance.keepPreviousRoom)
                {
                    NetworkConnect.instance.ConnectPrivateRoom(players, null, true);
                }
                else
                {
                    NetworkConnect.instance.ConnectPrivateRoom(players, Singleton<FriendInviteListener>.Instance.GetInviteRoomName(), false);
                }
            }
            else
            {
                foreach (PlayerData pd in MultiplayerManager.instance.LocalPlayerDatas)
                {
                    SetReady(pd.ControllerId);
                }
            }

            Singleton<FriendInviteListener>.Instance.keepPreviousRoom = false;
        }
        else if (networkStatus == NetworkStatus.JoinedRoom)
        {
            //just in case the player tries to invite after joining someone else's room
            
            if (Singleton<FriendInviteListener>.Instance.isSendingInvite)
            {
                // A pending invite is sent only now, once there is a room to invite into, and the
                // invite state is cleared either way.
                Singleton<FriendInviteListener>.Instance.SetupConnectionString(false);
                friendInviteWindow.SendInvite();
            }
            Singleton<FriendInviteListener>.Instance.ResetFriendInvite();
        }
        else if (networkStatus == NetworkStatus.JoinedFailed)
        {
            // A failed join clears the invite and returns to the offline layout.
            Singleton<FriendInviteListener>.Instance.ResetFriendInvite();
            SetInitialButtons();
        }
    }
    
    /// <summary>
    /// Runs on every client on the start-game event: plays the jump, fades out, applies the
    /// challenge setting, switches to the loading snapshot, stops both warp loops and shows the
    /// loading screen. Only the master writes seed and ship size into room properties and loads the
    /// level; with AutomaticallySyncScene on, the others follow its scene.
    /// </summary>
    private IEnumerator StartGame()
    {
        scenarioVFXManager.JumpShipStart();
        AudioManager.MuteBus("Sfx/05_Items", true);
        yield return new WaitForSeconds(2f);
        Singleton<ScreenFadeManager>.Instance.AnimateFadeOut();
        ChallengeManager.Instance.ActivateChallenges(challengeToggle.isOn);
        yield return new WaitForSeconds(1);
        AudioManager.ChangeSnapshot(AudioSnapshot.Loading);
        AudioManager.StopLoop(warpSoundId);
        AudioManager.StopLoop(warpCancelSoundId);
        loadingUI.gameObject.SetActive(true);
        PhotonNetwork.AutomaticallySyncScene = true;

        if (PhotonNetwork.IsMasterClient)
        {
            var shipSize = shipSizeCarousel.GetCurrentValue();
            // The challenge always uses LARGE and the challenge seed. Otherwise ANY is resolved to
            // a real size and the seed is a random seven-digit number.
            if (challengeToggle.isOn)
            {
                shipSize = "LARGE";
                PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
                {
                    {"seed",  ChallengeManager.Instance.challengeSeed},
                    { "shipSize", shipSize }
                });
            }
            else
            {
                if (shipSize.Equals("ANY"))
                {
                    // Random.Range with ints excludes its upper bound, so with three values the
                    // index is 0 or 1. When ANY is the last entry, as in InitializeCarrousel's
                    // lists, it is never chosen.
                    shipSize = shipSizeCarousel.values[UnityEngine.Random.Range(0, shipSizeCarousel.values.Count - 1)];
                }
                PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
                {
                    {"seed",  UnityEngine.Random.Range(1000000, 9999999)},
                    { "shipSize", shipSize }
                });
            }
            PhotonNetwork.LoadLevel(LevelName);
        }
    }

    /// <summary>
    /// Local join and leave, only while disconnected and not starting. At most one controller joins
    /// per frame. Any button on an unjoined controller joins it, and Cancel on a joined one removes
    /// it, unless the friend list is open.
    /// </summary>
    private void LookForLocalPlayers()
    {
        if (!gameIsStarting)
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode) //active when offline (singleplayer on the old game version)
            {
                 for (int i = 0; i < 4; i++)
                 {
                     var rewiredPlayer = ReInput.players.GetPlayer(i);
                     if (rewiredPlayer == null)
                         continue;

                     // Cancel also counts as any button, so on an unjoined controller it joins
                     // rather than leaves.
                     if (rewiredPlayer.GetAnyButtonDown() && !MultiplayerManager.instance.LocalPlayerDatas.Exists(obj => obj.ControllerId == rewiredPlayer.id))
                     {
                         AddLocalPlayer(rewiredPlayer);
                         break;
                     }
                     else if (rewiredPlayer.GetButtonDown("Cancel") && !gameIsStarting &&!friendInviteWindow.gameObject.activeInHierarchy)
                     {
                         AudioManager.PlayUISound(UISound.Return);
                         var playerData =
                             MultiplayerManager.instance.LocalPlayerDatas.Find(obj => obj.ControllerId == rewiredPlayer.id);
                         if (playerData != null)
                         {
                             ShowPlayerUI(playerData.Id, false);
                             MultiplayerManager.instance.LocalPlayerDatas.Remove(playerData);
                             players.RemoveAll(p => p.Id == playerData.Id);
                             // The last local player leaving returns to the main menu. If the
                             // menu's controlling player leaves, control passes to the first
                             // remaining player. With one player left, its numbered name reverts
                             // to the plain nickname.
                             if (players.Count == 0) //if last player quits
                             {
                                 BackToMainMenuButton();
                             }
                             else if (Singleton<MainMenu>.Instance.controllingPlayer == rewiredPlayer &&
                                      players.Count >= 1) //if player quitting is the controling player in the menu
                             {
                                 Singleton<MainMenu>.Instance.controllingPlayer = ReInput.players.GetPlayer(players[0].ControllerId);
                                 Singleton<MainMenu>.Instance.rewiredInputModule.RewiredPlayerIds=new int[] { players[0].ControllerId };
                             }

                             //Make rename back from Player X to normal name when there is only 1 player
                             if (players.Count == 1)
                             {
                                 foreach (var pd in players)
                                 {
                                     pd.Nickname = PhotonNetwork.LocalPlayer.NickName;
                                     var playertui =
                                         playerUIs.Find(obj => obj.PlayerId == pd.Id);
                                     if (playertui != null)
                                     {
                                         playertui.confirmLabel.text = pd.Nickname;
                                     }
                                 }
                             }

                             AudioManager.PlayUISound(UISound.Cancel);
                         }
                     }
                 }
             }
        }
    }
    
    /// <summary>
    /// Builds the id userId-N with N the controller id plus one, so controller 0 gives "Player-1"
    /// without Steam. The player takes the first free slot as local, gets a random unlocked head
    /// and the color matching its controller id.
    /// </summary>
    private void AddLocalPlayer(Rewired.Player rewiredPlayer)
    {
        var guid = PhotonNetwork.AuthValues.UserId + "-" + (rewiredPlayer.id + 1);
        var newPlayer = new PlayerData(guid, PhotonNetwork.LocalPlayer.NickName, rewiredPlayer.id);

        players.Add(newPlayer);

        // With two or more local players everyone gets a numbered name, e.g. "Name 1" and "Name
        // 2", so they can be told apart.
        if (players.Count > 1)
        {
            foreach (var pd in players)
            {
                pd.Nickname = PhotonNetwork.LocalPlayer.NickName + " " + (pd.ControllerId + 1);

                var playertui =
                    playerUIs.Find(obj => obj.PlayerId == pd.Id);
                if (playertui != null)
                {
                    playertui.confirmLabel.text = pd.Nickname;
                }
            }
        }

        MultiplayerManager.instance.LocalPlayerDatas.Add(newPlayer);
        
        var playertUI = ShowPlayerUI(newPlayer.Id, true, newPlayer.Nickname,  null, true, false);
        playertUI.SetLocal(true);

        newPlayer.HeadId = playertUI.SetRandomHead();
        newPlayer.ColorId = newPlayer.ControllerId;
        playertUI.SetColor(newPlayer.ColorId, playerMaterials);

        AudioManager.PlayUISound(UISound.StandardClick);
    }

    private void ShowNotification(string message)
    {
        LeanTween.cancel(notificationImage);
        notificationText.text = message;
        LeanTween.alpha(notificationImage, 0.6f, 0);
        LeanTween.alpha(notificationImage, 0, 0.5f).setDelay(3).setOnComplete(() =>
        {
            notificationText.text = string.Empty;
        });
    }

    /// <summary>
    /// Reads the joining client's players array from its custom properties and shows each player
    /// not yet listed as a remote slot, with its head and host flag; players already listed are
    /// skipped. The master then reassigns colors by slot.
    /// </summary>
    private void AddOnlinePlayer(Photon.Realtime.Player player)
    {
        if (!PhotonNetwork.OfflineMode)
        {
            continueText.SendMessage("UpdateKey", "UI-PlayerSelect-WaitingPlayers");
            var playersToAdd = (PlayerData[]) player.CustomProperties["players"];
            foreach (var p in playersToAdd)
            {
                if (!players.Exists(o => o.Id == p.Id))
                {
                    ShowPlayerUI(p.Id, true, p.Nickname, p.HeadId, false, p.IsHost);
                    players.Add(p);
                }
            }

            AudioManager.PlayUISound(UISound.StandardClick);
            if (PhotonNetwork.IsMasterClient)
            {
                UpdatePlayerColors();
            }
        }
    }

    /// <summary>
    /// Frees the slots of the players listed in the leaving client's properties, and the master
    /// then reassigns colors for those who remain.
    /// </summary>
    private void RemoveOnlinePlayer(Photon.Realtime.Player player)
    {
        if (!PhotonNetwork.OfflineMode)
        {
            var playersToRemove = (PlayerData[]) player.CustomProperties["players"];
            foreach (var p in playersToRemove)
            {
                if (players.Exists(o => o.Id == p.Id))
                {
                    ShowPlayerUI(p.Id, false);
                    players.Remove(p);
                }
            }

            AudioManager.PlayUISound(UISound.Cancel);
            if (PhotonNetwork.IsMasterClient)
            {
                UpdatePlayerColors();
            }
        }
    }

    /// <summary>
    /// A slot is free when its model is inactive; -1 means every slot is taken.
    /// </summary>
    private int GetFirstOpenPlayerSlot()
    {
        for (int i = 0; i < playerUIs.Count; i++)
        {
            if (playerUIs[i].playerModel.activeSelf == false)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// With show, fills the first free slot; without it, frees the slot holding playerId and
    /// returns null for an unknown id. A freed slot shows Searching while connected, or the join
    /// prompt while disconnected. Afterwards canStartMatchmaking is kept in line with whether any
    /// local player exists.
    /// </summary>
    private PlayertUI ShowPlayerUI(string playerId, bool show, string playerName = null, string headId = null, bool isLocal = true, bool isHost = false)
    {
        PlayertUI playerUI = null;
        if (show)
        {
            playerUI = playerUIs[GetFirstOpenPlayerSlot()];
            // SetLocal must come before SetHead, since it rebuilds the head list SetHead searches.
            playerUI.SetLocal(isLocal);
            playerUI.PlayerId = playerId;
            playerUI.SetHead(headId);
            playerUI.ShowUIElements();
            playerUI.SetHost(isHost);
            playerUI.SetReady(false);
            playerUI.confirmLabel.text = playerName;
            
        }
        else
        {
            playerUI = playerUIs.Find(obj => obj.PlayerId == playerId);
            if (playerUI != null)
            {
                playerUI.ShowUIElements(false);
                playerUI.PlayerId = String.Empty;
                playerUI.SetReady(false);
                playerUI.SetHost(false);
                if (networkStatus != NetworkStatus.Disconnected)
                    playerUI.confirmLabel.SendMessage("UpdateKey", "UI-PlayerSelect-Searching");
                else
                    playerUI.confirmLabel.SendMessage("UpdateKey", "UI-PlayerSelect-AnyKey");
            }
        }

        // The first local player resets the timer and starts a ping-pong fade of the continue
        // text, cancelling any earlier tween and restoring full alpha first.
        if (MultiplayerManager.instance.LocalPlayerDatas.Count > 0 && !canStartMatchmaking)
        {
            canStartMatchmaking = true;
            startTimer = countdown;
            LeanTween.cancel(continueText.rectTransform);
            continueText.color = new Color(continueText.color.r, continueText.color.g, continueText.color.b, 1);
            LeanTween.alphaText(continueText.rectTransform, 0.1f, 1).setLoopPingPong();
        }
        else if (MultiplayerManager.instance.LocalPlayerDatas.Count == 0)
        {
            canStartMatchmaking = false;
        }
        
        return playerUI;
    }

    /// <summary>
    /// Start is allowed when every occupied slot (non-empty PlayerId) is ready; empty slots never
    /// block. The result is acted on a second later.
    /// </summary>
    private void CheckReadyPlayers()
    {
        canStartGame = true;
        foreach (var pui in playerUIs)
        {
            if (!string.IsNullOrEmpty(pui.PlayerId) && !pui.isReady)
            {
                canStartGame = false;
                break;
            }
        }

        StartCoroutine(WaitForReadyFeedbackAndStart());
    }

    /// <summary>
    /// The one-second wait lets the last ready icon show. canStartGame is read after the wait, so a
    /// later check that finds someone unready stops the start. If still allowed and not already
    /// starting, the countdown event goes to all clients.
    /// </summary>
    private IEnumerator WaitForReadyFeedbackAndStart()
    {
        yield return new WaitForSeconds(1f);
        if (canStartGame && !gameIsStarting)
        {
            var data = new object[] { true };
            PhotonNetwork.RaiseEvent(StartCountdownPhotonEvent, data,
                new RaiseEventOptions { Receivers = ReceiverGroup.All },
                new SendOptions { Reliability = true });
        }
    }


    #region Pun Callbacks

    /// <summary>
    /// Shows the connected message while matchmaking proceeds.
    /// </summary>
    void IConnectionCallbacks.OnConnected()
    {
        Debug.Log("PUN > OnConnected");
        continueText.SendMessage("UpdateKey", "UI-PlayerSelect-Connected");
    }
    
    

    void ILobbyCallbacks.OnJoinedLobby()
    {
        Debug.Log("PUN > OnJoinedLobby");
        continueText.SendMessage("UpdateKey", "UI-PlayerSelect-Matchmaking");
    }

    /// <summary>
    /// Shows every player already in the room. Online it then warns about a region mismatch, resets
    /// the inactivity timer and sets the buttons: the master marks the controlling local player as
    /// host, publishes its players array and gets full control. Guests get a layout with ship size,
    /// challenge and start greyed out.
    /// </summary>
    void IMatchmakingCallbacks.OnJoinedRoom()
    {
        Debug.Log("PUN > OnJoinedRoom");

        continueText.text = Singleton<Localization>.Instance.Get("UI-PlayerSelect-WaitingForAtLeastOnePlayer");

        foreach (var player in PhotonNetwork.PlayerList)
        {
            AddOnlinePlayer(player);
        }


        if (!PhotonNetwork.OfflineMode)
        {
            // The warning appears when exactly one of the Steam IP country and the cloud region is
            // "cn".
            string country = SteamUtils.GetIPCountry().ToLower();
            if (country != "cn")
            {
                if(PhotonNetwork.CloudRegion.ToLower() == "cn")
                {
                    DialogWindow.Open("", Singleton<Localization>.Instance.Get("UI-OutsideChina"), new List<DialogButton>{new DialogButton(){text = Singleton<Localization>.Instance.Get("UI-Dialog-OKButton"), callback = ()=>{
                    /* Do nothing */
                    }},});
                }
            }
            else
            {
                if (PhotonNetwork.CloudRegion.ToLower() != "cn")
                {
                    DialogWindow.Open("", Singleton<Localization>.Instance.Get("UI-InsideChina"),
                        new List<DialogButton>
                        {
                            new DialogButton()
                            {
                                text = Singleton<Localization>.Instance.Get("UI-Dialog-OKButton"),
                                callback = () =>
                                {
                                    /* Do nothing */
                                }
                            },
                        });
                }
            }
            
            AFKTimer = 0;

            if (PhotonNetwork.IsMasterClient)
            {
                //mark the controlling local player as host
                foreach (var p in players)
                {
                    // The host id is rebuilt the way AddLocalPlayer builds ids: auth user id plus
                    // the controlling player's Rewired id plus one.
                    var guid = PhotonNetwork.AuthValues.UserId + "-" + (Singleton<MainMenu>.Instance.controllingPlayer.id + 1);
                    var isMainPlayer = p.Id == guid;
                    if (isMainPlayer)
                    {
                        p.IsHost = true;
                        foreach (var pui in playerUIs)
                        {
                            if (pui.PlayerId == guid)
                            {
                                pui.SetHost(true);
                            }
                        }
                    }
                }

                // Publishing the array lets AddOnlinePlayer and OnMasterClientSwitched on other
                // clients show this client's players.
                var hash = new Hashtable();
                hash.Add("players", players.ToArray());
                PhotonNetwork.LocalPlayer.SetCustomProperties(hash);
                SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
                SetButtonState(buttonCancelMatchmaking, ButtonState.Hidden);
                SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
                SetButtonState(buttonShipSize, ButtonState.Active);
                SetButtonState(buttonInviteFriends, ButtonState.Active);
                SetButtonState(buttonBackToMenu, ButtonState.Active);
                SetButtonState(buttonGoOffline, ButtonState.Active, true);
                SetButtonState(buttonStartMatch, ButtonState.Active);
                SetButtonState(buttonWeeklyChallenge, ButtonState.Active);
            }
            else
            {
                //disable move around unready button (cancel) before host pressed it
                SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
                SetButtonState(buttonCancelMatchmaking, ButtonState.Hidden);
                SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
                SetButtonState(buttonShipSize, ButtonState.Inactive);
                SetButtonState(buttonInviteFriends, ButtonState.Active);
                SetButtonState(buttonStartMatch, ButtonState.Inactive);
                SetButtonState(buttonGoOffline, ButtonState.Active, true);
                SetButtonState(buttonBackToMenu, ButtonState.Active);
                SetButtonState(buttonWeeklyChallenge, ButtonState.Inactive);
                challengeBalloon.GetComponentInChildren<TextMeshProUGUI>().color = activeTextColor;
            }
        }
        
        
        //do nothing when offline
    }

    /// <summary>
    /// Shows the newcomer's players. On the master it resends current state to the others only: its
    /// ship size, the heads of local slots, every slot's ready flag and the challenge toggle, which
    /// goes out once per slot.
    /// </summary>
    void IInRoomCallbacks.OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        Debug.Log("PUN > OnPlayerEnteredRoom");
        AddOnlinePlayer(newPlayer);
        CheckForShipSizeChange();
        
        if (PhotonNetwork.IsMasterClient)
        {
            //Host broadcast premade settings for players entering late
            foreach (var p in playerUIs)
            {
                if (p.isLocal)
                {
                    var data = new object[] {p.PlayerId, p.headId};
                    PhotonNetwork.RaiseEvent(ChangeHeadPhotonEvent, data,
                        new RaiseEventOptions {Receivers = ReceiverGroup.Others}, new SendOptions {Reliability = true});
                }
                
                var data2 = new object[] { p.PlayerId, p.isReady };
                PhotonNetwork.RaiseEvent(SetReadyPhotonEvent, data2,
                    new RaiseEventOptions { Receivers = ReceiverGroup.Others }, new SendOptions { Reliability = true });

                var data3 = new object[] { challengeToggle.isOn };
                PhotonNetwork.RaiseEvent(WeeklyChallengeEvent, data3,
                    new RaiseEventOptions { Receivers = ReceiverGroup.Others }, new SendOptions { Reliability = true });
            }
            
            // Drops any seats reserved for expected users now that a player has arrived.
            PhotonNetwork.CurrentRoom.ClearExpectedUsers();
        }
    }

    /// <summary>
    /// Frees the leaving client's slots through RemoveOnlinePlayer.
    /// </summary>
    void IInRoomCallbacks.OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        Debug.Log("PUN > OnPlayerLeftRoom");
        RemoveOnlinePlayer(otherPlayer);
    }

    void IConnectionCallbacks.OnConnectedToMaster()
    {
    }

    /// <summary>
    /// Resets to the offline layout: the controlling player's ready state is toggled around
    /// SetInitialButtons and the start label goes back to Get Ready. keepPreviousRoom is cleared so
    /// a later lobby entry does not rejoin the old room.
    /// </summary>
    void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
    {
        
        SetReady(Singleton<MainMenu>.Instance.controllingPlayer.id);
        NetworkConnect.instance.Disconnect();
        SetInitialButtons();
        SetReady(Singleton<MainMenu>.Instance.controllingPlayer.id);
        buttonStartMatch.GetComponentInChildren<TextMeshProUGUI>()
            .SendMessage("UpdateKey", "UI-PlayerSelect-GetReady");
        Singleton<FriendInviteListener>.Instance.keepPreviousRoom = false;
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

    void ILobbyCallbacks.OnLeftLobby()
    {
    }

    void ILobbyCallbacks.OnRoomListUpdate(List<RoomInfo> roomList)
    {
    }

    void ILobbyCallbacks.OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {
    }

    void IMatchmakingCallbacks.OnFriendListUpdate(List<FriendInfo> friendList)
    {
    }

    void IMatchmakingCallbacks.OnCreatedRoom()
    {
    }

    void IMatchmakingCallbacks.OnCreateRoomFailed(short returnCode, string message)
    {
    }

    void IMatchmakingCallbacks.OnJoinRoomFailed(short returnCode, string message)
    {
    }

    void IMatchmakingCallbacks.OnJoinRandomFailed(short returnCode, string message)
    {
    }

    /// <summary>
    /// Removes every non-local player so play can continue offline, then disconnects and restores
    /// the offline buttons.
    /// </summary>
    void IMatchmakingCallbacks.OnLeftRoom()
    {
        //remove the online players and keep the local ones, to transfer from online to offline play.

        for (int i = 0; i < players.Count; i++)
        {
            if (!MultiplayerManager.instance.LocalPlayerDatas.Exists(o => o.Id == players[i].Id))
            {
                ShowPlayerUI(players[i].Id, false);
                players.RemoveAll(o => o.Id == players[i].Id);
                // RemoveAll shifts later entries down one place, so the index steps back;
                // otherwise the player after a removed one would be skipped.
                i--;
            }
        }

        NetworkConnect.instance.Disconnect();
        SetInitialButtons();
    }

    void IInRoomCallbacks.OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
    }

    void IInRoomCallbacks.OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps)
    {
    }

    /// <summary>
    /// Called on every client when the master changes. The new master regains full controls and its
    /// full carousel, and the others get the guest layout.
    /// </summary>
    void IInRoomCallbacks.OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            InitializeCarrousel();
            SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
            SetButtonState(buttonCancelMatchmaking, ButtonState.Hidden);
            SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
            SetButtonState(buttonShipSize, ButtonState.Active);
            SetButtonState(buttonInviteFriends, ButtonState.Active);
            SetButtonState(buttonBackToMenu, ButtonState.Active);
            SetButtonState(buttonGoOffline, ButtonState.Active);
            SetButtonState(buttonWeeklyChallenge, ButtonState.Active);
            SetButtonState(buttonStartMatch, ButtonState.Active, true);
        }
        else
        {
            //disable "unready" button for the regular players (before a new host change the gameIsStarting bool)
            SetButtonState(buttonCancelCountdown, ButtonState.Hidden);
            SetButtonState(buttonCancelMatchmaking, ButtonState.Hidden);
            SetButtonState(buttonStartMatchmaking, ButtonState.Hidden);
            SetButtonState(buttonShipSize, ButtonState.Inactive);
            SetButtonState(buttonInviteFriends, ButtonState.Active);
            SetButtonState(buttonStartMatch, ButtonState.Inactive);
            SetButtonState(buttonGoOffline, ButtonState.Active, true);
            SetButtonState(buttonBackToMenu, ButtonState.Active);
            SetButtonState(buttonWeeklyChallenge, ButtonState.Inactive);
        }

        // Players published by the new master that are not shown yet are added as remote slots.
        var playersToAdd = (PlayerData[]) newMasterClient.CustomProperties["players"];
        foreach (var p in playersToAdd)
        {
            if (!players.Exists(o => o.Id == p.Id))
            {
                ShowPlayerUI(p.Id, true, p.Nickname, p.HeadId, false, p.IsHost);
                players.Add(p);
            }
        }
    }

    #endregion
    
    
    
}
