/*
 * Loading screen that reports network status while waiting to join a room, then loads the
 * configured scene. A coroutine polls StartScreenManager's status each frame and stops only when
 * it reads JoinedRoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingUI : MonoBehaviour
{
    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Text continueText;

    [SerializeField]
    private string sceneName;

    private void Start()
    {
        // Cleared so no placeholder text shows before the first status is read.
        continueText.text = string.Empty;

        LeanTween.alphaText(continueText.rectTransform, 1, 2).setLoopPingPong();
        StartCoroutine(WaitForJoinedRoom());
    }

    private IEnumerator WaitForJoinedRoom()
    {
        bool ready = false;
        while (!ready)
        {
            // Any status not listed here leaves the previous message in place.
            switch (Singleton<StartScreenManager>.Instance.networkStatus)
            {
                case NetworkStatus.FindingRoom:
                    continueText.text = "Looking for a new apartment...";
                    break;

                case NetworkStatus.JoinedFailed:
                    continueText.text = "No apartment available...";
                    break;

                case NetworkStatus.JoinningRoom:
                    continueText.text = "Apartment found. Delivering lease proposal...";
                    break;

                case NetworkStatus.CreatingRoom:
                    continueText.text = "Apartment found. Delivering lease proposal...";
                    break;

                case NetworkStatus.JoinedRoom:
                    continueText.text = "Lease proposal acepted! Arriving at destination.";
                    ready = true;
                    break;
            }

            // Yielding a non-special value waits one frame before the status is read again.
            yield return 1;
        }

        SceneManager.LoadSceneAsync(sceneName);

        // Once the scene load has started, the soundtrack bus events are stopped with their
        // fade-out allowed.
        FMOD.Studio.Bus uiBus = FMODUnity.RuntimeManager.GetBus("bus:/01_Soundtrack");
        uiBus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOW_FADEOUT);
    }
}
