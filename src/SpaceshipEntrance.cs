using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Entrance in the outer hull; doorPos1 and doorPos2 mark the two ends of the doorway by x.
/// </summary>
public class SpaceshipEntrance
{
    public Vector2 doorPos1; // Lower x position
    public Vector2 doorPos2; // Higher x position
    public SpaceshipNode room; // Belongs to this room

    public bool wideSpaceInFront; // if there is space to build another wall perpendicular to the one containing the door.
    public List<Vector2> externalWall; // Coordinates defining the wall around the door
}
