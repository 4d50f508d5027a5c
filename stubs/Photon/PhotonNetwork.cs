// Stand-in for Photon PUN 2 (Photon.Pun.PhotonNetwork): in-process local room for the one local client, which is the master client; not the real library.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    public enum PunLogLevel
    {
        ErrorsOnly,
        Informational,
        Full
    }

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    // The project's PhotonServerSettings asset (Resources/PhotonServerSettings).
    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        internal const string BestRegionCode = "eu";

        public static PunLogLevel LogLevel = PunLogLevel.ErrorsOnly;

        private static bool offlineMode;
        private static bool connected;
        private static string cloudRegion;
        private static Room room;
        private static AuthenticationValues authValues;

        private static readonly List<object> callbackTargets = new List<object>();
        private static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
        private static PhotonDispatcher dispatcher;

        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static int nextRoomViewId = 1;
        private static int nextPlayerViewId = 1001;

        public static Player LocalPlayer { get; private set; } = new Player(1, true);

        public static ServerSettings PhotonServerSettings { get; private set; } = Resources.Load<ServerSettings>("PhotonServerSettings");

        public static bool AutomaticallySyncScene { get; set; }

        /// <summary>
        /// These rates are only stored: nothing in this class reads SendRate or SerializationRate,
        /// so they pace no sends or view serialization as they do in PUN.
        /// </summary>
        public static int SendRate { get; set; } = 30;

        public static int SerializationRate { get; set; } = 10;

        /// <summary>While false, queued callbacks and messages wait.</summary>
        public static bool IsMessageQueueRunning { get; set; } = true;

        public static AuthenticationValues AuthValues
        {
            get { return authValues; }
            set
            {
                authValues = value;
                LocalPlayer.UserId = value != null ? value.UserId : null;
            }
        }

        public static bool OfflineMode
        {
            get { return offlineMode; }
            set
            {
                if (value == offlineMode)
                {
                    return;
                }
                if (value && IsConnected)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                offlineMode = value;
                if (value)
                {
                    Deliver<IConnectionCallbacks>(c => c.OnConnectedToMaster());
                }
                else
                {
                    LeaveLocalRoom();
                }
            }
        }

        public static bool IsConnected
        {
            get { return offlineMode || connected; }
        }

        public static string CloudRegion
        {
            get { return connected ? cloudRegion : null; }
        }

        public static bool InRoom
        {
            get { return room != null; }
        }

        public static Room CurrentRoom
        {
            get { return room; }
        }

        public static bool IsMasterClient
        {
            get { return offlineMode || room != null; }
        }

        public static Player[] PlayerList
        {
            get { return room != null ? new List<Player>(room.Players.Values).ToArray() : new Player[0]; }
        }

        /// <summary>Connects to the local server: OnConnected, the region list if no region is fixed, then OnConnectedToMaster.</summary>
        public static bool ConnectUsingSettings()
        {
            if (connected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'.");
                return false;
            }
            if (offlineMode)
            {
                OfflineMode = false;
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
            }
            connected = true;
            string fixedRegion = PhotonServerSettings.AppSettings.FixedRegion;
            // With no fixed region this stub always settles on BestRegionCode without pinging any
            // region, whereas PUN pings the region servers and picks the best one; a fixed region
            // is only lower-cased here.
            cloudRegion = string.IsNullOrEmpty(fixedRegion) ? BestRegionCode : fixedRegion.ToLower();
            Callback<IConnectionCallbacks>(c => c.OnConnected());
            if (string.IsNullOrEmpty(fixedRegion))
            {
                RegionHandler handler = new RegionHandler();
                Callback<IConnectionCallbacks>(c => c.OnRegionListReceived(handler));
            }
            Callback<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            return true;
        }

        public static void Disconnect()
        {
            if (offlineMode)
            {
                OfflineMode = false;
            }
            else if (connected)
            {
                connected = false;
                cloudRegion = null;
                LeaveLocalRoom();
            }
            else
            {
                return;
            }
            Callback<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("CreateRoom"))
            {
                return false;
            }
            EnterLocalRoom(roomName, roomOptions, expectedUsers);
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            return CreateRoom(roomName, roomOptions, typedLobby, expectedUsers);
        }

        /// <summary>A new server has no rooms: online this fails, offline it enters the offline room.</summary>
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("JoinRandomRoom"))
            {
                return false;
            }
            if (offlineMode)
            {
                EnterLocalRoom("offline room", null, expectedUsers);
            }
            else
            {
                Callback<IMatchmakingCallbacks>(c => c.OnJoinRandomFailed(32760, "No match found"));
            }
            return true;
        }

        /// <summary>The rooms of the local server empty when their one client leaves, so online this fails.</summary>
        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("JoinRoom"))
            {
                return false;
            }
            if (offlineMode)
            {
                EnterLocalRoom(roomName, null, expectedUsers);
            }
            else
            {
                Callback<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(32758, "Game does not exist"));
            }
            return true;
        }

        /// <summary>No other client is here to be kicked.</summary>
        public static bool CloseConnection(Player kickPlayer)
        {
            return false;
        }

        public static void LoadLevel(string levelName)
        {
            // Loads at once and synchronously, ignoring AutomaticallySyncScene, whereas PUN loads
            // asynchronously, pauses the message queue while loading and, as master with scene
            // sync on, makes the other clients load the same scene.
            SceneManager.LoadScene(levelName);
        }

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !callbackTargets.Contains(target))
            {
                callbackTargets.Add(target);
            }
        }

        public static void RemoveCallbackTarget(object target)
        {
            callbackTargets.Remove(target);
        }

        /// <summary>Others reach nobody; All and MasterClient reach this client next frame.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!OfflineMode && (!InRoom || eventCode >= 200))
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
                return false;
            }
            ReceiverGroup receivers = raiseEventOptions != null ? raiseEventOptions.Receivers : ReceiverGroup.Others;
            if (receivers == ReceiverGroup.Others)
            {
                return true;
            }
            EventData photonEvent = new EventData { Code = eventCode, CustomData = PhotonPeer.Transfer(eventContent), Sender = LocalPlayer.ActorNumber };
            // Offline, PUN raises the event locally at once; online it comes back from the server.
            if (OfflineMode)
            {
                Deliver<IOnEventCallback>(c => c.OnEvent(photonEvent));
                return true;
            }
            Callback<IOnEventCallback>(c => c.OnEvent(photonEvent));
            return true;
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            // No room is needed here and the group argument is ignored, while PUN logs an error
            // and returns null when the client is not in a room.
            return NetworkInstantiate(prefabName, position, rotation, data, LocalPlayer.ActorNumber);
        }

        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            return NetworkInstantiate(prefabName, position, rotation, data, 0);
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null)
            {
                Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
                return;
            }
            Destroy(targetView.gameObject);
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null)
            {
                return;
            }
            PhotonView[] targetViews = targetGo.GetComponentsInChildren<PhotonView>(true);
            if (targetViews.Length == 0)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
                return;
            }
            foreach (PhotonView view in targetViews)
            {
                Unregister(view);
            }
            UnityEngine.Object.Destroy(targetGo);
        }

        // Loads the prefab inactive, gives its views fresh ids, owner and data, activates it, then calls OnPhotonInstantiate.
        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerActorNr)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive)
            {
                prefab.SetActive(false);
            }
            GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            if (wasActive)
            {
                prefab.SetActive(true);
            }
            object[] sentData = (object[])PhotonPeer.Transfer(data);
            PhotonView[] goViews = go.GetComponentsInChildren<PhotonView>(true);
            foreach (PhotonView view in goViews)
            {
                view.ViewID = AllocateViewId(ownerActorNr != 0);
                Register(view);
                view.ownerActorNr = ownerActorNr;
                view.InstantiationData = sentData;
            }
            if (wasActive)
            {
                go.SetActive(true);
            }
            PhotonMessageInfo info = new PhotonMessageInfo(LocalPlayer, goViews.Length > 0 ? goViews[0] : null);
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                IPunInstantiateMagicCallback callback = behaviour as IPunInstantiateMagicCallback;
                if (callback != null)
                {
                    callback.OnPhotonInstantiate(info);
                }
            }
            return go;
        }

        private static bool CanEnterRoom(string operation)
        {
            if (room != null)
            {
                Debug.LogError(operation + " failed. Client is already in a room.");
                return false;
            }
            if (!IsConnected)
            {
                Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnConnectedToMaster.");
                return false;
            }
            return true;
        }

        private static void EnterLocalRoom(string roomName, RoomOptions roomOptions, string[] expectedUsers)
        {
            if (string.IsNullOrEmpty(roomName))
            {
                roomName = offlineMode ? "offline room" : Guid.NewGuid().ToString();
            }
            room = new Room(roomName, roomOptions ?? new RoomOptions(), expectedUsers);
            room.Players[LocalPlayer.ActorNumber] = LocalPlayer;
            Callback<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
            Callback<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
        }

        private static void LeaveLocalRoom()
        {
            if (room != null)
            {
                room = null;
                Callback<IMatchmakingCallbacks>(c => c.OnLeftRoom());
            }
        }

        // Merges source into target as received over the wire (null removes a key); returns the changed values.
        internal static Hashtable MergeProperties(Hashtable target, Hashtable source)
        {
            Hashtable changed = new Hashtable();
            foreach (KeyValuePair<object, object> pair in source)
            {
                object value = PhotonPeer.Transfer(pair.Value);
                if (value == null)
                {
                    target.Remove(pair.Key);
                }
                else
                {
                    target[pair.Key] = value;
                }
                changed[pair.Key] = PhotonPeer.Transfer(pair.Value);
            }
            return changed;
        }

        #region Views

        internal static PhotonView FindView(int viewId)
        {
            PhotonView view;
            if (views.TryGetValue(viewId, out view) && view != null)
            {
                return view;
            }
            return null;
        }

        internal static void Register(PhotonView view)
        {
            PhotonView other = FindView(view.ViewID);
            if (other != null && other != view)
            {
                Debug.LogError("PhotonView ID duplicate found: " + view.ViewID + ". New: " + view + " old: " + other + ".");
            }
            views[view.ViewID] = view;
        }

        internal static bool Unregister(PhotonView view)
        {
            PhotonView registered;
            if (views.TryGetValue(view.ViewID, out registered) && (object)registered == view)
            {
                views.Remove(view.ViewID);
                return true;
            }
            return false;
        }

        internal static bool IsViewIdTaken(int viewId, PhotonView asker)
        {
            PhotonView other = FindView(viewId);
            return other != null && other != asker;
        }

        /// <summary>
        /// Player ids run upward from 1001 and room ids from 1 with no upper limit, skipping ids
        /// already taken, whereas PUN keeps each owner inside its own block of 1000 ids and throws
        /// once that block is used up.
        /// </summary>
        internal static int AllocateViewId(bool forPlayer)
        {
            if (forPlayer)
            {
                while (FindView(nextPlayerViewId) != null)
                {
                    nextPlayerViewId++;
                }
                return nextPlayerViewId++;
            }
            while (FindView(nextRoomViewId) != null)
            {
                nextRoomViewId++;
            }
            return nextRoomViewId++;
        }

        #endregion

        #region Dispatch

        /// <summary>Queues a callback to the registered targets of type T for the next frame.</summary>
        internal static void Callback<T>(Action<T> call) where T : class
        {
            Enqueue(() => Deliver(call));
        }

        private static void Deliver<T>(Action<T> call) where T : class
        {
            foreach (object target in callbackTargets.ToArray())
            {
                T typed = target as T;
                UnityEngine.Object unityObject = target as UnityEngine.Object;
                if (typed == null || ((object)unityObject != null && unityObject == null) || !callbackTargets.Contains(target))
                {
                    continue;
                }
                call(typed);
            }
        }

        /// <summary>Queues work for the next frame, run by the hidden dispatcher.</summary>
        internal static void Enqueue(Action action)
        {
            pending.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
            if (dispatcher == null)
            {
                GameObject go = new GameObject("PhotonMono");
                UnityEngine.Object.DontDestroyOnLoad(go);
                dispatcher = go.AddComponent<PhotonDispatcher>();
            }
        }

        internal static void Dispatch()
        {
            int frame = Time.frameCount;
            while (IsMessageQueueRunning && pending.Count > 0 && pending[0].Key < frame)
            {
                Action action = pending[0].Value;
                pending.RemoveAt(0);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // The dispatcher goes away with the player (or an engine reset): the client closes and forgets its state.
        internal static void Shutdown(PhotonDispatcher owner)
        {
            if ((object)dispatcher != owner)
            {
                return;
            }
            dispatcher = null;
            offlineMode = false;
            connected = false;
            cloudRegion = null;
            room = null;
            authValues = null;
            LocalPlayer = new Player(1, true);
            PhotonServerSettings = Resources.Load<ServerSettings>("PhotonServerSettings");
            IsMessageQueueRunning = true;
            callbackTargets.Clear();
            pending.Clear();
            views.Clear();
            nextRoomViewId = 1;
            nextPlayerViewId = 1001;
        }

        #endregion
    }

    internal class PhotonDispatcher : MonoBehaviour
    {
        private void Update()
        {
            PhotonNetwork.Dispatch();
        }

        private void OnDestroy()
        {
            PhotonNetwork.Shutdown(this);
        }
    }
}
