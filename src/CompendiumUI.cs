/*
 * Builds a horizontal strip of achievement award cards each time the object is enabled, with one
 * clickable bullet per card, and slides the strip so that one card is in view. OnEnable rebuilds
 * everything from AchievementsManager, ShowItem moves the strip and marks the current bullet, and
 * Update turns Rewired buttons or Escape into navigation, closing, or opening the credits. The
 * current card index in idx is shared by Update and ShowItem and keeps navigation within the card
 * list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rewired;

public class CompendiumUI : MonoBehaviour
{
    public GameObject uiItemPrefab;
    public Transform listParent;
    public GameObject uiBulletPointPrefab;
    public Transform bulletParent;

    public float initialPositionX;
    public float offsetAmountPerUIItem;

    /// <summary>
    /// Cards from the last enable, kept so the next OnEnable can destroy them before rebuilding.
    /// </summary>
    List<AchievementUIItem> achievementUIItems;
    int idx;

    public GameObject creditsButton;

    void OnEnable()
    {
        if (achievementUIItems != null)
        {
            foreach (AchievementUIItem item in achievementUIItems)
            {
                Destroy(item.gameObject);
            }
        }

        achievementUIItems = new List<AchievementUIItem>();

        creditsButton.SetActive(AchievementsManager.Instance.HasCompletedAll);

        List<Achievement> sorted = new List<Achievement>(AchievementsManager.Instance.achievements);
        // Orders achieved entries first, then unlocked ones within each group; the weight 1000
        // lets achieved outrank unlocked, e.g. an achieved-but-locked x against an
        // unachieved-unlocked y gives -1000 + 100 = -900, so x comes first.
        sorted.Sort((x, y) => (y.achieved.CompareTo(x.achieved) * 1000 + y.unlocked.CompareTo(x.unlocked) * 100));

        int lastUnlockedIndex = -1;
        for (int k = 0; k < sorted.Count; k++)
        {
            Achievement achievement = sorted[k];

            // Hidden achievements get no card until they are earned.
            if (achievement.hidden && !achievement.achieved)
            {
                continue;
            }


            // Each award of an achievement becomes its own card, so the card count can exceed the
            // achievement count.
            for (int i = 0; i < achievement.awards.Count; i++)
            {
                AchievementUIItem item = Instantiate(uiItemPrefab, listParent).GetComponent<AchievementUIItem>();
                achievementUIItems.Add(item);
                item.Initialize(achievement, i, true);
                item.awardFrame.SetActive(achievement.achieved);

                if (!achievement.unlocked)
                {
                    item.lockedImage.SetActive(true);
                }
            }

            // The counter starts at -1, so three achievements that are both unlocked and achieved
            // leave it at 2; Mathf.Max below turns -1 into 0 when none qualify.
            if(achievement.unlocked && achievement.achieved)
            {
                lastUnlockedIndex++;
            }
        }
   

        for (int j = 0; j < bulletParent.childCount; j++)
        {
            Destroy(bulletParent.GetChild(j).gameObject);
        }


        for (int i = 0; i < achievementUIItems.Count; i++)
        {

            Button bullet = Instantiate(uiBulletPointPrefab, bulletParent).GetComponent<Button>();
            // The index is stored in the name and parsed back on click, so each listener opens its
            // own card.
            bullet.name = i.ToString();

            bullet.onClick.AddListener(() =>
            {
                ShowItem(int.Parse(bullet.name));
            });
            // Bullets start disabled; ShowItem then enables every bullet except the current one.
            bullet.interactable = false;
        }


        ShowItem(Mathf.Max(0,lastUnlockedIndex));

    }

    private void Update()
    {
        // Only one of these four moves runs per frame, and each is skipped when the index is
        // already at that end of the list.
        if (LeftPressed() && idx > 0)
        {
            ShowItem(idx - 1);
        }
        else if( RightPressed() && idx < achievementUIItems.Count-1)
        {
            ShowItem(idx + 1);
        }
        else if ( HomePressed() && idx > 0)
        {
            ShowItem(0);
        }
        else if (EndPressed() && idx < achievementUIItems.Count - 1)
        {
            ShowItem(achievementUIItems.Count - 1);
        }


        if (ClosePressed())
        {
            CloseWindow();
        }


        if (UseItemPressed())
        {
            ShowCredits();
        }


    }

    public void CloseWindow()
    {
        MainMenu.Instance.transform.parent.gameObject.SetActive(true);

        gameObject.SetActive(false);
    }

    public void ShowCredits()
    {
        if (AchievementsManager.Instance.HasCompletedAll)
        {
            MainMenu.Instance.gameCreditsUI.SetActive(true);
            MainMenu.Instance.transform.parent.gameObject.SetActive(true);
            MainMenu.Instance.gameObject.SetActive(false);
            gameObject.SetActive(false);

            PlayerPrefs.SetInt("ViewedGameCredits", 1);
        }
    }

    /// <summary>
    /// Slides the strip to initialPositionX + idx * offsetAmountPerUIItem over 0.3 s in local
    /// space, e.g. 0 + 2 * -400 = -800; the current card's bullet is the one left non-interactable.
    /// </summary>
    void ShowItem(int idx)
    {
        AudioManager.PlayUISound(UISound.RewardSwipe);


        this.idx = idx;

        LeanTween.moveX(listParent.gameObject, initialPositionX + idx * offsetAmountPerUIItem, 0.3f).setMoveLocal();
    

        for (int i = 0; i < bulletParent.childCount; i++)
        {
            bulletParent.GetChild(i).GetComponent<Button>().interactable = i != idx;
        }
    }

    bool LeftPressed()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("NavigateLeft"))
            {
                return true;
            }
        }

        // The system player is checked too, which HomePressed and EndPressed do not do.
        Player systemPlayer = ReInput.players.GetSystemPlayer();
        if (systemPlayer.GetButtonDown("NavigateLeft"))
        {
            return true;
        }

        return false;
    }

    bool RightPressed()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("NavigateRight"))
            {
                return true;
            }
        }

        Player systemPlayer = ReInput.players.GetSystemPlayer();
        if (systemPlayer.GetButtonDown("NavigateRight"))
        {
            return true;
        }

        return false;
    }

    bool HomePressed()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("CategoryLeft"))
            {
                return true;
            }
        }

        return false;
    }

    bool EndPressed()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("CategoryRight"))
            {
                return true;
            }
        }

        return false;
    }

    bool UseItemPressed()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("UseItem"))
            {
                return true;
            }
        }

        return false;
    }

    bool ClosePressed()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonDown("Drop"))
            {
                // Only the Drop button plays the return sound; Escape closes silently.
                AudioManager.PlayUISound(UISound.Return);
                return true;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            return true;
        }

        return false;
    }


}
