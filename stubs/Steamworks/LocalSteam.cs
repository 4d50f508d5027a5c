// Stand-in for the Steam client that Steamworks.NET talks to: not running until the host or a test
// starts it with a local user and a friends list; it keeps the invites sent through it; not the real Steam.
using System.Collections.Generic;

namespace Steamworks
{
    public static class LocalSteam
    {
        // The user's id is 1, the friends' ids follow in list order.
        private static readonly List<string> friends = new List<string>();

        public static bool Running { get; private set; }

        public static string UserName { get; private set; }

        // Each invite sent with SteamFriends.InviteUserToGame: the friend's name and the connect string.
        public static readonly List<KeyValuePair<string, string>> Invites = new List<KeyValuePair<string, string>>();

        public static void Start(string userName, IEnumerable<string> friendNames)
        {
            Running = true;
            UserName = userName;
            friends.Clear();
            friends.AddRange(friendNames);
            Invites.Clear();
        }

        public static void Stop()
        {
            Running = false;
            friends.Clear();
            Invites.Clear();
        }

        public static int FriendCount
        {
            get { return friends.Count; }
        }

        public static CSteamID User
        {
            get { return new CSteamID(Running ? 1UL : 0UL); }
        }

        public static CSteamID FriendAt(int index)
        {
            return new CSteamID((ulong)index + 2UL);
        }

        // The friend of that name, or id 0.
        public static CSteamID Friend(string name)
        {
            int index = friends.IndexOf(name);
            return index < 0 ? new CSteamID(0) : FriendAt(index);
        }

        // The friend's name, or null for an id that is not a friend.
        public static string NameOf(CSteamID id)
        {
            int index = (int)id.m_SteamID - 2;
            return index >= 0 && index < friends.Count ? friends[index] : null;
        }
    }
}
