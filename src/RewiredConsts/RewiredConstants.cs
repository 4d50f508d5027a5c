// This file was automatically generated. Any changes to it will be lost if it is re-generated.

namespace RewiredConsts
{
    /// <summary>
    /// Player ids as integer constants, each tagged with a PlayerIdFieldInfo attribute that holds
    /// its display name, so callers can use Player.Player_1 instead of a bare 0.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// System sits far outside the 0–3 range of the numbered players, so its id cannot clash
        /// with theirs.
        /// </summary>
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
        public const int System = 9999999; // The System Player
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player 1")]
        public const int Player_1 = 0;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player 1")]
        public const int Player_2 = 1;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player 3")]
        public const int Player_3 = 2;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player 4")]
        public const int Player_4 = 3;
    }

    /// <summary>
    /// Action ids are neither contiguous nor sorted: the values run 0–4, 7, 9–16, 19–22 and 27–28,
    /// with gaps at 5, 6, 8, 17, 18 and 23–26, so they work as identifiers to compare against, not
    /// as indexes into an array sized by the action count.
    /// </summary>
    public static class Action
    {
        /// <summary>
        /// The attribute's categoryName is plain text that groups actions; it is separate from the
        /// numeric ids in the Category class below.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Grab an Object")]
        public const int Grab = 2;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Dash")]
        public const int Dash = 4;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Start")]
        public const int Start = 7;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Reset")]
        public const int Reset = 14;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Submit")]
        public const int Submit = 19;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Cancel")]
        public const int Cancel = 20;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Navigate Right in HUDs")]
        public const int NavigateRight = 10;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Navigate Left in HUDs")]
        public const int NavigateLeft = 11;
        /// <summary>
        /// The friendly names mark this pair as analog, so these actions carry axis values rather
        /// than simple presses.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Move Horizontal (Analog)")]
        public const int MoveHorizontal = 0;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Move Vertical (Analog)")]
        public const int MoveVertical = 1;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Interact")]
        public const int Interact = 3;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Drop")]
        public const int Drop = 9;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Info")]
        public const int Info = 12;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="UseItem")]
        public const int UseItem = 13;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="CategoryRight")]
        public const int CategoryRight = 15;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="CategoryLeft")]
        public const int CategoryLeft = 16;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Shop")]
        public const int Shop = 21;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Ping")]
        public const int Ping = 22;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Look Horizontal")]
        public const int LookHorizontal = 27;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="In game actions", friendlyName="Look Vertical")]
        public const int LookVertical = 28;
    }

    /// <summary>
    /// Category ids also leave gaps (0, 5, 6); the action attributes above refer to categories by
    /// name ("Default", "In game actions"), not by these numbers.
    /// </summary>
    public static class Category
    {
        public const int Default = 0;
        public const int Interface = 5;
        public const int InGame = 6;
    }
}
