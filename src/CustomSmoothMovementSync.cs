using Photon.Pun;
using UnityEngine;

/// <summary>
/// The owner streams its position and rotation; the other clients ease their copy toward the
/// last received pose instead of jumping to it.
/// </summary>
public class CustomSmoothMovementSync : MonoBehaviourPun, IPunObservable
{
    public float smoothing = 10f;

    private Vector3 targetPosition;
    private Quaternion targetRotation;

    private void Awake()
    {
        targetPosition = transform.position;
        targetRotation = transform.rotation;
    }

    private void Update()
    {
        if (photonView.IsMine)
        {
            return;
        }

        float t = Mathf.Clamp01(Time.deltaTime * smoothing);
        transform.position = Vector3.Lerp(transform.position, targetPosition, t);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, t);
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
        }
        else
        {
            targetPosition = (Vector3)stream.ReceiveNext();
            targetRotation = (Quaternion)stream.ReceiveNext();
        }
    }
}
