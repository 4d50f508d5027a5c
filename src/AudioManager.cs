using FMOD;
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static, so all state lasts for the whole run. Bus volumes persist in PlayerPrefs as
/// "AudioVolume-" + bus name.
/// </summary>
public static class AudioManager
{
    #region Constants
    /// <summary>
    /// Bus paths are Path + name, e.g. "bus:/Music". An empty name gives "bus:/", the master bus.
    /// </summary>
    public const string Path = "bus:/";
    public const string MasterBusPath = "Master Bus";
    public const string MusicBusPath = "Music";
    public const string SfxBusPath = "Sfx";

    public const string MusicParameterVariation = "Variation";

    public const string UIStandardClickPath = "event:/02_UI/01_General_UI/standard_click";
    public const string UITransitionForwardPath = "event:/02_UI/02_Main_Menu/transition_forward";
    public const string UITransitionReversePath = "event:/02_UI/02_Main_Menu/transition_reverse";
    public const string UIScrollPath = "event:/02_UI/02_Main_Menu/scroll";
    public const string UIHoverOverPath = "event:/02_UI/02_Main_Menu/hover_over";
    public const string UICountdownPath = "event:/02_UI/02_Main_Menu/countdown";
    public const string UIReturnPath = "event:/02_UI/02_Main_Menu/return";
    public const string UIHeadScroll = "event:/02_UI/01_General_UI/head_scroll";
    public const string UIRewardStart = "event:/02_UI/01_General_UI/reward_start";
    public const string UIRewardSwipe = "event:/02_UI/01_General_UI/reward_swipe";

    public const string SnapshotGameMenu = "snapshot:/Game Menu";
    public const string SnapshotGameOver = "snapshot:/Game Over";
    public const string SnapshotGameplay = "snapshot:/Gameplay";
    public const string SnapshotLoading = "snapshot:/Loading";
    public const string SnapshotMainMenu = "snapshot:/Main Menu";
    #endregion

    #region Public Variables
    /// <summary>
    /// [Read-Only] The current music played by the AudioManager.
    /// </summary>
    public static EventInstance CurrentMusic;
    /// <summary>
    /// [Read-Only] The current snapshot active on the AudioManager.
    /// </summary>
    public static EventInstance CurrentSnapshot;
    #endregion

    /// <summary>
    /// Keyed by the id that PlayLoop returns. -1 never enters and means "all" in StopLoop.
    /// </summary>
    public static Dictionary<int, EventInstance> RunningEvents = new Dictionary<int, EventInstance>();

    /// <summary>
    /// A cache of the values last sent to the music. StartMusic does not clear it, so values carry
    /// over to the next track.
    /// </summary>
    public static Dictionary<string, float> MusicParameters = new Dictionary<string, float>();

    /// <summary>
    /// Range that SetMusicParameter clamps "Variation" to.
    /// </summary>
    public static readonly int MinVariation = 1;
    public static readonly int MaxVariation = 3;

    /// <summary>
    /// Makes LoadFromPlayerPrefs apply saved volumes only once per run.
    /// </summary>
    private static bool hasLoadedPlayerPrefs = false;

    #region Public Methods
    /// <summary>
    /// Gets the volume of a specified FMOD bus.
    /// </summary>
    /// <param name="busName">The FMOD bus name.</param>
    /// <returns>The volume of the requested bus.</returns>
    public static float GetVolume(string busName)
    {
        float volume = 0;
        float unusedFinalVolume = 0;
		// Here the master bus is addressed by an empty name, not by MasterBusPath.
		FMODUnity.RuntimeManager.GetBus(Path + busName).getVolume(out volume, out unusedFinalVolume);
        return volume;
    }

    /// <summary>
    /// Sets the volume of a specified FMOD bus.
    /// </summary>
    /// <param name="busName">The FMOD bus name.</param>
    /// <param name="value">The volume to set the specified bus to.</param>
    public static void SetVolume(string busName, float value)
    {
        // Every call persists the value, including the calls made while loading. The empty name is
        // stored as "AudioVolume-".
        PlayerPrefs.SetFloat("AudioVolume-" + busName, value);
		FMODUnity.RuntimeManager.GetBus(Path + busName).setVolume(value);
    }

    /// <summary>
    /// Mutes the volume of a specified FMOD bus.
    /// </summary>
    /// <param name="busName">The FMOD bus name.</param>
    /// <param name="mute">Mute or not the specified bus.</param>
    public static void MuteBus(string busName = MasterBusPath, bool mute = true)
    {
        // The master bus is "bus:/" itself, so its name is dropped.
        if (busName == MasterBusPath)
            busName = string.Empty;

		FMODUnity.RuntimeManager.GetBus(Path + busName).setMute(mute);
    }

