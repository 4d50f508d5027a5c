/*
 * Fills the community panel: it shows the build version, polls a stream-status endpoint every ten
 * seconds to switch the live label, and downloads three update texts into labels. The link buttons
 * open external pages unless FriendInviteListener is keeping the previous room.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using TMPro;

public class CommunityUI : MonoBehaviour {

    public GameObject patchNotesUI;
    public TextMeshProUGUI updateTitle;
    public TextMeshProUGUI updateText;
    public TextMeshProUGUI updateNext;
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI liveStatusText;
    private bool isStreamLive = false;
    public string streamStatusUrl = "https://api.twitch.tv/kraken/streams/examplestudio?client_id=YOUR_TWITCH_CLIENT_ID";
    public string updatesUrl = "http://updates.example/oos/";

    private void OnEnable()
    {
        BuildVersion buildVersion = Resources.Load<BuildVersion>("BuildVersion");
        versionText.text = "Version " + buildVersion.GetVersion();

        StartCoroutine(CheckStreamStatus());

        // Update 
        StartCoroutine(LoadUpdateText(updateTitle, updatesUrl + "update_title.txt"));
        StartCoroutine(LoadUpdateText(updateText, updatesUrl + "update_text.txt"));
        StartCoroutine(LoadUpdateText(updateNext, updatesUrl + "update_next.txt"));
    }

    IEnumerator CheckStreamStatus()
    {
        WWW www = new WWW(streamStatusUrl);
        while (!www.isDone) yield return 1;

        var N = SimpleJSON.JSON.Parse(www.text);
        // An unparsable reply, a missing stream node, or a node equal to "null" all count as not
        // live.
        if (N == null || N["stream"] == null || N["stream"].Equals("null"))
        {
            liveStatusText.SendMessage("UpdateKey", "UI-CommunityWindow-StreamIsNotLive");
        }
        else
        {
            isStreamLive = true;
            liveStatusText.SendMessage("UpdateKey", "UI-CommunityWindow-StreamIsLive");
        }

        // Keep Updating
        yield return new WaitForSeconds(10);
        // The coroutine restarts itself after ten seconds, which keeps polling while the object
        // stays active.
        StartCoroutine(CheckStreamStatus());
    }

    IEnumerator LoadUpdateText(TextMeshProUGUI label, string url)
    {
        label.text = "Loading...";
        WWW www = new WWW(url);
        while (!www.isDone) yield return 1;
        // Converts the downloaded UTF-8 text to ASCII with an empty replacement fallback, so any
        // non-ASCII character is dropped, e.g. "café" becomes "caf".
        string s = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(System.String.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(www.text)));
        label.text = s;
    }

    public void OpenPatchNotes()
    {
        // Each link button does nothing while the previous room is being kept.
        if (Singleton<FriendInviteListener>.Instance.keepPreviousRoom) { return;  }
        Application.OpenURL("http://bit.ly/outofspacepatchnotes");
    }

    public void OpenLiveStreaming()
    {
        if (Singleton<FriendInviteListener>.Instance.keepPreviousRoom) { return;  }
        Application.OpenURL("http://twitch.com/examplestudio");
    }

    public void OpenDiscordServer()
    {
        if (Singleton<FriendInviteListener>.Instance.keepPreviousRoom) { return;  }
        Application.OpenURL("http://discord.gg/examplestudio");
    }
}
