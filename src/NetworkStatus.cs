/*
 * Names the connection, lobby and room-joining stages that a networked session can report, from
 * starting to disconnected.
 */
using UnityEngine;

public enum NetworkStatus{
    Starting,
    Connecting,
    GoingOffline,
    EnteredLobby,
    FindingRoom,
    JoinningRoom,
    JoinedRoom,
    JoinedFailed,
    CreatingRoom,
    Connected,
    ConnectionFailed,
    Disconnected,
}