    /// <summary>
    /// Starts an FMOD music event.
    /// </summary>
    /// <param name="eventRef">The path of the music event you want to play (e.g. "event:/Music/Game Music").</param>
    public static void StartMusic(string eventRef)
    {
        // Saved volumes must be applied before anything plays.
        LoadFromPlayerPrefs();

        // The old track fades out while the new one starts, so the two may overlap. An empty
        // eventRef only stops the music.
        StopMusic();
        if (!string.IsNullOrEmpty(eventRef))
        {
			CurrentMusic = RuntimeManager.CreateInstance(eventRef);
            // 3D attributes come from the main camera once, at start. Camera.main must exist.
            var camera = Camera.main.gameObject;
            CurrentMusic.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(camera));
            foreach (var musicParameter in MusicParameters)
                CurrentMusic.setParameterValue(musicParameter.Key, musicParameter.Value);
			CurrentMusic.start();
		}
    }

    /// <summary>
    /// Stops any current music.
    /// </summary>
    public static void StopMusic()
    {
        if (CurrentMusic.isValid())
            CurrentMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// Gets the value of the specified music parameter.
    /// </summary>
    /// <param name="parameter">The name of the parameter to get (e.g. "Variation").</param>
    /// <returns>The value of the specified parameter.</returns>
    public static float GetMusicParameter(string parameter)
    {
        // Read from the cache, not from FMOD. Returns 0 when no music is playing or the parameter
        // was never set.
        if (CurrentMusic.isValid() && MusicParameters.ContainsKey(parameter))
            return MusicParameters[parameter];

        return 0;
    }

    /// <summary>
    /// Sets the specified parameter to the specified value.
    /// This is only applicable if there is music playing.
    /// </summary>
    /// <param name="parameter">The path of the parameter on FMOD Studio's side.</param>
    /// <param name="value">The value to set the parameter to.</param>
    public static void SetMusicParameter(string parameter, float value)
    {
        if (CurrentMusic.isValid())
        {
            // Unchanged values skip the FMOD call. The check uses the unclamped input, so a second
            // Variation of 5 resends the stored 3.
            if (!MusicParameters.ContainsKey(parameter) || MusicParameters[parameter] != value)
            {
                if (parameter.Equals(MusicParameterVariation))
                    MusicParameters[parameter] = Mathf.Clamp(value, MinVariation, MaxVariation);
                else
                    MusicParameters[parameter] = value;
                CurrentMusic.setParameterValue(parameter, MusicParameters[parameter]);
            }
        }
    }

    /// <summary>
    /// Returns the next variation of music according to the max count of variations in the AudioManager.
    /// </summary>
    /// <returns>The next variation for the music.</returns>
    public static float GetNewMusicVariation()
    {
        // Throws KeyNotFoundException if Variation was never set. It wraps: 2 gives 3, and 3 gives
        // 1.
        float nextVariation = MusicParameters[MusicParameterVariation] + 1;
        if (nextVariation > MaxVariation)
        {
            return MinVariation;
        }
        return nextVariation;
    }

    /// <summary>
    /// Plays the UI sound effect corresponding to the UISound enum.
    /// </summary>
    /// <param name="uiSound">The UI sound effect to play.</param>
    public static void PlayUISound(UISound uiSound)
    {
        LoadFromPlayerPrefs();

        // Values without a case play nothing.
        switch (uiSound)
        {
            case UISound.StandardClick:
                RuntimeManager.PlayOneShot(UIStandardClickPath);
                break;

            case UISound.TransitionForward:
                RuntimeManager.PlayOneShot(UITransitionForwardPath);
                break;

            case UISound.TransitionReverse:
                RuntimeManager.PlayOneShot(UITransitionReversePath);
                break;

            case UISound.CarrouselScroll:
                RuntimeManager.PlayOneShot(UIScrollPath);
                break;

            case UISound.HoverOver:
                RuntimeManager.PlayOneShot(UIHoverOverPath);
                break;

            case UISound.Countdown:
                RuntimeManager.PlayOneShot(UICountdownPath);
                break;

            case UISound.Return:
                RuntimeManager.PlayOneShot(UIReturnPath);
                break;

            case UISound.HeadScroll:
                RuntimeManager.PlayOneShot(UIHeadScroll);
                break;

            case UISound.RewardStart:
                RuntimeManager.PlayOneShot(UIRewardStart);
                break;

            case UISound.RewardSwipe:
                RuntimeManager.PlayOneShot(UIRewardSwipe);
                break;
        }
    }

    /// <summary>
    /// Plays an FMOD one-shot event.
    /// </summary>
    /// <param name="eventRef">The one-shot event to play.</param>
    public static void PlayOneShot(string eventRef, Vector3 position)
    {
        LoadFromPlayerPrefs();

        if (!string.IsNullOrEmpty(eventRef))
        {
            RuntimeManager.PlayOneShot(eventRef, position);
        }
    }

    /// <summary>
    /// Plays an FMOD one-shot event.
    /// </summary>
    /// <param name="eventRef">The one-shot event to play.</param>
    public static void PlayOneShot(string eventRef)
    {
        LoadFromPlayerPrefs();

        if (!string.IsNullOrEmpty(eventRef))
        {
            RuntimeManager.PlayOneShot(eventRef);
        }
    }

    /// <summary>
    /// Plays an FMOD loop event with an attached GameObject.
    /// This was created for looping sound effects.
    /// </summary>
    /// <param name="eventRef">The path of the loop event to play.</param>
    /// <param name="transform">The transform to which the instance is attached.</param>
    /// <returns>The loop ID.</returns>
    public static int PlayLoop(string eventRef, Transform transform)
    {
        LoadFromPlayerPrefs();

        if (!string.IsNullOrEmpty(eventRef))
        {
			EventInstance eventInstance = RuntimeManager.CreateInstance(eventRef);
			// The Rigidbody may be null. Either way, the instance follows the transform.
			FMODUnity.RuntimeManager.AttachInstanceToGameObject(eventInstance, transform, transform.GetComponent<Rigidbody>());
            eventInstance.start();
            int id = eventInstance.GetHashCode();
            // Add throws ArgumentException if this id is already a key.
            RunningEvents.Add(id, eventInstance);
            return id;
        }
        else
        {
            // Callers must not pass this id to StopLoop, since -1 stops every loop.
            return -1;
        }
    }

    /// <summary>
    /// Plays an FMOD loop event.
    /// This was created for looping sound effects.
    /// </summary>
    /// <param name="eventRef">The path of the loop event to play.</param>
    /// <returns>The loop ID.</returns>
    public static int PlayLoop(string eventRef)
    {
        LoadFromPlayerPrefs();

        if (!string.IsNullOrEmpty(eventRef))
        {
			EventInstance eventInstance = RuntimeManager.CreateInstance(eventRef);
            eventInstance.start();
            int id = eventInstance.GetHashCode();
            RunningEvents.Add(id, eventInstance);
            return id;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Stops the event loop with the specific ID, or all events.
    /// </summary>
    /// <param name="eventId">The loop ID to stop.</param>
    public static void StopLoop(int eventId = -1)
    {
        // -1 fades out and forgets every running loop.
        if (eventId == -1)
        {
            foreach (var runningEvent in RunningEvents)
            {
                runningEvent.Value.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                runningEvent.Value.release();
            }
            RunningEvents.Clear();
        }
        else if (RunningEvents.ContainsKey(eventId))
        {
            // Only a valid instance is stopped and removed from the dictionary.
            if (RunningEvents[eventId].isValid())
            {
                RunningEvents[eventId].stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                RunningEvents[eventId].release();
                RunningEvents.Remove(eventId);
            }
        }

    }
    #endregion

    #region UI Behaviour
    /// <summary>
    /// Loads the audio bus settings from the player prefs.
    /// </summary>
    public static void LoadFromPlayerPrefs()
    {
        if (!hasLoadedPlayerPrefs)
        {
            // Each bus defaults to 0.7. The empty name is the master bus, and SetVolume writes
            // each value back to PlayerPrefs.
            SetVolume(string.Empty, PlayerPrefs.GetFloat("AudioVolume-", 0.7f));
            SetVolume(MusicBusPath, PlayerPrefs.GetFloat("AudioVolume-" + MusicBusPath, 0.7f));
            SetVolume(SfxBusPath, PlayerPrefs.GetFloat("AudioVolume-" + SfxBusPath, 0.7f));
            // Set after loading, so the load runs once, on the first audio call of the run.
            hasLoadedPlayerPrefs = true;
        }
    }
    #endregion

    #region Snapshots
    /// <summary>
    /// Changes the currently playing snapshot and stops the existing one if any.
    /// </summary>
    /// <param name="snapshot">The snapshot to change to.</param>
    public static void ChangeSnapshot(AudioSnapshot snapshot)
    {
        if (CurrentSnapshot.isValid())
        {
            // The old snapshot fades out while the new one starts.
            CurrentSnapshot.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        switch (snapshot)
        {
            case AudioSnapshot.GameMenu:
				CurrentSnapshot = RuntimeManager.CreateInstance(SnapshotGameMenu);
                break;
            case AudioSnapshot.GameOver:
				CurrentSnapshot = RuntimeManager.CreateInstance(SnapshotGameOver);
                break;
            case AudioSnapshot.Gameplay:
				CurrentSnapshot = RuntimeManager.CreateInstance(SnapshotGameplay);
                break;
            case AudioSnapshot.Loading:
				CurrentSnapshot = RuntimeManager.CreateInstance(SnapshotLoading);
                break;
            case AudioSnapshot.MainMenu:
				CurrentSnapshot = RuntimeManager.CreateInstance(SnapshotMainMenu);
                break;
        }

        if (CurrentSnapshot.isValid())
        {
            // Positioned at the main camera, which must exist when this is called.
            var camera = Camera.main.gameObject;
            CurrentSnapshot.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(camera));
            CurrentSnapshot.start();
        }
    }
    #endregion
}
