using UnityEngine;

public class SpaceshipPath
{
    public Vector2 doorPos; // using bot doorPos for normal doors and doubleDoorPos for doors with space on both sides
    public SpaceshipNode nextRoom;
    public SpaceshipNode fromRoom;
    // if there is space on both sides of the door
    public bool doubleDoor;
    public Vector2 doubleDoorPos;
    public bool tubeDoor;
    public Vector2 tubeDoorPos;
    public bool tubeDoubleDoor;
    public Vector2 tubeDoubleDoorPos;

    /// <summary>
    /// Only the basic door fields are set here; the double and tube door flags start false and
    /// their positions at zero until set.
    /// </summary>
    public SpaceshipPath(Vector2 door, SpaceshipNode fromRoom, SpaceshipNode nextRoom)
    {
        this.doorPos = door;
        this.nextRoom = nextRoom;
        this.fromRoom = fromRoom;
    }
}
