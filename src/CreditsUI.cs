/*
 * Scrolls the credits text upward over a fixed time while gameplay music plays, then returns to
 * the main menu either when that time runs out or when Cancel is held for one second.
 */
using UnityEngine;
using Rewired;

public class CreditsUI : MonoBehaviour
{
    public Transform scrollable;

    float time = 100f;
    void OnEnable()
    {
        // Pausing first stops any scroll left over from an earlier showing before the position is
        // reset.
        LeanTween.pause(scrollable.gameObject);
        scrollable.localPosition = new Vector3(-250, -318, 0);

        LeanTween.move(scrollable.gameObject, new Vector3(-250, 1950, 0), time).setMoveLocal();


        AudioManager.StopMusic();
        Invoke("PlayMusic", 0.1f);

        Invoke("Close", time);

    }

    void Update()
    {
        // Keeps the main menu hidden every frame while the credits are shown.
        if (MainMenu.Instance.gameObject.activeSelf)
        {
            MainMenu.Instance.gameObject.SetActive(false);
        }

        if (CloseHeld())
        {
            Close();
        }
    }

    bool CloseHeld()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (player.GetButtonTimedPress("Cancel", 1f))
            {
                AudioManager.PlayUISound(UISound.Return);
                return true;
            }
        }

        return false;
    }

    void PlayMusic()
    {
        AudioManager.StopLoop(-1);

        AudioManager.ChangeSnapshot(AudioSnapshot.Gameplay);
        AudioManager.StartMusic("event:/01_Music/Gameplay");

        AudioManager.SetMusicParameter("Exterior", 0);
        AudioManager.SetMusicParameter("Progression", 5);
        AudioManager.SetMusicParameter("Tension Level", 1);
    }

    /// <summary>
    /// Restores the main menu music and snapshot and shows the menu again.
    /// </summary>
    void Close()
    {
        AudioManager.ChangeSnapshot(AudioSnapshot.MainMenu);
        AudioManager.StartMusic("event:/01_Music/Main Menu");
        MainMenu.Instance.gameObject.SetActive(true);

        gameObject.SetActive(false);
    }

}
