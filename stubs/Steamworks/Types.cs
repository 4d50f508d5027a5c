// Stand-in for Steamworks.NET (Steamworks): ids, enums and callback structs; not the real library.
using System;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }

        /// <summary>
        /// No Equals override or == operator is defined here, unlike Steamworks.NET; Equals falls
        /// back to ValueType's field-by-field default.
        /// </summary>
        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }
    }

    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;

        public CGameID(ulong GameID)
        {
            m_GameID = GameID;
        }

        public bool Equals(CGameID other)
        {
            return m_GameID == other.m_GameID;
        }

        public override bool Equals(object other)
        {
            return other is CGameID && Equals((CGameID)other);
        }

        public override int GetHashCode()
        {
            return m_GameID.GetHashCode();
        }

        public override string ToString()
        {
            return m_GameID.ToString();
        }

        public static bool operator ==(CGameID x, CGameID y)
        {
            return x.m_GameID == y.m_GameID;
        }

        public static bool operator !=(CGameID x, CGameID y)
        {
            return !(x == y);
        }
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0,
        k_EPersonaStateOnline = 1,
        k_EPersonaStateBusy = 2,
        k_EPersonaStateAway = 3,
        k_EPersonaStateSnooze = 4,
        k_EPersonaStateInvisible = 7
    }

    [Flags]
    public enum EFriendFlags
    {
        /// <summary>
        /// Only this flag exists here; Steamworks.NET's enum defines many more.
        /// </summary>
        k_EFriendFlagImmediate = 0x04
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
    }

    // Sent when a friend asks to join through the Steam overlay.
    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }
}
