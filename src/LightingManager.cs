using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Room lists for the lighting states; Start does nothing.
/// </summary>
public class LightingManager : MonoBehaviour
{
    [SerializeField]
    private List<LightingRoom> rooms = new List<LightingRoom>(); // Register rooms and their lights in order to toggle the lights

    private List<LightingRoom> disabledRooms = new List<LightingRoom>();
    private List<LightingRoom> emergencyRooms = new List<LightingRoom>();
    private List<LightingRoom> cautionRooms = new List<LightingRoom>();
    private List<LightingRoom> safeRooms = new List<LightingRoom>();

    private void Start()
    {
    }
}
