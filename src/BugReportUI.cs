/*
 * The bug report panel moves through four states (input, sending, sent and error) by switching
 * containers and buttons on and off. On enable it records the two fields' starting texts and fills
 * in version, platform, time, level seed and a screenshot preview. Update allows Send only once
 * both fields are non-blank and changed. OnSend starts a coroutine that posts a form with the
 * message, screenshot, log, build and challenge info, shows upload progress, and ends in the sent
 * or error state. Cancel stops that coroutine and closes the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using SelvoVik.OutOfSpace.UI;

public class BugReportUI : MonoBehaviour
{
	public GameObject inputValuesContainer;
	public GameObject sendingContainer;
	public GameObject sentContainer;
	public GameObject errorContainer;
	
	public Button sendButton;
	public Button cancelButton;
	public Button closeButton;
	public InputField bugDescriptionInput;
	public InputField emailInput;
	public TextMeshProUGUI gameVersionLabel;
	public TextMeshProUGUI platformLabel;
	public TextMeshProUGUI timestampLabel;
	public TextMeshProUGUI seedLabel;
	public TextMeshProUGUI progressLabel;
	public TextMeshProUGUI errorLabel;

	public Image screenshotImage;
	public string reportUrl = "http://bugreports.example/bugreport-oos.php";

	private BuildVersion buildVersion;
	private string initialTextBug;
	private string initialTextEmail;
	
	void OnEnable()
	{
		// Whatever the fields hold on enable counts as unedited, so Send stays off until both
		// differ from it.
		initialTextBug = bugDescriptionInput.text;
		initialTextEmail = emailInput.text;

		ShowInputValues();
	}

	private void ShowInputValues()
	{
		inputValuesContainer.SetActive(true);
		sendingContainer.SetActive(false);
		sentContainer.SetActive(false);
		errorContainer.SetActive(false);

		sendButton.gameObject.SetActive(true);
		sendButton.interactable = false;
		cancelButton.gameObject.SetActive(true);
		closeButton.gameObject.SetActive(false);

		// SendReportRoutine reuses this loaded asset, so this method must run before a send.
		buildVersion = Resources.Load<BuildVersion>("BuildVersion");

		gameVersionLabel.text = "Game Version: ALPHA v" + buildVersion.GetVersion();
		platformLabel.text = "Platform: " + Application.platform.ToString();
		timestampLabel.text = "Timestamp: " + DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString();
		// Written as rooms-seed, for example 12-345.
		seedLabel.text = "Level Seed: " + Spaceship.Instance.generator.numberOfRooms + "-" + Spaceship.Instance.generator.seed;
		Texture2D t2 = Singleton<LoopManager>.Instance.screenshot;
		// The sprite covers the whole texture with a centred pivot.
		screenshotImage.sprite = Sprite.Create(t2, new Rect(0, 0, t2.width, t2.height), new Vector2(0.5f, 0.5f));
	}

	private void ShowSending()
	{
		inputValuesContainer.SetActive(false);
		sendingContainer.SetActive(true);
		sentContainer.SetActive(false);
		errorContainer.SetActive(false);

		sendButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(true);
		closeButton.gameObject.SetActive(false);

		progressLabel.text = "0.0%";
	}

	private void ShowSent()
	{
		inputValuesContainer.SetActive(false);
		sendingContainer.SetActive(false);
		sentContainer.SetActive(true);
		errorContainer.SetActive(false);

		sendButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		closeButton.gameObject.SetActive(true);
	}

	
	private void ShowError()
	{
		inputValuesContainer.SetActive(false);
		sendingContainer.SetActive(false);
		sentContainer.SetActive(false);
		errorContainer.SetActive(true);

		sendButton.gameObject.SetActive(false);
		cancelButton.gameObject.SetActive(false);
		closeButton.gameObject.SetActive(true);
	}

	void Update()
	{
		// Checked only while the input view is visible.
		if (inputValuesContainer.activeSelf == true)
		{
			sendButton.interactable = !String.IsNullOrWhiteSpace(emailInput.text) && !String.IsNullOrWhiteSpace(bugDescriptionInput.text) && emailInput.text != initialTextEmail && bugDescriptionInput.text != initialTextBug;
		}
	}

	public void OnSend()
	{
		ShowSending();
		StartCoroutine(SendReportRoutine());
	}

	public void OnCancel()
	{
		// Stops an upload in progress before the panel is destroyed.
		StopAllCoroutines();
		Close();
	}

	public void Close()
	{
		// Goes back to the pause menu when a UIManager exists.
		if(Singleton<UIManager>.SingletonInScene)
		{
			Singleton<UIManager>.Instance.SetUIActive<PauseUI>(true);
		}
		Destroy(gameObject);
	}

	private IEnumerator SendReportRoutine()
	{
		//create a new WWWForm for uploading our POST data
		WWWForm form = new WWWForm();
		form.AddField("email", emailInput.text);
		form.AddField("message", bugDescriptionInput.text);
		form.AddBinaryData("screenshot", Singleton<LoopManager>.Instance.screenshot.EncodeToPNG(), "screenShot.png", "image/png");
		form.AddField("playerlog", LogManager.output);
		form.AddField("platform", Application.platform.ToString());
		form.AddField("version", buildVersion.GetVersion());
		form.AddField("seed", Spaceship.Instance.generator.numberOfRooms + "-" + Spaceship.Instance.generator.seed);

		string challengeString = "weekly challenge: " + ChallengeManager.Instance.isOn;
		if(ChallengeManager.Instance.isOn)
		{
			for(int i = 0; i < ChallengeManager.Instance.challenges.Count; i++)
			{
				var challenge = ChallengeManager.Instance.challenges[i];
				// Numbering starts at 1, for example "\n - challenge 1: " followed by the name.
				challengeString += "\n - challenge " + (i + 1) + ": "  + challenge.name;
			}
		}
		form.AddField("weeklyChallenge", challengeString);
		
		// A local copy of the screenshot is saved in the persistent data path and replaced on each
		// send.
		System.IO.File.WriteAllBytes(Application.persistentDataPath + "/Last-BugReport-Sent.png", Singleton<LoopManager>.Instance.screenshot.EncodeToPNG());

		WWW w = new WWW(reportUrl, form);
		// Polled once a frame, with progress shown as a percentage.
		while (!w.isDone)
		{
			progressLabel.text = "Progress: " + w.uploadProgress.ToString("0.0%");
			yield return 1; //wait for the next frame
		}

		// A non-null error shows the error state with its message.
		if (w.error != null) //there are errors
		{
			ShowError();
			errorLabel.text = w.error;
		}
		else ShowSent();
	}
}
