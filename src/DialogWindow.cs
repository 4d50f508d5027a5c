/*
 * Shows a modal message box with a title, text and a row of buttons, built from a list of
 * DialogButton entries. Open creates and fades in the window, wires each button to Close plus its
 * optional callback, links the buttons for left/right navigation and selects the first; Update
 * maps Cancel to the entry marked defaultBackBtn. Close is guarded by the closing flag, restores
 * the previous selection, disables the buttons and destroys the window after fading out.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

/// <summary>
/// Describes one dialog button; Open fills in the button field with the instance it creates.
/// </summary>
public class DialogButton
{
    public string text;
    public Button button;
    public UnityEngine.Events.UnityAction callback;
    public bool defaultBackBtn;
}

public class DialogWindow : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI text;

    public Transform buttonParent;
    public GameObject buttonPrefab;

    public CanvasGroup canvasGroup;

    GameObject lastSelectedUIObject;
    List<DialogButton> buttons;
    bool closing;

    //This function instantiates a new DialogWindow and then returns it.
    public static DialogWindow Open(string title, string text, List<DialogButton> dialogButtons)
    {
        DialogWindow window = Instantiate(Resources.Load<GameObject>("UI/DialogWindow")).GetComponent<DialogWindow>();
        DontDestroyOnLoad(window.gameObject);

        window.canvasGroup.alpha = 0f;

        LeanTween.alphaCanvas(window.canvasGroup, 1f, 0.3f);

        window.title.text = title;
        window.text.text = text;
        window.buttons = dialogButtons;

        foreach (DialogButton button in window.buttons)
        {
            Button btn = Instantiate(window.buttonPrefab, window.buttonParent).GetComponent<Button>();

            // Close is added before the callback, so the window starts closing before the callback
            // runs.
            btn.onClick.AddListener(window.Close);

            if (button.callback != null)
            {
                btn.onClick.AddListener(button.callback);
            }

            btn.GetComponentInChildren<TextMeshProUGUI>().text = button.text;

            button.button = btn;
        }

        int idx = 0;
        foreach (DialogButton button in window.buttons)
        {
            Navigation navi = button.button.navigation;
            // Explicit links chain the buttons in list order; the first has no left link and the
            // last no right link.
            navi.mode = Navigation.Mode.Explicit;

            if (idx > 0)
            {
                navi.selectOnLeft = window.buttons[idx - 1].button;
            }

            if (idx < window.buttons.Count-1)
            {
                navi.selectOnRight = window.buttons[idx + 1].button;
            }

            button.button.navigation = navi;
            idx++;
        }


        if(window.buttons.Count > 0)
        {
            window.lastSelectedUIObject = EventSystem.current.currentSelectedGameObject;
            //Select the first button
            window.buttons[0].button.Select();

            // Calling OnSelect directly makes the first button show its selected state at once.
            window.buttons[0].button.OnSelect(null);
        }


        // Layout groups stay off until ActivateButtons re-enables and rebuilds them one frame
        // later, after the new buttons exist.
        LayoutGroup[] layoutGroups = window.GetComponentsInChildren<LayoutGroup>();

        foreach (LayoutGroup layoutGroup in layoutGroups)
        {
            layoutGroup.enabled = false;
        }

        window.StartCoroutine(window.ActivateButtons());

        return window;
    }

    public IEnumerator ActivateButtons()
    {
        yield return 1;

        LayoutGroup[] layoutGroups = GetComponentsInChildren<LayoutGroup>(true);

        foreach (LayoutGroup layoutGroup in layoutGroups)
        {
            layoutGroup.enabled = true;
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
        }  
    }

    public void Update()
    {
        if (!closing && CancelPressed())
        {
            // Find takes the first entry marked defaultBackBtn; with none, Cancel just closes the
            // window.
            DialogButton defaultBtn = buttons.Find(obj => obj.defaultBackBtn);
            if (defaultBtn != null  && defaultBtn.callback != null)
            {
                defaultBtn.callback.Invoke();
            }

            Close();
        }
    }

    bool CancelPressed()
    {
        if (ReInput.players != null)
        {
            // Uses Players, not AllPlayers as the other screens do.
            foreach (var player in ReInput.players.Players)
            {
                if (player.GetButtonDown("Cancel"))
                {
                    AudioManager.PlayUISound(UISound.Return);
                    return true;
                }
            }
        }

        return false;
    }


    public void Close()
    {
        if (closing) return;
        closing = true;
        //Resume the UI object that was last selected before this window opened.
        if(lastSelectedUIObject != null)
        {
            EventSystem.current.SetSelectedGameObject(lastSelectedUIObject);
        }


        foreach (DialogButton button in buttons)
        {
            button.button.interactable = false;
        }


        // Destroy runs 0.5 s after the 0.3 s fade ends.
        LeanTween.alphaCanvas(canvasGroup, 0f, 0.3f).setOnComplete(() =>
        {
            Destroy(gameObject, 0.5f);
        });
    }
}
