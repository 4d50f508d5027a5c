using UnityEngine;

/// <summary>
/// Remembers only the latest player to enter.
/// </summary>
public class DoorTrigger : MonoBehaviour
{
    [SerializeField] private Transform playerInteractPosition;

    private Character nearbyPlayer;

    public Transform PlayerInteractPosition { get { return playerInteractPosition; } }
    public Character NearbyPlayer { get { return nearbyPlayer; } }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponent<Character>();

            // A second player entering replaces the first. If that player leaves first,
            // nearbyPlayer becomes null while the first is still inside.
            nearbyPlayer = player;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponent<Character>();

            // Unity's bool test also treats a destroyed Character as absent.
            if (nearbyPlayer && nearbyPlayer == player)
                nearbyPlayer = null;
        }
    }
}
