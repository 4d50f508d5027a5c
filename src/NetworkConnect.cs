using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using Steamworks;
using ExitGames.Client.Photon;
using GameDevWare.Serialization;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton bridge to Photon: owns connect, matchmaking and room creation, and reports every phase
/// through OnNetworkStatusUpdate.
/// </summary>
public class NetworkConnect : MonoBehaviourPun, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks
{
    public static NetworkConnect instance;

    public PunLogLevel debugLevel = PunLogLevel.Informational;
    public static Dictionary<string, int> pings = new Dictionary<string, int>();
    public NetworkStatus CurrentNetworkStatus { get; set; }
    public byte MaxPlayersPerRoom = 4;
    private string oldRegion;
    private bool goOfflineAfterDisconnect = false;
    /// <summary>
    /// In debug mode no local players are counted, so test scenes run without the start screen.
    /// </summary>
    private int LocalPlayersCount => debugMode ? 0 : StartScreenManager.Instance.LocalPlayersCount;
    private bool debugMode = false;

    public UnityAction<NetworkStatus> OnNetworkStatusUpdate;
    public RegionHandler handler;

    void Awake()
    {
        // A second copy, such as one brought by a reloaded scene, is destroyed at once so
        // callbacks are registered only once.
        if (instance != null && instance != this)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        instance = this;

        Setup();
    }

    private void Setup()
    {
        PhotonNetwork.LogLevel = debugLevel;
        // Rooms follow the master client's scene loads, which the restart flow depends on.
        PhotonNetwork.AutomaticallySyncScene = true;

        // Caso seja chamado em outra cena de teste:
        // Conecta de forma offline para não causar problemas.
        if (!SceneManager.GetActiveScene().name.Equals("0_MainMenu"))
        {
            debugMode = true;
            Connect(false);
        }

        UpdateNetworkStatus(NetworkStatus.Starting);
    }

    public void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    public void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    /// <summary>
    /// Connect to the online server
    /// </summary>
    public void Connect(bool online = true)
    {
        if (online)
        {
            // Send and serialization rates are set only for online play; offline keeps the Photon
            // defaults.
            PhotonNetwork.SendRate = 20;
            PhotonNetwork.SerializationRate = 20;

            UpdateNetworkStatus(NetworkStatus.Connecting);

            PhotonNetwork.OfflineMode = false;
            
            string photonRegion = "BEST"; // Best reservado pela Photon para o melhor server
            string language = string.Empty;

            PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime = "YOUR_PHOTON_APP_ID";

            if (SteamManager.Initialized)
            {
                language = Steamworks.SteamApps.GetCurrentGameLanguage();
            }

            if(PlayerPrefs.HasKey("photonRegion")){
                photonRegion = PlayerPrefs.GetString("photonRegion").ToUpper();
            }

            // China is chosen when saved as CN, or when the Steam language is Chinese and no fixed
            // region was picked. CN needs its own AppId and a fixed region.
            if (photonRegion.Equals("CN") || ((photonRegion.Equals("BEST") || !PlayerPrefs.HasKey("photonRegion")) && language.Contains("chinese")))
            {
                PlayerPrefs.SetString("photonRegion", "CN");
                PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime = "YOUR_PHOTON_CHINA_APP_ID";
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "CN";
            }
            else if (photonRegion.Equals("BEST"))
            {
                // "BEST" maps to an empty FixedRegion, letting Photon pick by ping.
                PlayerPrefs.SetString("photonRegion", "BEST");
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = string.Empty;
            }
            else
            {
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = photonRegion;
            }

            // No evento que a conexão falhar em cair no server Fixo, esse valor volta ao anterio
            oldRegion = PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion;

            
            // Se esse client foi um convite, muda a região para a que o criador da sala está.
            if(!string.IsNullOrEmpty(FriendInviteListener.Instance.connectionParam)){
                // An invite overrides the region so the guest lands on the host's server; rooms
                // are not visible across regions.
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = FriendInviteListener.Instance.GetInviteRegion();
            }

            PhotonNetwork.ConnectUsingSettings();
        }
        else
        {
            UpdateNetworkStatus(NetworkStatus.GoingOffline);

            if (PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Disconnect();
                // Online, Disconnect completes later: OnDisconnected goes offline then.
                if (PhotonNetwork.IsConnected)
                {
                    goOfflineAfterDisconnect = true;
                    return;
                }
            }

            // OfflineMode is set after disconnecting so CreateRoom runs against the local offline
            // room and OnJoinedRoom still fires.
            PhotonNetwork.OfflineMode = true;

            CreateRoom(null, true, null);
        }
    }

