/*
 * Holds one Steam friend's ID, display name, persona state and game info as a value type; only the
 * constructor sets isValid, so a default instance stays invalid.
 */
using UnityEngine;
using Steamworks;

using TMPro;
using UnityEngine.UI;
using PA;

public struct FriendData
{
    #region public variables 

    public CSteamID steamId;
    public string name;
    public EPersonaState state;
    public bool isInGame;
    public FriendGameInfo_t gameInfo;

    public bool isValid;

    #endregion

    #region nameless constructor

    public FriendData(CSteamID steamId, string name, EPersonaState state, FriendGameInfo_t gameInfo)
    {
        this.steamId = steamId;
        this.name = name;
        this.state = state;
        // isInGame is not derived from gameInfo here; it always starts false.
        this.isInGame = false;
        this.gameInfo = gameInfo; 

        this.isValid = true; 
    }

    #endregion
}
