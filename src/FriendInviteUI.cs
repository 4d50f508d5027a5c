/*
 * Builds a paged list of the local Steam user's online friends and sends a Steam game invite to
 * the friend the player picks. Enabling the object reads the user's own game, RefreshFriendList
 * filters and sorts friends, and GetNextFriends rebuilds the buttons of the current page, which
 * the previous/next handlers move between. Clicking a friend opens a confirm dialog. Confirming
 * sends at once when already in a Photon room, or starts private matchmaking first, after which
 * SendInvite sends the invite and shows the result. currentFriend holds the chosen friend from
 * confirmation until SendInvite clears its valid flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class FriendInviteUI : MonoBehaviour
{
    public GameObject friendButtonPrefab;
    public GameObject friendsContainerParent;
    public TextMeshProUGUI friendPageCountText;
    public GameObject friendPagePreviousButton;
    public GameObject friendPageNextButton;
    public GameObject noFriendsText;
    public PlayerSelectUI playerSelectUI;

    /// <summary>
    /// Connecting dialog opened by ConnectBeforeInvite, kept so SendInvite can destroy it.
    /// </summary>
    public DialogWindow currentWindow;

    private const int friendsPerPage = 9;
    private int friendsCount;
    private int friendsPageCount;
    private int currentFriendPage;
    /// <summary>
    /// The local user's current game, compared with each friend's game to rank same-game friends
    /// first and passed to each FriendButton.
    /// </summary>
    private FriendGameInfo_t gameInfo;
    public List<FriendData> loadedFriends;
    public FriendData currentFriend;

    /// <summary>
    /// Handle of the WaitAndSelect loop, kept so the result dialog's OK callback can stop it.
    /// </summary>
    private Coroutine selectionCoroutine;

    private void OnEnable()
    {
        // Reset first so the value is defined even when Steam is not initialized and the list is
        // never read.
        gameInfo = new FriendGameInfo_t();
        if (!SteamManager.Initialized)
        {
            noFriendsText.SetActive(true);
            return;
        }
        SteamFriends.GetFriendGamePlayed(SteamUser.GetSteamID(), out gameInfo);
        RefreshFriendList();
    }

    public void RefreshFriendList()
    {
        if (loadedFriends == null)
        {
            loadedFriends = new List<FriendData>();
        }
        else
        {
            loadedFriends.Clear();
        }

        friendsCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

        if (SteamManager.Initialized && friendsCount > 0)
        {
            noFriendsText.SetActive(false);
        }
        else
        {
            noFriendsText.SetActive(true);
        }

        for (int i = 0; i < friendsCount; i++)
        {
            FriendData friend = new FriendData();
            friend.steamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            friend.name = SteamFriends.GetFriendPersonaName(friend.steamId);
            friend.state = SteamFriends.GetFriendPersonaState(friend.steamId);
            friend.isInGame = SteamFriends.GetFriendGamePlayed(friend.steamId, out friend.gameInfo);

            // Only friends who appear online are kept; offline and invisible friends are skipped.
            if (friend.state != EPersonaState.k_EPersonaStateOffline && friend.state != EPersonaState.k_EPersonaStateInvisible)
            {
                loadedFriends.Add(friend);
            }
        }

        loadedFriends.Sort(delegate (FriendData x, FriendData y) {
            return string.Compare(x.name, y.name);
        });

        // OrderBy is stable, so after the name sort this puts friends in the same game first
        // (false sorts before true) and keeps each group alphabetical; A in another game with B
        // and C in ours gives B, C, A.
        loadedFriends = loadedFriends.OrderBy(x => x.gameInfo.m_gameID != gameInfo.m_gameID).ToList();

        friendsCount = loadedFriends.Count;
        // Ceiling division: 20 friends give 20/9 = 2, plus 1 for the remainder of 2, so 3 pages;
        // 18 friends give exactly 2.
        friendsPageCount = (friendsCount / friendsPerPage) + (friendsCount % friendsPerPage == 0 ? 0 : 1);

        // Every refresh returns to the first page, so Previous is hidden.
        currentFriendPage = 0;
        friendPagePreviousButton.SetActive(false);
        if (friendsPageCount > 1)
        {
            friendPageNextButton.SetActive(true);
        }

        friendPageCountText.SetText((currentFriendPage + 1) + "/" + friendsPageCount);

        GetNextFriends();
    }

    private void GetNextFriends()
    {
        // Buttons from the previous page are removed; Unity's Destroy takes effect at the end of
        // the frame.
        var buttons = friendsContainerParent.GetComponentsInChildren<Button>();

        foreach (var button in buttons)
        {
            Destroy(button.gameObject);
        }

        int firstFriendOfPage = currentFriendPage * friendsPerPage;
        // Clamped to the list size on the last page: page index 2 of 20 friends covers indices 18
        // and 19.
        int lastFriendOfPage = Mathf.Min((currentFriendPage + 1) * friendsPerPage, friendsCount);

        for (int i = firstFriendOfPage; i < lastFriendOfPage; i++)
        {
            GameObject go = Instantiate(friendButtonPrefab, Vector3.zero, Quaternion.identity, friendsContainerParent.transform);
            // Copied into a loop-local so each click listener captures its own friend rather than
            // the shared loop index.
            FriendData loadedFriend = loadedFriends[i];

            FriendButton friendButton = go.GetComponent<FriendButton>();

            friendButton.Initialize(loadedFriend, gameInfo.m_gameID);
            friendButton.button.onClick.AddListener(() =>
            {
                InviteFriend(loadedFriend);
            });

            // Plays the carousel sound whenever the button is selected, including through keyboard
            // or controller navigation.
            EventTrigger trigger = friendButton.button.gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Select;
            entry.callback.AddListener((data) =>
            {
                AudioManager.PlayUISound(UISound.CarrouselScroll);
            });

            trigger.triggers.Add(entry);

            // Selecting the page's first button gives navigation a starting point.
            if (EventSystem.current != null && i == firstFriendOfPage)
            {
                EventSystem.current.SetSelectedGameObject(go);
            }
        }
    }

    private void InviteFriend(FriendData friendData)
    {
        // Ignores clicks while a chosen friend is still pending; SendInvite clears the flag after
        // each attempt.
        if (currentFriend.isValid)
        {
            return;
        }

        string title = Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteTitle");
        string description = Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteDescription") + "\n\n" + friendData.name;

        List<DialogButton> buttons = new List<DialogButton>()
        {
            new DialogButton
            {
                text = Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteOKButton"),
                callback = () =>
                {
                    currentFriend = friendData;
                    Singleton<FriendInviteListener>.Instance.isSendingInvite = true;

                    // Already in an online Photon room, so the connection string can be built and
                    // the invite sent right away.
                    if (Photon.Pun.PhotonNetwork.IsConnected && !Photon.Pun.PhotonNetwork.OfflineMode && Photon.Pun.PhotonNetwork.InRoom)
                    {
                        Singleton<FriendInviteListener>.Instance.SetupConnectionString(false);
                        SendInvite();
                    }
                    else
                    {
                        // Not in a room: matchmaking runs first, and the invite goes out later
                        // through SendInvite.
                        ConnectBeforeInvite();
                    }
                }
            },
            new DialogButton
            {
                text = Singleton<Localization>.Instance.Get("UI-Dialog-CancelButton"),
                defaultBackBtn = true
            }
        };

        DialogWindow.Open(title, description, buttons);
    }

    public void ConnectBeforeInvite()
    {
        playerSelectUI.isPrivate = true;
        playerSelectUI.StartMatchmaking();

        // The connecting dialog gets an empty button list, so it offers the player no way to close
        // it.
        currentWindow = DialogWindow.Open(Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteConnectingTitle"), Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteConnectingDescription"), new List<DialogButton>());
    }

    public void SendInvite()
    {
        if (currentWindow != null)
        {
            Destroy(currentWindow.gameObject);
        }

        var buttonDatas = new List<DialogButton>();
        var button = new DialogButton
        {
            text = Singleton<Localization>.Instance.Get("UI-Dialog-OKButton"),
            callback = () => {
                // Closing the result rebuilds the list and ends the reselect loop started below.
                RefreshFriendList();
                StopCoroutine(selectionCoroutine);
            },
            defaultBackBtn = true
        };

        buttonDatas.Add(button);

        // The bool returned by InviteUserToGame chooses between the sent and failed dialogs, which
        // share the same OK button.
        if (SteamFriends.InviteUserToGame(currentFriend.steamId, Singleton<FriendInviteListener>.Instance.GetConnectionString(false)))
        {
            DialogWindow.Open(Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteSentTitle"), Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteSentDescription"), buttonDatas);
        }
        else
        {
            DialogWindow.Open(Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteFailTitle"), Singleton<Localization>.Instance.Get("UI-Dialog-FriendInviteFailDescription"), buttonDatas);
        }

        // Keeps the OK button selected every 0.1 s until that button's callback stops the loop.
        selectionCoroutine = StartCoroutine(WaitAndSelect(buttonDatas[0].button));
        playerSelectUI.InviteFriend();
        // Listener state and currentFriend's valid flag are cleared after each attempt so another
        // friend can be invited.
        Singleton<FriendInviteListener>.Instance.ResetFriendInvite();
        currentFriend.isValid = false;
    }

    private IEnumerator WaitAndSelect(Button button)
    {
        while (true)
        {
            // The loop has no exit of its own and runs until StopCoroutine is called.
            yield return new WaitForSeconds(0.1f);
            button.Select();
            button.OnSelect(null);
        }
    }

    public void OnPreviousFriendTab()
    {
        if (currentFriendPage == 0)
        {
            return;
        }

        --currentFriendPage;
        friendPageCountText.SetText((currentFriendPage + 1) + "/" + friendsPageCount);
        friendPageNextButton.SetActive(true);
        if (currentFriendPage == 0)
        {
            friendPagePreviousButton.SetActive(false);
        }

        GetNextFriends();
    }

    public void OnNextFriendTab()
    {
        // Stops at the last page index, friendsPageCount - 1.
        if (currentFriendPage == friendsPageCount - 1)
        {
            return;
        }

        ++currentFriendPage;
        friendPageCountText.SetText((currentFriendPage + 1) + "/" + friendsPageCount);
        friendPagePreviousButton.SetActive(true);
        // Hides Next when the new page is the last one, such as page index 2 of 3.
        if (currentFriendPage + 1 == friendsPageCount)
        {
            friendPageNextButton.SetActive(false);
        }

        GetNextFriends();
    }
}
