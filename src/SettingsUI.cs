/*
 * Runs a settings screen. Each time the screen is enabled it reads the current display, quality,
 * audio, language, network region, keyboard-owner and accessibility state into widgets, and keeps
 * those widgets in an ordered list. Update applies left and right stick input to the widget chosen
 * through OnSelectItem, handles cancel, and refreshes the ping label and the control-scheme panel.
 * Volume changes take effect immediately. The other settings are only applied and written to
 * PlayerPrefs in OnSaveAndCloseScreen, and cancel restores the volumes captured on enable. Both
 * exits go through Close, which reactivates the calling screen and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using TMPro;
public class SettingsUI : MonoBehaviour
{
	public CarouselUI windowModeCarousel;
	public CarouselUI resolutionCarousel;
	public CarouselUI qualityCarousel;
	public CarouselUI vsyncCarousel;
	public CarouselUI targetFrameRateCarousel;
	public SliderUI masterVolumeSlider;
	public SliderUI musicVolumeSlider;
	public SliderUI sfxVolumeSlider;
	public CarouselUI languageCarousel;
	public CarouselUI regionCarousel;
	public CarouselUI keyboardPlayerCarousel;
	public Toggle rumbleToggle;
	public CarouselUI accessibilityModeCarousel;
	public GameObject controlScheme;
	public TextMeshProUGUI regionPing;
	/// <summary>
	/// Holds the widgets in the order OnEnable adds them. Update indexes this list with currItem
	/// and ignores any index outside it.
	/// </summary>
	private List<LeftRightUI> items;
	private int currItem;
	/// <summary>
	/// These are captured in OnEnable so that OnCloseScreenWithCancel can undo the live volume
	/// previews.
	/// </summary>
	private float oldMasterVolume;
	private float oldMusicVolume;
	private float oldSfxVolume;
	/// <summary>
	/// These edge flags make a held stick step a widget once per push rather than once per frame.
	/// </summary>
	private bool inputWasRight = false;
	private bool inputWasLeft = false;
	private float timer;
	private void Awake()
	{
		StartCoroutine(CreateHoverAudio());
	}
	private void OnEnable()
	{
		// The list is rebuilt on every enable so that re-enabling the screen doesn't add the
		// widgets twice.
		items = new List<LeftRightUI>();
		this.windowModeCarousel.Initialize((!Screen.fullScreen) ? "WINDOWED" : "FULLSCREEN", new List<string>
		{
			"FULLSCREEN",
			"WINDOWED"
		});
		this.windowModeCarousel.OnChangeCallback = OnChangeWindowMode;
		this.items.Add(this.windowModeCarousel);
		// Labels use the form "1920 x 1080 - 60Hz". OnSaveAndCloseScreen parses exactly this
		// shape, so the format and the parser must change together.
		string text = string.Concat(new object[]
		{
			Screen.currentResolution.width,
			" x ",
			Screen.currentResolution.height,
			" - ",
			Screen.currentResolution.refreshRate,
			"Hz"
		});
		List<string> list = new List<string>();
		Resolution[] resolutions = Screen.resolutions;
		foreach (Resolution resolution in resolutions)
		{
			list.Add(string.Concat(new object[]
			{
				resolution.width,
				" x ",
				resolution.height,
				" - ",
				resolution.refreshRate,
				"Hz"
			}));
		}
		// The current mode is added when Screen.resolutions lacks it, so the initial value is
		// always one of the options.
		if (!list.Contains(text))
		{
			list.Add(text);
		}
		resolutionCarousel.Initialize(text, list);
		resolutionCarousel.OnChangeCallback = OnChangeResolution;
		// A saved resolution overrides the live one. A missing or empty pref is seeded with the
		// current resolution.
		string @string = PlayerPrefs.GetString("CurrentResolution", null);
		rumbleToggle.isOn = (PlayerPrefs.GetInt("rumble", 1) > 0);
		if (string.IsNullOrEmpty(@string))
		{
			PlayerPrefs.SetString("CurrentResolution", text);
			resolutionCarousel.SetValue(text);
		}
		else
		{
			resolutionCarousel.SetValue(@string);
		}
		this.items.Add(this.resolutionCarousel);
		// The options follow QualitySettings.names in order, so the carousel position equals the
		// quality level used at save.
		qualityCarousel.Initialize(QualitySettings.names[QualitySettings.GetQualityLevel()], new List<string>(QualitySettings.names));
		qualityCarousel.OnChangeCallback = OnChangeGraphicsQuality;
		this.items.Add(this.qualityCarousel);
		// "True" is shown only when vSyncCount is exactly 1, and saving writes either 1 or 0.
		vsyncCarousel.Initialize((QualitySettings.vSyncCount != 1) ? "False" : "True", new List<string>
		{
			"False",
			"True"
		});
		vsyncCarousel.OnChangeCallback = OnChangeVsync;
		items.Add(vsyncCarousel);
		targetFrameRateCarousel.Initialize((PlayerPrefs.GetInt("targetFrameRate", Application.targetFrameRate) != -1) ? Application.targetFrameRate.ToString() : "UNLIMITED", new List<string>
		{
			"30",
			"60",
			"144",
			"UNLIMITED"
		});
		targetFrameRateCarousel.OnChangeCallback = OnChangeTargetFrameRate;
		items.Add(targetFrameRateCarousel);
		// The master slider reads and writes the volume under the empty key.
		oldMasterVolume = AudioManager.GetVolume(string.Empty);
		masterVolumeSlider.Initialize(oldMasterVolume);
		masterVolumeSlider.OnChangeCallback = OnChangeMasterVolume;
		items.Add(masterVolumeSlider);
		oldMusicVolume = AudioManager.GetVolume("Music");
		musicVolumeSlider.Initialize(oldMusicVolume);
		musicVolumeSlider.OnChangeCallback = OnChangeMusicVolume;
		items.Add(musicVolumeSlider);
		oldSfxVolume = AudioManager.GetVolume("Sfx");
		sfxVolumeSlider.Initialize(oldSfxVolume);
		sfxVolumeSlider.OnChangeCallback = OnChangeSfxVolume;
		items.Add(sfxVolumeSlider);
		languageCarousel.Initialize(Localization.Instance.CurrentLanguage, Localization.Instance.GetAvailableLanguages());
		items.Add(languageCarousel);
		string text2 = string.Empty;
		// A missing region pref is seeded with "BEST" before the carousel reads it below.
		if (PlayerPrefs.HasKey("photonRegion"))
		{
			text2 = PlayerPrefs.GetString("photonRegion").ToUpper();
		}
		else
		{
			PlayerPrefs.SetString("photonRegion", "BEST");
		}
		string text3 = string.Empty;
		if (SteamManager.Initialized)
		{
			text3 = SteamApps.GetCurrentGameLanguage();
		}
		// When Steam reports a Chinese game language, the region is forced to CN and offered as
		// the only option. Otherwise six region keys are offered. The initial label is looked up
		// from the upper-cased stored key.
		if (text3.Contains("chinese"))
		{
			PlayerPrefs.SetString("photonRegion", "CN");
			regionCarousel.Initialize(Localization.Instance.Get("UI-Settings-Region-" + PlayerPrefs.GetString("photonRegion").ToUpper()), Localization.Instance.Get(new List<string>
			{
				"UI-Settings-Region-CN"
			}), new List<string>
			{
				"CN"
			});
		}
		else
		{
			regionCarousel.Initialize(Localization.Instance.Get("UI-Settings-Region-" + PlayerPrefs.GetString("photonRegion").ToUpper()), Localization.Instance.Get(new List<string>
			{
				"UI-Settings-Region-BEST",
				"UI-Settings-Region-ASIA",
				"UI-Settings-Region-CN",
				"UI-Settings-Region-EU",
				"UI-Settings-Region-SA",
				"UI-Settings-Region-US"
			}), new List<string>
			{
				"BEST",
				"Asia",
				"CN",
				"EU",
				"SA",
				"US"
			});
		}
		items.Add(regionCarousel);
		// The stored player index is 0-based and shown 1-based, so a stored 2 displays as "P3".
		int @int = PlayerPrefs.GetInt("keyboardPlayer", 0);
		keyboardPlayerCarousel.Initialize("P" + (@int + 1).ToString("0"), new List<string>
		{
			"P1",
			"P2",
			"P3",
			"P4"
		});
		keyboardPlayerCarousel.OnChangeCallback = OnChangeKeyboardPlayer;
		items.Add(keyboardPlayerCarousel);
		// In a scene whose name contains "Game", the accessibility carousel lists only its current
		// value, which locks it. OnSaveAndCloseScreen skips saving it in such scenes.
		bool flag = SceneManager.GetActiveScene().name.Contains("Game");
		bool flag2 = PlayerPrefs.GetInt("accessibilityMode", 0) == 0;
		string text4 = (!flag2) ? Localization.Instance.Get("UI-Settings-AccessibilityMode-Friendly") : Localization.Instance.Get("UI-Settings-AccessibilityMode-Default");
		accessibilityModeCarousel.Initialize(text4, (!flag) ? new List<string>
		{
			Localization.Instance.Get("UI-Settings-AccessibilityMode-Default"),
			Localization.Instance.Get("UI-Settings-AccessibilityMode-Friendly")
		} : new List<string>
		{
			text4
		});
		accessibilityModeCarousel.OnChangeCallback = OnChangeAccessibilityMode;
		items.Add(accessibilityModeCarousel);
	}
	private IEnumerator CreateHoverAudio()
	{
		// Passing true includes inactive children.
		Button[] buttons = GetComponentsInChildren<Button>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			Button button = buttons[i];
			if ((bool)button)
			{
				EventTrigger eventTrigger = button.gameObject.AddComponent<EventTrigger>();
				// Waits one frame after adding each button's EventTrigger before registering that
				// trigger's entries.
				yield return 1;
				List<EventTriggerType> entries = new List<EventTriggerType>
				{
					EventTriggerType.PointerEnter,
					EventTriggerType.Select
				};
				foreach (EventTriggerType eventType in entries)
				{
					EventTrigger.Entry entry = new EventTrigger.Entry();
					entry.eventID = eventType;
					entry.callback.AddListener(delegate
					{
						AudioManager.PlayUISound(UISound.HoverOver);
						// Buttons whose name contains "Arrow" play the hover sound but are not
						// selected.
						if ((bool)EventSystem.current && !button.gameObject.name.Contains("Arrow"))
						{
							button.Select();
							button.OnSelect(null);
						}
					});
					eventTrigger.triggers.Add(entry);
				}
				EventTrigger.Entry submitEntry = new EventTrigger.Entry();
				submitEntry.eventID = EventTriggerType.Submit;
				submitEntry.callback.AddListener(delegate
				{
					AudioManager.PlayUISound(UISound.StandardClick);
				});
				eventTrigger.triggers.Add(submitEntry);
			}
		}
	}
	private void Update()
	{
		// Left and right input are ignored until OnSelectItem sets an index inside the list.
		if (currItem >= 0 && currItem < items.Count)
		{
			if (AnyLeftButtonPressed())
			{
				items[currItem].InputLeft();
			}
			if (AnyRightButtonPressed())
			{
				items[currItem].InputRight();
			}
		}
		if (CancelPressed())
		{
			OnCloseScreenWithCancel();
		}
		// The ping lookup uses the lower-cased region key, so "EU" looks up "eu". With no entry
		// the label is cleared.
		if (NetworkConnect.pings.ContainsKey(regionCarousel.GetCurrentKey().ToLower()))
		{
			regionPing.text = "( " + NetworkConnect.pings[regionCarousel.GetCurrentKey().ToLower()] + " ms )";
		}
		else
		{
			regionPing.text = string.Empty;
		}
		// The control-scheme panel is shown only while at least one joystick is connected.
		if (ReInput.controllers.GetJoysticks().Length == 0)
		{
			controlScheme.SetActive(false);
		}
		else
		{
			controlScheme.SetActive(true);
		}
	}
	private bool CancelPressed()
	{
		// Plays the return sound itself and returns on the first player that pressed Cancel.
		IList<Player> players = ReInput.players.Players;
		foreach (Player player in players)
		{
			if (player.GetButtonDown("Cancel"))
			{
				AudioManager.PlayUISound(UISound.Return);
				return true;
			}
		}
		return false;
	}
	private bool AnyVerticalPressed()
	{
		IList<Player> players = ReInput.players.Players;
		foreach (Player player in players)
		{
			if (player.GetAxis("MoveVertical") > 0f || player.GetAxis("MoveVertical") < 0f)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Returns true only on the frame the combined left state turns on, where input from any player
	/// counts. For example, an axis held at -0.8 for three frames yields true, false, false. The
	/// axis must return above -0.5 before it fires again.
	/// </summary>
	private bool AnyLeftButtonPressed()
	{
		bool flag = false;
		IList<Player> players = ReInput.players.Players;
		foreach (Player player in players)
		{
			if (player.GetAxis("MoveHorizontal") < -0.5f)
			{
				flag = true;
			}
		}
		if (flag && !inputWasLeft)
		{
			inputWasLeft = true;
			return true;
		}
		if (!flag)
		{
			inputWasLeft = false;
		}
		return false;
	}
	/// <summary>
	/// This mirrors AnyLeftButtonPressed, using an axis above 0.5.
	/// </summary>
	private bool AnyRightButtonPressed()
	{
		bool flag = false;
		IList<Player> players = ReInput.players.Players;
		foreach (Player player in players)
		{
			if (player.GetAxis("MoveHorizontal") > 0.5f)
			{
				flag = true;
			}
		}
		if (flag && !inputWasRight)
		{
			inputWasRight = true;
			return true;
		}
		if (!flag)
		{
			inputWasRight = false;
		}
		return false;
	}
	private void OnChangeMasterVolume()
	{
		// The new level is applied at once so the user hears it. OnCloseScreenWithCancel can still
		// restore the value captured on enable.
		AudioManager.SetVolume(string.Empty, masterVolumeSlider.fillAmount);
		AudioManager.PlayUISound(UISound.CarrouselScroll);
	}
	private void OnChangeMusicVolume()
	{
		AudioManager.SetVolume("Music", musicVolumeSlider.fillAmount);
		AudioManager.PlayUISound(UISound.CarrouselScroll);
	}
	private void OnChangeSfxVolume()
	{
		AudioManager.SetVolume("Sfx", sfxVolumeSlider.fillAmount);
		AudioManager.PlayUISound(UISound.CarrouselScroll);
	}
	private void OnChangeAccessibilityMode()
	{
		// Choosing any option other than index 0 opens a confirmation dialog. Yes keeps the
		// choice, and Cancel resets the carousel to Default.
		if (accessibilityModeCarousel.GetCurrentIndex() != 0)
		{
			string title = Localization.Instance.Get("UI-Dialog-AccessibilityMode-Title");
			string text = Localization.Instance.Get("UI-Dialog-AccessibilityMode-Text");
			List<DialogButton> buttons = new List<DialogButton>
			{
				new DialogButton
				{
					text = Localization.Instance.Get("UI-Dialog-YesButton"),
					callback = delegate
					{
					}
				},
				new DialogButton
				{
					text = Localization.Instance.Get("UI-Dialog-CancelButton"),
					defaultBackBtn = true,
					callback = delegate
					{
						accessibilityModeCarousel.SetValue(Localization.Instance.Get("UI-Settings-AccessibilityMode-Default"));
					}
				}
			};
			DialogWindow.Open(title, text, buttons);
		}
	}
	private void OnChangeWindowMode()
	{
	}
	private void OnChangeResolution()
	{
	}
	private void OnChangeGraphicsQuality()
	{
	}
	private void OnChangeKeyboardPlayer()
	{
	}
	private void OnChangeVsync()
	{
	}
	private void OnChangeTargetFrameRate()
	{
	}
	public void OnSelectItem(int i)
	{
		// Any value outside the item list turns off left and right handling in Update.
		currItem = i;
	}
	public void OnCloseScreenWithCancel()
	{
		AudioManager.SetVolume(string.Empty, oldMasterVolume);
		AudioManager.SetVolume("Music", oldMusicVolume);
		AudioManager.SetVolume("Sfx", oldSfxVolume);
		Close();
	}
	public void OnSaveAndCloseScreen()
	{
		bool fullscreen = windowModeCarousel.GetCurrentValue() == "FULLSCREEN";
		// Parses the label back. For "1920 x 1080 - 60Hz", splitting on 'x' gives "1920 " and "
		// 1080 - 60Hz". Splitting the second part on '-' then gives height 1080 and, after
		// removing "Hz", a refresh rate of 60. A label of any other shape throws.
		string[] array = resolutionCarousel.GetCurrentValue().Split('x');
		int width = int.Parse(array[0].Replace(" ", string.Empty));
		array = array[1].Split('-');
		int height = int.Parse(array[0].Replace(" ", string.Empty));
		int refreshRate = int.Parse(array[1].Replace(" ", string.Empty).Replace("Hz", string.Empty));
		Screen.SetResolution(width, height, fullscreen, refreshRate);
		PlayerPrefs.SetString("CurrentResolution", resolutionCarousel.GetCurrentValue());
		// The carousel index lines up with QualitySettings.names, as set up in OnEnable.
		QualitySettings.SetQualityLevel(qualityCarousel.idx);
		QualitySettings.vSyncCount = ((!(vsyncCarousel.GetCurrentValue() == "True")) ? 0 : 1);
		PlayerPrefs.SetInt("vSync", QualitySettings.vSyncCount);
		string currentValue = targetFrameRateCarousel.GetCurrentValue();
		if (currentValue == "UNLIMITED")
		{
			Application.targetFrameRate = -1;
		}
		else
		{
			Application.targetFrameRate = int.Parse(currentValue);
		}
		// The pref stores the chosen rate, including -1 for unlimited, before the start-screen cap
		// below is applied.
		PlayerPrefs.SetInt("targetFrameRate", Application.targetFrameRate);
		// While the start screen is in the scene, rates above 60 and unlimited are capped at 60
		// for the running app only. The pref keeps the user's choice.
		if ((Application.targetFrameRate > 60 || Application.targetFrameRate == -1) && (bool)Singleton<StartScreenManager>.SingletonInScene)
		{
			Application.targetFrameRate = 60;
		}
		// "P3" yields the digit 3 and therefore index 2. The loop then gives keyboard and mouse to
		// exactly that player and removes them from the other three of the first four players.
		int num = int.Parse(keyboardPlayerCarousel.GetCurrentValue().Substring(1, 1)) - 1;
		for (int i = 0; i < 4; i++)
		{
			ReInput.players.Players[i].controllers.hasKeyboard = (i == num);
			ReInput.players.Players[i].controllers.hasMouse = (i == num);
		}
		PlayerPrefs.SetInt("keyboardPlayer", num);
		Localization.Instance.SetLanguage(languageCarousel.GetCurrentValue());
		// Stores the region key, such as "Asia", rather than the localized label.
		PlayerPrefs.SetString("photonRegion", regionCarousel.GetCurrentKey());
		PlayerPrefs.SetInt("rumble", rumbleToggle.isOn ? 1 : 0);
		// This matches the lock set up in OnEnable, so accessibility mode is never saved from a
		// scene named with "Game".
		if (!SceneManager.GetActiveScene().name.Contains("Game"))
		{
			PlayerPrefs.SetInt("accessibilityMode", (accessibilityModeCarousel.GetCurrentIndex() != 0) ? 1 : 0);
		}
		Close();
	}
	public void Close()
	{
		// The start screen takes precedence over the pause UI. The settings object is destroyed in
		// either case.
		if ((bool)StartScreenManager.SingletonInScene)
		{
			StartScreenManager.Instance.gameObject.SetActive(true);
		}
		else if ((bool)SelvoVik.OutOfSpace.UI.UIManager.SingletonInScene)
		{
			SelvoVik.OutOfSpace.UI.UIManager.Instance.SetUIActive<PauseUI>(true);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
	public void ToggleRumble()
	{
		// The flipped value is only written to PlayerPrefs by OnSaveAndCloseScreen.
		rumbleToggle.isOn = !rumbleToggle.isOn;
	}
}
