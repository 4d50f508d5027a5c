/*
 * Shows or hides every child of this object as one group and keeps that flag in step over Photon.
 * The owner writes the flag on each serialization, and other clients call Show only when the
 * received value differs from the one they last applied.
 */
using Photon.Pun;
using UnityEngine;

public class RoomGoo : MonoBehaviourPun, IPunObservable
{
    private bool gooActive = false;

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }
    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }
    public void Show(bool status)
    {
        gooActive = status;

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(status);
        }
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if(stream.IsWriting)
        {
            stream.SendNext(gooActive);
        }
        else
        {
            bool recievedState = (bool)stream.ReceiveNext();
            if (recievedState != gooActive)
            {
                Show(recievedState);
            }
        }
    }
}
