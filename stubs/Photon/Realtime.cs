// Stand-in for Photon Realtime (Photon.Realtime): players, rooms, options and callback interfaces of the in-process local room; not the real library.
using System;
using System.Collections.Generic;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; private set; }

        public bool IsLocal { get; private set; }

        public string NickName { get; set; }

        public string UserId { get; internal set; }

        public Hashtable CustomProperties { get; set; }

        public bool IsMasterClient
        {
            // Only the local player can be master here; PUN compares the actor number with the
            // room's master client id.
            get { return IsLocal && PhotonNetwork.IsMasterClient; }
        }

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
            CustomProperties = new Hashtable();
        }

        /// <summary>Merges the values (copied as sent); in a room, OnPlayerPropertiesUpdate follows next frame.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }
            Hashtable changed = PhotonNetwork.MergeProperties(CustomProperties, propertiesToSet);
            if (PhotonNetwork.InRoom)
            {
                PhotonNetwork.Callback<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(this, changed));
            }
            return true;
        }
    }

    public class RoomInfo
    {
        public string Name { get; protected set; }

        public Hashtable CustomProperties { get; protected set; }
    }

    public class Room : RoomInfo
    {
        public byte MaxPlayers { get; set; }

        public bool IsOpen { get; set; }

        public bool IsVisible { get; set; }

        public string[] ExpectedUsers { get; private set; }

        public Dictionary<int, Player> Players { get; private set; }

        public int PlayerCount
        {
            get { return Players.Count; }
        }

        internal Room(string name, RoomOptions options, string[] expectedUsers)
        {
            Name = name;
            MaxPlayers = options.MaxPlayers;
            IsOpen = true;
            IsVisible = options.IsVisible;
            ExpectedUsers = expectedUsers;
            CustomProperties = new Hashtable();
            if (options.CustomRoomProperties != null)
            {
                PhotonNetwork.MergeProperties(CustomProperties, options.CustomRoomProperties);
            }
            Players = new Dictionary<int, Player>();
        }

        /// <summary>Merges the values (copied as sent); OnRoomPropertiesUpdate follows next frame.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }
            Hashtable changed = PhotonNetwork.MergeProperties(CustomProperties, propertiesToSet);
            PhotonNetwork.Callback<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(changed));
            return true;
        }

        public bool ClearExpectedUsers()
        {
            // Only the local array is cleared; PUN sends the change to the server.
            ExpectedUsers = new string[0];
            return true;
        }
    }

    public class RoomOptions
    {
        public bool IsVisible = true;

        public byte MaxPlayers;

        public bool PublishUserId;

        public Hashtable CustomRoomProperties;
    }

    /// <summary>
    /// Empty here; PUN's lobby carries a name and a lobby type.
    /// </summary>
    public class TypedLobby
    {
    }

    public class TypedLobbyInfo : TypedLobby
    {
    }

    public class FriendInfo
    {
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }

        public AuthenticationValues()
        {
        }

        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }
    }

    public class AppSettings
    {
        public string AppIdRealtime;

        public string AppVersion;

        public string FixedRegion;
    }

    public class Region
    {
        public string Code { get; private set; }

        public int Ping { get; set; }

        public Region(string code, int ping)
        {
            Code = code;
            Ping = ping;
        }
    }

    /// <summary>The region list of the local server: one region, "eu".</summary>
    public class RegionHandler
    {
        public List<Region> EnabledRegions { get; protected set; }

        public RegionHandler()
        {
            EnabledRegions = new List<Region> { new Region(PhotonNetwork.BestRegionCode, 0) };
        }

        /// <summary>Pings the regions; the callback follows next frame.</summary>
        public bool PingMinimumOfRegions(Action<RegionHandler> onCompleteCallback, string previousSummary)
        {
            // Nothing is pinged here: the single region keeps ping 0, previousSummary is ignored
            // and only the callback runs, whereas PUN measures each region.
            PhotonNetwork.Enqueue(() =>
            {
                if (onCompleteCallback != null)
                {
                    onCompleteCallback(this);
                }
            });
            return true;
        }
    }

    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        Exception,
        ServerTimeout,
        ClientTimeout,
        DisconnectByServerLogic,
        DisconnectByClientLogic
    }

    public enum MatchmakingMode : byte
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();

        void OnConnectedToMaster();

        void OnDisconnected(DisconnectCause cause);

        void OnRegionListReceived(RegionHandler regionHandler);

        void OnCustomAuthenticationResponse(Dictionary<string, object> data);

        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();

        void OnLeftLobby();

        void OnRoomListUpdate(List<RoomInfo> roomList);

        void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);

        void OnCreatedRoom();

        void OnCreateRoomFailed(short returnCode, string message);

        void OnJoinedRoom();

        void OnJoinRoomFailed(short returnCode, string message);

        void OnJoinRandomFailed(short returnCode, string message);

        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);

        void OnPlayerLeftRoom(Player otherPlayer);

        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);

        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);

        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(ExitGames.Client.Photon.EventData photonEvent);
    }
}
