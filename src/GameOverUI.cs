/*
 * Game-over screen that fades in its background and then waits for any controller button or for
 * Return or Escape. A press shows the achievements update screen if any achievements changed, and
 * otherwise returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameOverUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI continueText;

    [SerializeField]
    private Image background;

    private bool waitingForInput;

    private IEnumerator Start()
    {
        waitingForInput = false;

        LeanTween.alpha(background.rectTransform, 1, 1);

        // Input is accepted only after the one-second background fade has finished.
        yield return new WaitForSeconds(1);

        LeanTween.alphaText(continueText.rectTransform, 0.1f, 2).setLoopPingPong();
        waitingForInput = true;
    }

    private void Update()
    {
        if (waitingForInput && StartPressed())
        {
            // The achievements screen takes over and this object is disabled, so its Update stops
            // running.
            if (Singleton<AchievementsManager>.Instance.GetUpdatedAchievements().Count > 0)
            {
                Singleton<SelvoVik.OutOfSpace.UI.UIManager>.Instance.SetUIActive<AchievementsUpdateUI>(true);
                gameObject.SetActive(false);
            }
            else
            {
                // Cleared first so the exit routine starts only once.
                waitingForInput = false;
                StartCoroutine(Singleton<LoopManager>.Instance.ExitToMainMenuRoutine(true));
            }           
        }
    }

    private bool StartPressed()
    {
        if (Rewired.ReInput.controllers.GetAnyButtonDown())
        {
            return true;
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
        {
            return true;
        }

        return false;
    }
}
