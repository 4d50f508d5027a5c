using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers the latest player to enter who is still inside.
/// </summary>
public class DoorTrigger : MonoBehaviour
{
    [SerializeField] private Transform playerInteractPosition;

    private Character nearbyPlayer;
    private readonly List<Character> playersInside = new List<Character>();

    public Transform PlayerInteractPosition { get { return playerInteractPosition; } }
    public Character NearbyPlayer { get { return nearbyPlayer; } }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponent<Character>();

            // A second player entering replaces the first. If that player leaves first,
            // the most recent player still inside takes over.
            if (player && !playersInside.Contains(player))
                playersInside.Add(player);
            nearbyPlayer = player;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponent<Character>();

            // Unity's bool test also treats a destroyed Character as absent.
            playersInside.Remove(player);
            playersInside.RemoveAll(p => !p);
            if (nearbyPlayer && nearbyPlayer == player)
                nearbyPlayer = playersInside.Count > 0 ? playersInside[playersInside.Count - 1] : null;
        }
    }
}
