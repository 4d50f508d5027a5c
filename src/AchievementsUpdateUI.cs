/*
 * Runs the rewards screen shown after a match. On enable it creates one faded card per award of
 * each achievement the manager reports as updated, saves progress and starts a coroutine. The
 * coroutine walks the cards in order: it fades each in and animates its progress from lastValue to
 * currValue. For achieved ones it shows the award and waits for confirm. After the last card the
 * player can browse left and right, and confirm returns to the main menu and hides this UI. The
 * current index sets the list's horizontal position through ShowItem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using SelvoVik.OutOfSpace.UI;

public class AchievementsUpdateUI : MonoBehaviour {
    public GameObject uiItemPrefab;

    public Transform listParent;

    public GameObject pressStartLabel;

    public float initialPositionX;
    public float offsetAmountPerUIItem;

    List<AchievementUIItem> achievementUIItems;

    void OnEnable() {
        pressStartLabel.SetActive(false);
        achievementUIItems = new List<AchievementUIItem>();
        foreach(Achievement a in AchievementsManager.Instance.GetUpdatedAchievements()) {
            // An achievement with several awards gets one card per award, each created with
            // showCurr false so its bar starts at lastValue.
            for (int i = 0; i < a.awards.Count; i++)
            {
                var uiItem = Instantiate(uiItemPrefab, listParent).GetComponent<AchievementUIItem>();
                achievementUIItems.Add(uiItem);

                uiItem.Initialize(a, i, false);
                uiItem.canvasGroup.alpha = 0.1f;
            }
        }

        AchievementsManager.Instance.SaveJsonFile();
        StartCoroutine(UpdateRoutine());
    }

    IEnumerator UpdateRoutine() {
        int idx = 0;
        while(true) {
            AchievementUIItem currItem = achievementUIItems[idx];
            LeanTween.alphaCanvas(currItem.GetComponent<CanvasGroup>(), 1, 0.3f);
            yield return new WaitForSeconds(0.6f);
            LeanTween.scale(currItem.gameObject, currItem.transform.localScale * 1.08f, 0.4f).setEasePunch();
            AudioManager.PlayUISound(UISound.RewardStart);

            // Only achievements with several steps have an active progress object.
            if(currItem.progressionGO.activeSelf) {
                var timer = 2.5f;
                var maxValue = currItem.achievement.currValue;
                var minValue = currItem.achievement.lastValue;
                var value = (float)minValue;
                var loopSFX = AudioManager.PlayLoop("event:/02_UI/01_General_UI/reward_loop");
                while(timer > 0) {
                    currItem.UpdateProgressionBar(Mathf.RoundToInt(value));

                    timer -= Time.deltaTime;
                    // timer falls from 2.5 to 0, so the fraction runs from 1 to 0 and value climbs
                    // from lastValue to currValue; going from 10 to 20, at timer 1.25 the bar
                    // shows 15.
                    value = Mathf.Lerp(maxValue, minValue, timer / 2.5f);
                    yield return 1;
                }
                AudioManager.StopLoop(loopSFX);

                // Once this is stored, a second card for the same achievement animates from
                // currValue to currValue, so its bar stays still.
                AchievementsManager.Instance.UpdateLastValue(currItem.achievement, maxValue);
                currItem.achievement.shownAfterUpdated = true;

            } else {
                yield return new WaitForSeconds(2f);
            }

            if(currItem.achievement.achieved) {
                currItem.awardFrame.SetActive(true);
                currItem.awardFrame.GetComponent<CanvasGroup>().alpha = 0;
                
                LeanTween.alphaCanvas(currItem.awardFrame.GetComponent<CanvasGroup>(), 1, 0.3f);
                // Waits one frame at a time until a confirm press.
                while(true) {
                    pressStartLabel.SetActive(true);
                    if(ConfirmPressed()) {
                        break;
                    }
                    yield return 1;
                }
                
                pressStartLabel.SetActive(false);
            }

            if(idx + 1 >= achievementUIItems.Count) {
                pressStartLabel.SetActive(true);
                // Skipping one frame keeps the press that closed the award frame from also
                // reaching the exit check below, because button-down input is true only in the
                // frame it happens.
                yield return 1;
                while(true) {
                    // Left and right stop at the first and last card; each move fades the old card
                    // to 0.1 and the new one to full.
                    if(LeftPressed() && idx > 0) {
                        AudioManager.PlayUISound(UISound.RewardSwipe);
                        LeanTween.alphaCanvas(currItem.GetComponent<CanvasGroup>(), 0.1f, 0.4f);
                        idx -= 1;
                        ShowItem(idx);
                        currItem = achievementUIItems[idx];
                        LeanTween.alphaCanvas(currItem.GetComponent<CanvasGroup>(), 1, 0.4f);
                    } else if(RightPressed() && idx < achievementUIItems.Count - 1) {
                        AudioManager.PlayUISound(UISound.RewardSwipe);
                        LeanTween.alphaCanvas(currItem.GetComponent<CanvasGroup>(), 0.1f, 0.4f);
                        idx += 1;
                        ShowItem(idx);
                        currItem = achievementUIItems[idx];
                        LeanTween.alphaCanvas(currItem.GetComponent<CanvasGroup>(), 1, 0.4f);
                    }

                    if(ConfirmPressed()) {
                        // The exit routine runs on LoopManager, so deactivating this UI on the
                        // next line does not stop it.
                        LoopManager.Instance.StartCoroutine(LoopManager.Instance.ExitToMainMenuRoutine(false));
                        UIManager.Instance.SetUIActive<AchievementsUpdateUI>(false);
                        yield break;
                    }
                    yield return 1;
                }
            } else {
                LeanTween.alphaCanvas(currItem.GetComponent<CanvasGroup>(), 0.1f, 0.4f);
                idx += 1;
                ShowItem(idx);
            }

            yield return 1;
        }
    }

    /// <summary>
    /// Slides the list so card idx sits in view: with initialPositionX 0 and offsetAmountPerUIItem
    /// -500, idx 2 moves the list to local x -1000.
    /// </summary>
    void ShowItem(int idx) {
        LeanTween.moveX(listParent.gameObject, initialPositionX + idx * offsetAmountPerUIItem, 0.3f).setMoveLocal();
    }

    /// <summary>
    /// Any local player's Interact or Start button, or the Return or Escape key, counts as confirm.
    /// </summary>
    bool ConfirmPressed() {
        foreach(var c in MultiplayerManager.instance.localPlayerCharacters) {
            if(c.rewiredPlayer.GetButtonDown("Interact") || c.rewiredPlayer.GetButtonDown("Start")) return true;
        }

        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) return true;
        return false;
    }

    bool LeftPressed() {
        foreach(var c in MultiplayerManager.instance.localPlayerCharacters) if(c.rewiredPlayer.GetButtonDown("NavigateLeft")) return true;
        return false;
    }
    
    bool RightPressed() {
        foreach(var c in MultiplayerManager.instance.localPlayerCharacters) if(c.rewiredPlayer.GetButtonDown("NavigateRight")) return true;
        return false;
    }
}
