using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room on the map.
/// </summary>
public class SpaceshipNode
{
    public Rect rect; // A rectangular area on the map which is this room.
    public List<SpaceshipPath> paths;
    public List<Cell> floorCells; // Cells in this list should spawn tiles. Cells in the rect margin but not in this list are air.
    public List<Cell> wallCells;

    // Tiles are children of these objects.
    public Transform transform;
    public Transform floorParent;
    public Transform wallParent;
    public Transform canvasFloor;
    public RoomStyleType styleType;
    public RoomStyle roomStyle;

    public bool isSpaceshipEntrance; // Used to determine if this room should spawn a door in the wall facing the outside of the ship
    public bool isCorridor;          // Used to determine if this room is a corridor

    public Cell generatorPos;         // Generator position, always in the room.

    /// <summary>
    /// Initialized at the field declaration, so it is also empty and never null after construction.
    /// </summary>
    public List<Cell> outletsPos = new List<Cell>();
    public List<WirePosition> outletWirePos;

    public List<SpaceshipEntrance> externalWalls; // outer wall in this room, forming the wall in the map edge
    public List<Cell> doors; // Cells for doors leading to other rooms
    public List<Vector2> corners; // Coordinates of corners of the room
    /// <summary>
    /// All lists start empty and not null, so callers can add straight away; generatorPos and the
    /// Transform fields stay unset until assigned.
    /// </summary>
    public SpaceshipNode(Rect rect)
    {
        this.paths = new List<SpaceshipPath>();
        this.floorCells = new List<Cell>();
        this.wallCells = new List<Cell>();
        this.outletWirePos = new List<WirePosition>();
        this.externalWalls = new List<SpaceshipEntrance>();
        this.doors = new List<Cell>();
        this.corners = new List<Vector2>();
        this.rect = rect;
    }

    /// <summary>
    /// Tests membership in floorCells only, so wall, door and margin cells inside rect return
    /// false. Relies on Cell equality; it is a linear search over floorCells on every call.
    /// </summary>
    public bool ContainsCell(int x, int y)
    {
        return this.floorCells.Contains(new Cell(x, y));
    }
}