    /// <summary>
    /// Disconnect server
    /// </summary>
    public void Disconnect()
    {
        UpdateNetworkStatus(NetworkStatus.Disconnected);

        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Find and enter a random room
    /// </summary>
    public void ConnectRandomRoom(List<PlayerData> players)
    {
        UpdateNetworkStatus(NetworkStatus.FindingRoom);

        ExitGames.Client.Photon.Hashtable customPlayerProperties = new ExitGames.Client.Photon.Hashtable();
        customPlayerProperties.Add("players", players.ToArray());

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPlayerProperties);

        List<string> playerIdsList = new List<string>();
        
        // Index 0 is the local player who joins; entries from 1 on are reserved as expected users.
        // An empty list would fail on ToArray's caller, not here.
        for (int i = 1; i < players.Count; i++)
        {
            playerIdsList.Add(players[i].Id);
        }

        // FillRoom prefers the fullest open room, keeping parties together.
        PhotonNetwork.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null, playerIdsList.ToArray());

        UpdateNetworkStatus(NetworkStatus.JoinningRoom);
    }

    /// <summary>
    /// Enter in a private room based on a string value
    /// </summary>
    /// <param name="roomConnectionString">The value typed by the player or received from a friend request</param>
    public void ConnectPrivateRoom(List<PlayerData> players, string roomConnectionString, bool isCreate)
    {
        UpdateNetworkStatus(NetworkStatus.FindingRoom);
        
        ExitGames.Client.Photon.Hashtable customPlayerProperties = new ExitGames.Client.Photon.Hashtable();
        customPlayerProperties.Add("players", players.ToArray());

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPlayerProperties);

        List<string> playerIdsList = new List<string>();
        
        for (int i = 1; i < players.Count; i++)
        {
            playerIdsList.Add(players[i].Id);
        }

        // When the previous room is kept, this JoinOrCreate runs first, and the isCreate branch
        // below may still issue a second request.
        if (FriendInviteListener.Instance.keepPreviousRoom)
        {
            CreateRoom(roomConnectionString, false, playerIdsList.ToArray(), true);
        }

        if (isCreate)
        {
            CreateRoom(roomConnectionString, false, playerIdsList.ToArray());
        }
        else
        {
            PhotonNetwork.JoinRoom(roomConnectionString, playerIdsList.ToArray());

            UpdateNetworkStatus(NetworkStatus.JoinningRoom);
        }
    }

    /// <summary>
    /// Create a room with the expected users and on success it will move all players into the new room (based on the room options)
    /// </summary>
    /// <param name="name">The room name. Leave null or empty to generate a random roomname</param>
    /// <param name="isVisible">Sets the IsVisible room option. Keep true to make the room available in the lobby</param>
    /// <param name="expectedUsers">The expected users. The invited users will use this to join the (hidden) room, if isVisible is false</param>
    /// <param name="joinOrCreate">If keepRoom variable FriendInviteListener instance is true</param>
    private void CreateRoom(string name = null, bool isVisible = true, string[] expectedUsers = null, bool joinOrCreate = false)
    {
        // MaxPlayers is always 4 here, not MaxPlayersPerRoom. PublishUserId lets expected-user
        // reservations match invited players.
        RoomOptions roomOptions = new RoomOptions { IsVisible = isVisible, PublishUserId = true, MaxPlayers = 4 };
        roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable(){
            {"seed", UnityEngine.Random.Range(1000000, 9999999)}
        };
        
        if (!joinOrCreate)
        {
            UpdateNetworkStatus(NetworkStatus.CreatingRoom);
            PhotonNetwork.CreateRoom(name, roomOptions, null, expectedUsers);
        }
        else
        {
            Debug.Log("Mantendo sala: " + name);
            UpdateNetworkStatus(NetworkStatus.JoinningRoom);
            PhotonNetwork.JoinOrCreateRoom(name, roomOptions, null, expectedUsers);
        }
    }

    private void UpdateNetworkStatus(NetworkStatus status)
    {
        // In debug mode status never changes and no listener is notified.
        if (!debugMode)
        {
            CurrentNetworkStatus = status;
            OnNetworkStatusUpdate?.Invoke(CurrentNetworkStatus);
        }
    }

    void IConnectionCallbacks.OnConnected()
    {
        Debug.Log("PUN > OnConnected");
        UpdateNetworkStatus(NetworkStatus.Connected);
    }

    void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
    {
        Debug.Log("PUN > OnDisconnected");

        // Only a failure to reach the server shows the dialog; other causes quietly report
        // Disconnected.
        if (cause == DisconnectCause.ExceptionOnConnect)
        {
            UpdateNetworkStatus(NetworkStatus.ConnectionFailed);

            string title       = Localization.Instance.Get("UI-Dialog-NoConnectionTitle");
            string description = Localization.Instance.Get("UI-Dialog-NoConnectionDescription");
            var buttons = new List<DialogButton> { 
                new DialogButton{text = Localization.Instance.Get("UI-Dialog-NoConnectionOKButton"), defaultBackBtn = true} };
            DialogWindow.Open(title, description, buttons);
        }
        else
        {
            UpdateNetworkStatus(NetworkStatus.Disconnected);
        }

        // Caso tenha falado na conexão em uma região específica, tenta se conectar de forma normal de novo!
        PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = oldRegion;

        if (goOfflineAfterDisconnect)
        {
            goOfflineAfterDisconnect = false;
            Connect(false);
        }
    }

    void IConnectionCallbacks.OnConnectedToMaster()
    {
        Debug.Log("PUN > OnConnectedToMaster");

        UpdateNetworkStatus(NetworkStatus.EnteredLobby);
    }

    void PingMethod()
    {
        handler.PingMinimumOfRegions
        (
            delegate (RegionHandler rHandler)
            {
                foreach (Region region in rHandler.EnabledRegions)
                {
                    // Keyed by region code; each pass overwrites the previous ping.
                    pings[region.Code] = region.Ping;
                }
            }
            , string.Empty
        );
    }
    void IConnectionCallbacks.OnRegionListReceived(RegionHandler regionHandler)
    {
        // Uma vez que você recebeu a lista de pings, dispara a opção de ping indefinidamente em um loop a cada 5s para atualizar os valores
        if (handler == null)
        {
            handler = regionHandler;
            InvokeRepeating("PingMethod", 0f, 5f);
        }
    }

    void IConnectionCallbacks.OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    void IConnectionCallbacks.OnCustomAuthenticationFailed(string debugMessage)
    {
    }

    void ILobbyCallbacks.OnJoinedLobby()
    {
        Debug.Log("PUN > OnJoinedLobby");

        UpdateNetworkStatus(NetworkStatus.EnteredLobby);
    }

    void ILobbyCallbacks.OnLeftLobby()
    {
        Debug.Log("PUN > OnLeftLobby");
    }

    void ILobbyCallbacks.OnRoomListUpdate(List<RoomInfo> roomList)
    {
        // Not in use
    }

    void ILobbyCallbacks.OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {
        // Not in use
    }

    void IMatchmakingCallbacks.OnFriendListUpdate(List<FriendInfo> friendList)
    {
    }

    void IMatchmakingCallbacks.OnCreatedRoom()
    {
        Debug.Log("PUN > OnCreatedRoom");
    }

    void IMatchmakingCallbacks.OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("PUN > OnCreateRoomFailed: " + message);
        UpdateNetworkStatus(NetworkStatus.ConnectionFailed);
        // Create a new room
        Connect(false);
    }

    void IMatchmakingCallbacks.OnJoinedRoom()
    {
        if (!string.IsNullOrEmpty(PhotonNetwork.CloudRegion))
        {
            Debug.Log("PUN > OnJoinedRoom. Server: " + PhotonNetwork.CloudRegion.ToUpper());
        }
        else
        {
            Debug.Log("PUN > OnJoinedRoom. Offline room.");
        }
        
        UpdateNetworkStatus(NetworkStatus.JoinedRoom);
        // Resumes message processing, which may have been paused during a scene load, so room
        // events are delivered.
        PhotonNetwork.IsMessageQueueRunning = true;
    }

    void IMatchmakingCallbacks.OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log("PUN > OnJoinRoomFailed: " + message);

        UpdateNetworkStatus(NetworkStatus.JoinedFailed);

        // Avisa o usuario que um problema ocorreu
        string title       = Localization.Instance.Get("UI-Dialog-JoinRoomFailTitle");
        string description = Localization.Instance.Get("UI-Dialog-JoinRoomFailDescription");
        var buttons = new List<DialogButton> { 
            new DialogButton{text = Localization.Instance.Get("UI-Dialog-OKButton")} };
        DialogWindow.Open(title, description, buttons);

        // A failed private join ends the session and clears the invite, so a retry starts from a
        // clean state.
        Disconnect();
        FriendInviteListener.Instance.ResetFriendInvite();
    }

    void IMatchmakingCallbacks.OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("PUN > OnJoinRandomFailed: " + message);

        UpdateNetworkStatus(NetworkStatus.JoinedFailed);

        // Create a new room
        CreateRoom();
    }

    void IMatchmakingCallbacks.OnLeftRoom()
    {
        Debug.Log("PUN > OnLeftRoom");
    }
}
