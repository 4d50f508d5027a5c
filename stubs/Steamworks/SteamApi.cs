// Stand-in for Steamworks.NET (SteamFriends, SteamUser, SteamUtils, SteamApps, SteamUserStats):
// the calls answer from the local Steam client (LocalSteam): its user, its friends, all online and in
// no game; invites are recorded there; not the real library.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return LocalSteam.UserName;
        }

        /// <summary>
        /// The flags are ignored here and every friend of the local client is counted; Steamworks
        /// counts only friends matching them.
        /// </summary>
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return LocalSteam.FriendCount;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return LocalSteam.FriendAt(iFriend);
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return LocalSteam.NameOf(steamIDFriend) ?? string.Empty;
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return LocalSteam.NameOf(steamIDFriend) != null ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = new FriendGameInfo_t();
            return false;
        }

        /// <summary>
        /// Always 0 here, the value Steamworks gives when a user has no avatar set.
        /// </summary>
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
        {
            string friend = LocalSteam.NameOf(steamIDFriend);
            if (friend == null)
            {
                return false;
            }
            LocalSteam.Invites.Add(new KeyValuePair<string, string>(friend, pchConnectString));
            return true;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return LocalSteam.User;
        }
    }

    public static class SteamUtils
    {
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }

        // No country is known without Steam.
        public static string GetIPCountry()
        {
            return string.Empty;
        }
    }

    public static class SteamApps
    {
        /// <summary>
        /// Fixed to english here; Steamworks returns the language the user runs the game in.
        /// </summary>
        public static string GetCurrentGameLanguage()
        {
            return "english";
        }
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }
    }
}
