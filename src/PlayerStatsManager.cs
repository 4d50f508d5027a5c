/*
 * Keeps a per-player counter for each tracked stat and reports, for each stat, which player holds
 * the highest value. UpdateTracking registers a player in every tracker the first time that player
 * is seen, then adds to the requested counter. GetBestStats scans all trackers for the leaders.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerStatsManager : Singleton<PlayerStatsManager>
{
    public Dictionary<StatType, PlayerStat> trackers = new Dictionary<StatType, PlayerStat>();
    // Start is called before the first frame update
    void Start()
    {
        // Only stat types registered here are ever counted; UpdateTracking silently ignores any
        // other type.
        trackers.Add(StatType.AliensKilled, new PlayerStat());
        trackers.Add(StatType.AmountCleaned, new PlayerStat());
        trackers.Add(StatType.WorkstationsConstructed, new PlayerStat());
        trackers.Add(StatType.ItemsMade, new PlayerStat());
        trackers.Add(StatType.StepsWalked, new PlayerStat());
        trackers.Add(StatType.DashesUsed, new PlayerStat());
        trackers.Add(StatType.ItemsUsed, new PlayerStat());
        trackers.Add(StatType.ItemsGrabbed, new PlayerStat());
        trackers.Add(StatType.AliensTrashed, new PlayerStat());

        trackers.Add(StatType.TimeRested, new PlayerStat());
        trackers.Add(StatType.TimeCleaned, new PlayerStat());
        trackers.Add(StatType.TimesFainted, new PlayerStat());

        trackers.Add(StatType.WorkstationsDeconstructed, new PlayerStat());
    }

    void AddPlayer(int playerId)
    {
        foreach (KeyValuePair<StatType, PlayerStat> pair in trackers)
        {
            // Adds the player with 0 to every tracker at once, so all trackers hold the same set
            // of player ids; Dictionary.Add throws if the id is already present.
            trackers[pair.Key].playerTracking.Add(playerId, 0);
        }
    }

    public void UpdateTracking(int playerId, StatType trackerType, int value = 1)
    {
        if(trackers.ContainsKey(trackerType))
        {
            // Checking one tracker is enough because AddPlayer registers the id in all of them
            // together.
            if(!trackers[trackerType].playerTracking.ContainsKey(playerId))
            {
                AddPlayer(playerId);
            }
            trackers[trackerType].playerTracking[playerId] += value;
        }
    }

    public Dictionary<StatType, int[]> GetBestStats() //returns playerId, value
    {
        Dictionary<StatType, int[]> bestStats = new Dictionary<StatType, int[]>();
        foreach (KeyValuePair<StatType, PlayerStat> pair in trackers)
        {
            int id = 0;
            int value = 0;
            foreach (KeyValuePair<int, int> valuePair in pair.Value.playerTracking)
            {
                // The comparison is strictly greater and starts from 0. Ties keep the first player
                // enumerated, and a stat nobody has raised above 0 yields { 0, 0 }. For example,
                // values {3: 5, 7: 5} give { 3, 5 } when 3 is enumerated first.
                if(valuePair.Value > value)
                {
                    value = valuePair.Value;
                    id = valuePair.Key;
                }
            }
            bestStats.Add(pair.Key, new int[] { id, value});
        }
        return bestStats;
    }
}

public class PlayerStat
{ 
    public Dictionary<int, int> playerTracking = new Dictionary<int, int>();
    public PlayerStat() { }
    
    /// <summary>
    /// Seeds the tracker with one player's starting count.
    /// </summary>
    public PlayerStat(int playerId, int count)
    {
        playerTracking.Add(playerId, count);
    }
}
