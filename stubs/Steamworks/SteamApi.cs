// Stand-in for Steamworks.NET (SteamFriends, SteamUser, SteamUtils, SteamApps, SteamUserStats):
// Steam is not running, so the calls answer as a signed-out client with no friends; not the real library.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return "Player";
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return new CSteamID(0);
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return string.Empty;
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return EPersonaState.k_EPersonaStateOffline;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = new FriendGameInfo_t();
            return false;
        }

        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
        {
            return false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(0);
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
