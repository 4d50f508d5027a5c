/*
 * Drives the in-game pause menu. Opening it switches the audio snapshot, fills in the weekly
 * challenge text, shows Restart only to the master client, focuses a button and grabs a screenshot
 * at the end of the frame. Each frame, Cancel from any Rewired player first closes an open
 * confirmation dialog, and otherwise resumes the game. Restart, exit-to-menu and quit each go
 * through a confirmation dialog kept in dialogWindowOpen, and every Cancel button clears that
 * field. Restart, which only the master client can start, fades out, stores a new seed on the
 * room, sends a Restart RPC to all players and loads the "Empty" scene.
 */
using System;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameDevWare.Serialization;

public class PauseUI : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and overwritten each time the menu opens.
    /// </summary>
    public static Texture2D screenshot;

    public GameObject restartBtn;
    public GameObject eventSystemObject;
    public GameObject challengesObject;
    public TextMeshProUGUI challengeBalloonText;
    public TextMeshProUGUI challengeBalloonTitle;
    public Button defaultButton;
    public Button bugReportButton;
    /// <summary>
    /// Not null while a confirmation dialog is open, which makes Cancel close the dialog instead of
    /// the menu.
    /// </summary>
    DialogWindow dialogWindowOpen;

    void Awake()
    {
        challengesObject.SetActive(ChallengeManager.Instance.isOn);
        StartCoroutine(CreateHoverAudio());
    }

    /// <summary>
    /// Adds hover and select sounds and a submit click to each Button. GetComponentsInChildren
    /// without true skips inactive buttons. The coroutine yields one frame after adding each
    /// EventTrigger, before filling in its entries.
    /// </summary>
    private IEnumerator CreateHoverAudio() {
        foreach (Button button in GetComponentsInChildren<Button>())
        {
            EventTrigger trigger = button.gameObject.AddComponent<EventTrigger>();

            yield return 1;
            List<EventTriggerType> entries = new List<EventTriggerType>{
                EventTriggerType.PointerEnter,
                EventTriggerType.Select
            };

            foreach (EventTriggerType eventID in entries)
            {
                EventTrigger.Entry entry = new EventTrigger.Entry
                {
                    eventID = eventID
                };
                entry.callback.AddListener((data) => { AudioManager.PlayUISound(UISound.HoverOver); });
                trigger.triggers.Add(entry);
            }
            
            EventTrigger.Entry submitEntry = new EventTrigger.Entry
            {
                eventID = EventTriggerType.Submit
            };
            submitEntry.callback.AddListener((data) => { AudioManager.PlayUISound(UISound.StandardClick); });
            trigger.triggers.Add(submitEntry);
        }
    }
 
    void OnEnable()
    {
        AudioManager.ChangeSnapshot(AudioSnapshot.GameMenu);
        challengeBalloonText.text = ChallengeManager.Instance.GetWeeklyChallengeText();
        challengeBalloonTitle.text = ChallengeManager.Instance.GetWeeklyChallengeTitle();

        eventSystemObject.SetActive(true);
        // Restart is shown only to the master client, which matches the check inside RestartLevel.
        restartBtn.SetActive(PhotonNetwork.IsMasterClient);
        
        // This local is the first child Button, including inactive ones, and it shadows the
        // defaultButton field. The field, not this local, is what gets handed to
        // InitializeInputSettings below.
        Button defaultButton = GetComponentInChildren<Button>(true);
        defaultButton.Select();
        // Calling OnSelect as well as Select puts the button in its selected visual state straight
        // away.
        defaultButton.OnSelect(null);

        StartCoroutine(LateScreenshot());
        
        FindObjectOfType<InitializeInputSettings>().defaultButton = this.defaultButton;
    }

    void Update()
    {
        if (CancelPressed())
        {
            // With a dialog open, the first Cancel press closes it and a second press resumes the
            // game.
            if (dialogWindowOpen)
            {
                dialogWindowOpen.Close();
            }
            else
            {
                Resume();
            }
        }
    }

    public void Resume(){
        // Resume turns off the menu's event system, switches back to the gameplay snapshot and
        // unpauses the loop before hiding itself.
        eventSystemObject.SetActive(false);
        AudioManager.ChangeSnapshot(AudioSnapshot.Gameplay);
        LoopManager.Instance.PauseGame(false);
        gameObject.SetActive(false);
    }

    public void RestartLevel(){
        if(PhotonNetwork.IsMasterClient){
            string title = Localization.Instance.Get("UI-Dialog-RestartTitle");
            string description = Localization.Instance.Get("UI-Dialog-RestartDescription");
            var buttons = new List<DialogButton> { 
                new DialogButton{text = Localization.Instance.Get("UI-Dialog-RestartOKButton"), callback = RestartAction},
                new DialogButton{text = Localization.Instance.Get("UI-Dialog-CancelButton"), callback = () => { dialogWindowOpen = null; } }
            };
            dialogWindowOpen = DialogWindow.Open(title, description, buttons);
        }
    }

    public void RestartAction(){
        AchievementsManager.Instance.SaveJsonFile();
        StartCoroutine(RestartRoutine());
    }

    /// <summary>
    /// The 1-second wait gives the fade time to play. In challenge mode the stored challenge seed
    /// is reused so the run repeats. Otherwise a new seed is drawn from 1000000 to 9999998, since
    /// the int overload of Random.Range excludes its upper bound. The seed is set before the
    /// Restart RPC is sent to all players.
    /// </summary>
    private IEnumerator RestartRoutine(){
        ScreenFadeManager.Instance.AnimateFadeOut();

        yield return new WaitForSeconds(1f);
        
        Room room = PhotonNetwork.CurrentRoom;
        room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
            {"seed", ChallengeManager.Instance.isOn ? ChallengeManager.Instance.challengeSeed : UnityEngine.Random.Range(1000000, 9999999)}
        });

        LoopManager.Instance.photonView.RPC("Restart", RpcTarget.All, false);
        
        // NetworkConnect sets AutomaticallySyncScene to true, so this scene load is followed by
        // the other clients in the room.
        PhotonNetwork.LoadLevel("Empty");
    }

    public void OpenSettings(){
        // Opens the canvas loaded from Resources and hides the pause menu in its place.
        Instantiate(Resources.Load<GameObject>("UI/SettingsCanvas")).SetActive(true);
        gameObject.SetActive(false);
    }

    public void OpenBugReport(){
        Instantiate(Resources.Load<GameObject>("UI/BugReportCanvas")).SetActive(true);
        gameObject.SetActive(false);
    }

    public void ExitToMainMenu(){
        string title = Localization.Instance.Get("UI-Dialog-ExitToMenuTitle");
        string description = Localization.Instance.Get("UI-Dialog-ExitToMenuDescription");
        var buttons = new List<DialogButton> { 
            new DialogButton{text = Localization.Instance.Get("UI-Dialog-ExitButton"), callback = ExitToMainMenuAction},
            new DialogButton{text = Localization.Instance.Get("UI-Dialog-CancelButton"), callback = () => { dialogWindowOpen = null; } }
        };
        dialogWindowOpen = DialogWindow.Open(title, description, buttons);
    }

    public void ExitToMainMenuAction()
    {
        // Achievements are saved before the exit routine starts, as they are in RestartAction.
        AchievementsManager.Instance.SaveJsonFile();
        StartCoroutine(LoopManager.Instance.ExitToMainMenuRoutine(false));
    }

    public void ExitApplication(){
        string title = Localization.Instance.Get("UI-Dialog-ExitGameTitle");
        string description = Localization.Instance.Get("UI-Dialog-ExitGameDescription");
        var buttons = new List<DialogButton> { 
            new DialogButton{text = Localization.Instance.Get("UI-Dialog-ExitButton"), callback = () => Application.Quit()},
            new DialogButton{text = Localization.Instance.Get("UI-Dialog-CancelButton"), callback = () => { dialogWindowOpen = null; } }
        };
        dialogWindowOpen = DialogWindow.Open(title, description, buttons);
    }

    /// <summary>
    /// Checks every Rewired player and returns at the first one that pressed Cancel this frame. The
    /// return sound therefore plays at most once per call.
    /// </summary>
    private bool CancelPressed(){
        foreach(Rewired.Player rPlayer in Rewired.ReInput.players.Players){
            if (rPlayer.GetButtonDown("Cancel")){
                AudioManager.PlayUISound(UISound.Return);
                return true;
            }
        }        

        return false;
    }

    private IEnumerator LateScreenshot(){
        // Waiting for the end of the frame means the frame has finished rendering, so ReadPixels
        // copies the whole screen into a screen-sized texture.
        yield return new WaitForEndOfFrame();
        screenshot = new Texture2D(Screen.width, Screen.height);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();
    }
}
