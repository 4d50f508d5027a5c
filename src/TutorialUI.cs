using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen shown while the ship is generated. When loading finishes, the master client dirties the
/// ship and starts the match on every client through LoopManager's Initialize RPC.
/// </summary>
public class TutorialUI : MonoBehaviour
{
    public Image loadingBar;

    private bool matchStarted;

    private void Update()
    {
        // Only the master generates the ship, so only it starts the match, once.
        if (!matchStarted && PhotonNetwork.IsMasterClient && Spaceship.Instance.loadingFinished)
        {
            matchStarted = true;
            Spaceship.Instance.RandomizeDirt();
            LoopManager.Instance.photonView.RPC("Initialize", RpcTarget.All);
        }

        if (loadingBar)
        {
            loadingBar.fillAmount = (float)Spaceship.Instance.loadingStage / Spaceship.Instance.loadingSteps;
        }
    }

    /// <summary>
    /// Run by LoopManager.Initialize on every client; closes the loading screen.
    /// </summary>
    public IEnumerator StartGame()
    {
        gameObject.SetActive(false);
        yield break;
    }
}
