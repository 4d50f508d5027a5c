/*
 * Keeps the game's achievement list, its saved progress and the awards it grants. On Awake it
 * reads a JSON file from the persistent data folder into data. It then builds every Achievement,
 * and each constructor reads its saved fields back through this singleton. Next it collects the
 * awards of achieved, unlocked entries and shares them with the room as a bit mask. Progress calls
 * go through UpdateValue, which edits both the Achievement object and data, but nothing reaches
 * disk until SaveJsonFile runs. Masks from all players are ORed together, so shop unlocks count
 * awards held by anyone in the room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Photon.Pun;
using Steamworks;
using System.Linq;

public class AchievementsManager : Singleton<AchievementsManager> {
    /// <summary>
    /// True when no achievement is left unachieved, which also holds for an empty list.
    /// </summary>
    public bool HasCompletedAll => !achievements.Exists(a => !a.achieved);

    public List<Achievement> achievements;
    /// <summary>
    /// Saved progress, keyed by achievement id and then by field name such as currValue or
    /// lastUpdated.
    /// </summary>
    public JSONNode data;

    public List<AwardType> awards;
    /// <summary>
    /// Bitwise OR of the masks received from every player, one bit per AwardType value.
    /// </summary>
    public int awardMask;
    string fileName;

    PhotonView photonView;
    /// <summary>
    /// Counts SetAwardMask calls, this client's own included, to tell when every player in the room
    /// has reported.
    /// </summary>
    int masksReceived;

    public bool maskReady;

    protected override void Awake() {
        base.Awake();

        Initialize();
    }

    /// <summary>
    /// Order matters: achievements must exist before LoadAwards reads them, and the mask sent
    /// afterwards reflects the awards just loaded.
    /// </summary>
    void Initialize() {
        photonView = GetComponent<PhotonView>();
        fileName = Application.persistentDataPath + "/progression-data.oos";

        LoadAchievements();
        LoadAwards();

        SendMyAwardMask();
    }

    void SendMyAwardMask() {
        var mask = 0;
        // Award value n sets bit 1 << n; for example, awards 2 and 5 give the mask 4 | 32 = 36.
        foreach(var award in awards) mask |= 1 << (int)award;

        // In a room the RPC reaches every client, this one included, so each client merges all
        // players' masks; offline the method is called directly.
        if(PhotonNetwork.InRoom) photonView.RPC("SetAwardMask", RpcTarget.All, mask);
        else SetAwardMask(mask);
    }

    [PunRPC]
    void SetAwardMask(int mask) {
        awardMask |= mask;
        masksReceived++;

        // Ready when offline, when no players are listed, or once one mask per listed player has
        // arrived; two players need two calls.
        if(PhotonNetwork.OfflineMode || PhotonNetwork.PlayerList.Length == 0 || PhotonNetwork.PlayerList.Length == masksReceived) maskReady = true;
    }

    public List<Achievement> GetUpdatedAchievements() {
        // Unlocked achievements whose progress changed since the update screen last showed them.
        var nonViewed = achievements.FindAll(obj => !obj.shownAfterUpdated && obj.unlocked);
        nonViewed.Sort((x, y) => x.achieved?0:1);

        return nonViewed;
    }

    public List<Achievement> GetCurrentAchievements() {
        var achievementsList = achievements.FindAll(obj => !obj.achieved && obj.unlocked && !obj.hidden);
        // Subtracting x from y puts the most recently updated first: if y was updated 10 seconds
        // after x, the result is 10 and y sorts ahead.
        achievementsList.Sort((x,y) => Convert.ToInt32((y.lastUpdated - x.lastUpdated).TotalSeconds));

        return achievementsList;
    }

    /// <summary>
    /// Adds one step, capped at maxValue, so repeat reports on a finished achievement keep
    /// currValue at the maximum.
    /// </summary>
    public void ReportAchievement(string id) {
        var a = achievements.Find(obj => obj.id == id);
        UpdateValue(a, Mathf.Min(a.currValue + 1, a.maxValue));
    }

    public void SetValueAchievement(string id, int value) {
        var a = achievements.Find(obj => obj.id == id);
        UpdateValue(a, Mathf.Min(value, a.maxValue));
    }

    public void AddValueAchievement(string id, int value) {
        // Rebuilds the list from the saved file when the id is unknown; an id still missing after
        // that is ignored.
        if(achievements == null || achievements.Find(obj => obj.id == id) == null) LoadAchievements();
        var a = achievements.Find(obj => obj.id == id);
        if(a != null){
            UpdateValue(a, Mathf.Min(a.currValue + value, a.maxValue));
        }
    }

    public bool AwardAchieved(AwardType award) {
        return awards.Contains(award);
    }

    /// <summary>
    /// Checks the combined room mask rather than this player's own list, so an award owned by any
    /// player in the room counts.
    /// </summary>
    public bool ShopUnlock(AwardType award) {
        return (awardMask & (1 << (int)award)) != 0;
    }

    /// <summary>
    /// Ignores duplicates, so granting an award already held leaves the list unchanged.
    /// </summary>
    public void GiveAward(AwardType award) {
        if(!awards.Contains(award)) awards.Add(award);
    }

    /// <summary>
    /// Every progress change comes through here: it updates the object, stamps the time and copies
    /// the fields into data for the next save.
    /// </summary>
    void UpdateValue(Achievement a, int value) {
        a.currValue = value;
        a.lastUpdated = DateTime.Now;

        if(a.unlocked) {
            // This runs before Achieve, so the step that completes an achievement also marks it
            // for the update screen; one that was already achieved keeps its flag.
            if(!a.achieved) a.shownAfterUpdated = false;

            if(a.currValue >= a.maxValue) {
                a.Achieve();
            }
        } else {
            // A locked achievement may not sit at its maximum. It is scaled to 90-99% and floored,
            // so 50 of 50 becomes 45 to 49 and 1 of 1 becomes 0. It can then complete only through
            // a later update made after it is unlocked.
            if(a.currValue >= a.maxValue) a.currValue = Mathf.FloorToInt(a.currValue * UnityEngine.Random.Range(0.9f, 0.99f));
        }

        data[a.id]["currValue"] = a.currValue;
        data[a.id]["achieved"] = a.achieved;
        data[a.id]["lastUpdated"] = a.lastUpdated.ToString();
    }

    /// <summary>
    /// Records the value the update screen last showed, which becomes the start of the next
    /// progress animation.
    /// </summary>
    public void UpdateLastValue(Achievement a, int value) {
        a.lastValue = value;
        data[a.id]["lastValue"] = value;
    }

    JSONNode LoadJsonFile() {
        // A missing file gives an empty JSON object, so every achievement starts from its
        // defaults.
        if(System.IO.File.Exists(fileName)) {
            string continueJsonData = "{}";

            System.IO.StreamReader file = System.IO.File.OpenText(fileName);
            continueJsonData = file.ReadToEnd();
            file.Dispose();

            return JSON.Parse(continueJsonData);
        } else {
            return JSON.Parse("{}");
        }
    }

    /// <summary>
    /// Writes the whole data tree, replacing the previous file.
    /// </summary>
    public void SaveJsonFile() {
        System.IO.File.WriteAllText(fileName, data.ToString());
    }

    /// <summary>
    /// Returns the stored value or 0; an absent entry is written as 0 so it is present at the next
    /// save. GetBool works the same way with false.
    /// </summary>
    public int GetInt(string id, string value) {
        if(data == null) data = JSON.Parse("{}");

        if(data[id] != null && data[id][value] != null) return data[id][value].AsInt;
        else {
            data[id][value] = 0;
            return 0;
        }
    }

    public bool GetBool(string id, string value) {
        if(data == null) data = JSON.Parse("{}");

        if(data[id] != null && data[id][value] != null) return data[id][value].AsBool;
        else {
            data[id][value] = false;
            return false;
        }
    }

    /// <summary>
    /// An absent or unparsable timestamp is replaced by the current time, which is also written
    /// back.
    /// </summary>
    public DateTime GetDateTime(string id, string value) {
        if(data == null) data = JSON.Parse("{}");

        if(data[id] != null && data[id][value] != null){
            bool result = DateTime.TryParse(data[id][value], out DateTime dateTimeValue);
            if(result) return dateTimeValue;
            else {
                var now = DateTime.Now;
                data[id][value] = now.ToString();
                return now;
            }
        }else{
            var now = DateTime.Now;
            data[id][value] = now.ToString();
            return now;
        }
    }

    /// <summary>
    /// Each Achievement constructor reads its saved state from data, so data is loaded before the
    /// first one is built. Prerequisites are passed as object references, so each must be created
    /// before the achievements that depend on it.
    /// </summary>
    void LoadAchievements() {
        achievements = new List<Achievement>();
        data = LoadJsonFile();

        var playTutorial = new Achievement("CompleteTutorial", 1, null, AwardType.SizeSmall);
        achievements.Add(playTutorial);

        var playABit = new Achievement("PlayFewMatches", 3, playTutorial, AwardType.HeadFox);
        achievements.Add(playABit);

        var playALot = new Achievement("PlayMoreMatches", 8, playABit, AwardType.HeadShark);
        achievements.Add(playALot);

        var playOnline = new Achievement("PlayOnline", 1, playTutorial, AwardType.HeadSlug);
        achievements.Add(playOnline);

        // Winning on the small ship grants two awards, so the update screen shows two cards for
        // it.
        var winSmall = new Achievement("WinSmallShip", 1, new List<Achievement>{ playTutorial }, new List<AwardType>{ AwardType.SizeMedium, AwardType.FurnitureSink });
        achievements.Add(winSmall);

        var winMedium = new Achievement("WinMediumShip", 1, winSmall, AwardType.SizeLarge);
        achievements.Add(winMedium);

        var winLarge = new Achievement("WinLargeShip", 1, new List<Achievement>{ winMedium }, new List<AwardType>{ AwardType.WeeklyChallenge, AwardType.HeadSloth });
        achievements.Add(winLarge);

        var winWeeklyChallenge = new Achievement("WinWeeklyChallenge", 1, winLarge, AwardType.GoldenMacrowave);
        achievements.Add(winWeeklyChallenge);

        var winWeeklyChallenge2 = new Achievement("WinWeeklyChallenge2", 3, winWeeklyChallenge, AwardType.GoldenBike);
        achievements.Add(winWeeklyChallenge2);

        var winWeeklyChallenge3 = new Achievement("WinWeeklyChallenge3", 5, winWeeklyChallenge2, AwardType.GoldenFridge);
        achievements.Add(winWeeklyChallenge3);

        var winWeeklyChallenge4 = new Achievement("WinWeeklyChallenge4", 8, winWeeklyChallenge3, AwardType.GoldenMixer);
        achievements.Add(winWeeklyChallenge4);

        var winWeeklyChallenge5 = new Achievement("WinWeeklyChallenge5", 11, winWeeklyChallenge4, AwardType.GoldenCleanerBot);
        achievements.Add(winWeeklyChallenge5);

        var friendly = new Achievement("NewFriend", 1, playTutorial, AwardType.HeadAlien);
        // Hidden achievements are left out of GetCurrentAchievements, but GetUpdatedAchievements
        // does not filter them.
        friendly.hidden = true;
        achievements.Add(friendly);

        var workstations = new Achievement("BuildWorkstations", 50, winSmall, AwardType.FurnitureBed);
        achievements.Add(workstations);

        var recycle = new Achievement("RecycleItems", 250, winSmall, AwardType.FurnitureRobotics);
        achievements.Add(recycle);

        var cook = new Achievement("CookAliens", 40, winMedium, AwardType.FurnitureRefrigerator);
        achievements.Add(cook);

        var buttons = new Achievement("ActivateRooms", 100, winMedium, AwardType.FurnitureMixer);
        achievements.Add(buttons);

        var buy = new Achievement("SpendShop", 4000, winMedium, AwardType.FurnitureKitchenTable);
        achievements.Add(buy);

        // With no prerequisite, this one is unlocked from the start.
        var startSolo = new Achievement("StartSoloMatch", 1, null, AwardType.FurnitureDog);
        startSolo.hidden = true;
        achievements.Add(startSolo);

        var dontCook = new Achievement("WinWithoutCooking", 1, new List<Achievement>{ winSmall }, new List<AwardType>{ AwardType.FurniturePortraits });
        achievements.Add(dontCook);

        var dontSleep = new Achievement("WinWithoutSleeping", 1, new List<Achievement>{ winSmall }, new List<AwardType>{ AwardType.FurniturePlant });
        achievements.Add(dontSleep);

        var dontShop = new Achievement("WinWithoutShopAppliances", 1, new List<Achievement>{ winSmall }, new List<AwardType>{ AwardType.FurnitureTV });
        achievements.Add(dontShop);

        var dontKill = new Achievement("WinWithoutKillingAliens", 1, new List<Achievement>{ winSmall }, new List<AwardType>{ AwardType.FurnitureLamp });
        achievements.Add(dontKill);

        var dontShower = new Achievement("WinWithoutShowering", 1, new List<Achievement>{ winSmall }, new List<AwardType>{ AwardType.FurnitureBookshelf });
        achievements.Add(dontShower);
    }

    /// <summary>
    /// Only entries that are both unlocked and achieved count; an achieved entry whose prerequisite
    /// is not achieved grants nothing here.
    /// </summary>
    void LoadAwards() {
        awards = new List<AwardType>();
        foreach(var a in achievements) {
            if(a.unlocked && a.achieved) awards.AddRange(a.awards);
        }
    }

    /// <summary>
    /// If any achievement is unachieved, this calls Achieve on every one, those already achieved
    /// included, and then saves.
    /// </summary>
    public void UnlocksAllAchievement() {
        if(achievements.Exists(obj => !obj.achieved)) {
            foreach(var a in achievements) {
                a.Achieve();
            }
            SaveJsonFile();
        }
    }

    /// <summary>
    /// Deleting the file makes LoadAchievements start from an empty data object, so every
    /// achievement is rebuilt with default progress.
    /// </summary>
    public void ResetAllAchievement() {
        System.IO.File.Delete(fileName);
        LoadAchievements();
    }
}

/// <summary>
/// One achievement's definition and progress. currValue is the live count and lastValue the count
/// the update screen last showed. shownAfterUpdated is not stored in data, so each load starts it
/// as true.
/// </summary>
public class Achievement {
    public string id;

    public int lastValue;
    public int currValue;
    public int maxValue;

    public bool achieved;

    public List<Achievement> prerequesites;
    public List<AwardType> awards;

    public DateTime lastUpdated;
    public bool shownAfterUpdated;

    public bool hidden = false;

    public string title => Singleton<Localization>.Instance.Get($"Achievement-{id}");
    public string description => Singleton<Localization>.Instance.Get($"Achievement-{id}-Description");

    /// <summary>
    /// Unlocked when there are no prerequisites or every prerequisite is achieved.
    /// </summary>
    public bool unlocked => prerequesites == null || !prerequesites.Exists(obj => !obj.achieved);

    public Achievement(string id, int maxValue, Achievement prerequesite, AwardType award) {
        this.id = id;
        this.maxValue = maxValue;

        // A null prerequisite leaves the list null, which unlocked treats as no requirement.
        if(prerequesite != null) prerequesites = new List<Achievement> { prerequesite };
        awards = new List<AwardType>{ award };

        Initialize();
    }

    public Achievement(string id, int maxValue, List<Achievement> prerequesites, List<AwardType> awards) {
        this.id = id;
        this.maxValue = maxValue;

        this.prerequesites = prerequesites;
        this.awards = awards;

        Initialize();
    }

    void Initialize() {
        currValue = AchievementsManager.Instance.GetInt(id, "currValue");
        achieved = AchievementsManager.Instance.GetBool(id, "achieved");
        lastUpdated = AchievementsManager.Instance.GetDateTime(id, "lastUpdated");

        lastValue = AchievementsManager.Instance.GetInt(id, "lastValue");

        shownAfterUpdated = true;
    }

    /// <summary>
    /// Changes only the in-memory state and data; the file is written at the next SaveJsonFile
    /// call. Steam is updated only when its manager reports it is initialized.
    /// </summary>
    public void Achieve() {
        achieved = true;

        AchievementsManager.Instance.data[id]["achieved"] = true;

        foreach(var a in awards) AchievementsManager.Instance.GiveAward(a);

        if(SteamManager.Initialized){
            SteamUserStats.SetAchievement(id);
            SteamUserStats.StoreStats();
        }

        var analyticsValues = new Dictionary<string, object> {
                { "AchievementID", id },
                { "matchesPlayedAllTime", PlayerPrefs.GetInt("matchesPlayedAllTime") },
                { "allPlayedTime", PlayerPrefs.GetFloat("allPlayedTime") },
        };
        AnalyticsManager.SendAnalytics("AchievementUnlocked", analyticsValues);
    }
}
