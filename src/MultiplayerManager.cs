using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Photon.Realtime;
using Photon.Pun;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class MultiplayerManager : MonoBehaviour
{
    public static MultiplayerManager instance;

    public List<PlayerCharacter> playerCharacters = new List<PlayerCharacter>();
    public List<PlayerCharacter> localPlayerCharacters = new List<PlayerCharacter>();
    public List<PlayerData> localPlayerDatas = new List<PlayerData>();
    public List<PlayerData> LocalPlayerDatas { get { return localPlayerDatas; } set { localPlayerDatas = value; } }

    public int localPlayersCount;

    public bool IsLocal
    {
        get
        {
            return localPlayerCharacters.Count == playerCharacters.Count;
        }
    }

    public int playerCount
    {
        get
        {
            return playerCharacters.Count;
        }
    }

    public string connectionParam;
    int slotAvailable;
    bool gameHasStarted;

    public UnityAction<int> OnPlayerAdded;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        if (!PhotonNetwork.IsConnected)
        {
            var g = new GameObject("[DEBUG] NetworkConnect");
            g.AddComponent<NetworkConnect>();
        }
    }

    private void Update()
    {
        playerCharacters.RemoveAll(p => p == null);
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
        {
            if (SceneManager.GetActiveScene().name.Contains("1_Game") && gameHasStarted)
            {
                if (PhotonNetwork.OfflineMode)
                {
                    LookForLocalPlayers();
                }
            }
        }
    }

    void ResetConnectionParam()
    {
        connectionParam = string.Empty;
    }

    void LookForLocalPlayers()
    {
        slotAvailable = PhotonNetwork.CurrentRoom.MaxPlayers - playerCharacters.Count;

        var minSlots = localPlayersCount;
        var maxSlots = localPlayersCount + slotAvailable;

        for (int i = 0; i < 4; i++)
        {
            var player = ReInput.players.GetPlayer(i);

            if (player.GetAnyButtonDown())
            {
                if (!LocalPlayerDatas.Exists(obj => obj.ControllerId == player.id))
                {
                    var data = new PlayerData(PhotonNetwork.LocalPlayer.UserId + "-" + (i + 1), PhotonNetwork.LocalPlayer.NickName + " " + (i + 1), player.id);
                    data.HeadId = GetRandomHead();
                    data.ColorId = data.ControllerId;
                    localPlayerDatas.Add(data);
                }

                var canInstantiate = !instance.playerCharacters.Exists(obj => obj.rewiredPlayer.id == player.id);

                if (canInstantiate)
                {
                    object[] objectsToSend = new object[]
                    {
                        LocalPlayerDatas.Find(obj => obj.ControllerId == player.id)
                    };

                    var pos = Singleton<PlayerSpawner>.Instance.playerInstantiatePos[i].transform.position;

                    var rot = Singleton<PlayerSpawner>.Instance.playerInstantiatePos[i].transform.rotation;
                    
                    PhotonNetwork.Instantiate("PlayerCharacter", pos, rot, 0, objectsToSend);

                    localPlayersCount += 1;
                    AudioManager.PlayUISound(UISound.StandardClick);
                    break;
                }
            }
        }
    }

    public string GetRandomHead()
    {
        var availableHeads = new List<string>()
        {
            "BeaverGroup",
            "BirdGroup",
            "ChihuauaGroup",
            "WhaleGroup",
        };

        if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadSlug))
            availableHeads.Add("Head_Slug");

        if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadAlien))
            availableHeads.Add("BucketGroup");

        if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadFox))
            availableHeads.Add("FoxGroup");

        if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadShark))
            availableHeads.Add("SharkGroup");

        if (Singleton<AchievementsManager>.Instance.AwardAchieved(AwardType.HeadSloth))
            availableHeads.Add("SlothGroup");


        return availableHeads[Random.Range(0, availableHeads.Count)];
    }

    public void InstantiateLocalPlayers()
    {
        gameHasStarted = true;

        foreach (PlayerData data in LocalPlayerDatas)
        {
            object[] objectsToSend = new object[]
            {
                data
            };

            PhotonNetwork.Instantiate("PlayerCharacter", Singleton<PlayerSpawner>.Instance.playerInstantiatePos[0].transform.position, Quaternion.identity, 0, objectsToSend);
            localPlayersCount += 1;
        }
    }

    public void Reset(bool resetPlayerData = false)
    {
        localPlayerCharacters.Clear();
        playerCharacters.Clear();

        localPlayersCount = 0;
        gameHasStarted = false;

        if (resetPlayerData)
        {
            localPlayerDatas.Clear();
        }
    }
    
    public void VibratePing()
    {
        if (PlayerPrefs.GetInt("rumble", 1) > 0)
        {
            foreach (PlayerCharacter c in playerCharacters)
            {
                if (c.rewiredPlayer != null)
                {
                    foreach (Joystick j in c.rewiredPlayer.controllers.Joysticks)
                    {
                        StartCoroutine(VibratePingRoutine(j));
                    }
                }
            }
        }
    }

    IEnumerator VibratePingRoutine(Joystick j)
    {
        if (j.supportsVibration == false)
            yield break;
            
        if (j.vibrationMotorCount > 0)
            j.SetVibration(0, 0.2f, 0.2f);

        yield return new WaitForSeconds(0.3f);
        
        if (j.vibrationMotorCount > 1)
        {
            j.SetVibration(1, 0.25f, 0.2f);
            yield return new WaitForSeconds(0.3f);
        }

        if (j.vibrationMotorCount > 0)
            j.SetVibration(0, 0.2f, 0.2f);
    }
}
