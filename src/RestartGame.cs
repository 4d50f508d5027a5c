using Photon.Pun;
using UnityEngine;

public class RestartGame : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        // Only the master loads the level; other clients follow through PUN scene sync, if
        // enabled.
        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.LoadLevel("1_Game");
        }
    }
}
