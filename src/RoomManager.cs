/*
 * Tracks the ship's rooms and answers spatial questions about them: which room owns a dirt-grid
 * cell, which room is nearest, whether a cell is a wall or door, and how many door hops each room
 * is from a player. Cell-to-room lookups use a map that is built once, on the first
 * GetRoomThatContains call, from every room's dirtGrid keys. Each frame it also raises the
 * progression music parameter once enough rooms are powered, and RoomOpened tells listeners that
 * the walkable area changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// RoomManager is only on the masterclient so it can only be accessed there most of the time.
public class RoomManager : Singleton<RoomManager>
{
    public List<Color> emissiveFooterColors;

	private List<ShipRoom> rooms = new List<ShipRoom>();
	public List<ShipRoom> Rooms { get => rooms; set => rooms = value; }

    /// <summary>
    /// Counts only non-null rooms that have a roomCore; RoomOnCount also requires that core to be
    /// on.
    /// </summary>
    public int RoomCount => Rooms.FindAll(obj => obj != null && obj.roomCore != null).Count;

    public int RoomOnCount => Rooms.FindAll(obj => obj != null && obj.roomCore != null && obj.roomCore.isOn ).Count;

    public Dictionary<Cell, ShipRoom> cellsToRoomDict = new Dictionary<Cell, ShipRoom>(new Cell.CellComparer());

    public ShipRoom entranceRoom;

    public delegate void WalkableAreaChanged();
    public WalkableAreaChanged areaChangedCallback;

    /// <summary>
    /// Set once and never reset here, so cells or rooms added after the first lookup are not in
    /// cellsToRoomDict.
    /// </summary>
    private bool mapped = false;

    /// <summary>
    /// Per-cell cache for IsWallOrDoor. Entries are never removed, so a cell keeps its first
    /// answer.
    /// </summary>
    private Dictionary<Cell, bool> wallOrDoorCache = new Dictionary<Cell, bool>(new Cell.CellComparer());

    //used in conditions
    public ShipRoom lastOpened;

    private void Update()
    {
        CheckEnabledRooms();
    }

    public void RoomOpened(ShipRoom room)
    {
        lastOpened = room;

        if (areaChangedCallback != null && areaChangedCallback.GetInvocationList().Length > 0)
            areaChangedCallback.Invoke();
    }

    void CheckEnabledRooms()
    {
        int poweredRoomCount = 0;
        foreach (var room in rooms)
        {
            if (room != null && room.roomCore != null && room.roomCore.isOn)
            {
                poweredRoomCount++;
            }
        }

        // For example, with 10 rooms, 7 powered rooms pass (7 > 6.5) and 6 do not; the count of
        // the list includes any null entries. This only ever raises the parameter to 3 and never
        // lowers it.
        if (poweredRoomCount > (rooms.Count * 0.65f) && AudioManager.GetMusicParameter("Progression") < 3)
        {
            AudioManager.SetMusicParameter("Progression", 3);
        }
    }

    void MapGridCells()
    {
        if (!mapped)
        {
            mapped = true;

            foreach (var room in rooms)
                foreach (var pair in room.dirtGrid)
                    cellsToRoomDict[pair.Key] = room;
        }
    }

    public ShipRoom GetRoomThatContains(Cell gridCell)
    {
        MapGridCells();

        ShipRoom room = null;
        cellsToRoomDict.TryGetValue(gridCell, out room);
        return room;
    }

    public ShipRoom GetCloseRoom(Cell cell)
    {
        float minDist = float.MaxValue;
        ShipRoom closestRoom = null;

        foreach (var room in rooms)
        {
            foreach (var pair in room.dirtGrid)
            {
                // Checks every dirt cell of every room. The first room to reach the smallest
                // distance wins, and with no rooms or cells the result is null.
                float dist = Cell.Distance(pair.Key, cell);
                if (dist < minDist)
                {
                    minDist = dist;
                    closestRoom = room;
                }
            }
        }

        return closestRoom;
    }

    public ShipRoom GetCloseRoomInRadius(Cell cell, int radius = 2)
    {
        float minDist = float.MaxValue;
        ShipRoom closestRoom = null;

        // Scans a square window of side 2·radius+1, for example 25 cells for radius 2, skipping
        // negative coordinates. It reads cellsToRoomDict directly, so it finds nothing until the
        // map has been built.
        for (short x = (short)(cell.x - radius); x <= cell.x + radius; x++)
        {
            if (x < 0) continue;

            for (short y = (short)(cell.y - radius); y <= cell.y + radius; y++)
            {
                if (y < 0) continue;

                ShipRoom cellRoom = null;

                cellsToRoomDict.TryGetValue(new Cell(x, y), out cellRoom);

                if (cellRoom != null)
                {
                    float dist = Cell.Distance(cell, new Cell(x, y));

                    if (dist < minDist)
                    {
                        closestRoom = cellRoom;
                        minDist = dist;
                    }
                }
            }
        }

        return closestRoom;
    }
	
	public bool IsWallOrDoor(Cell floorCell)
	{
		bool res;
		// The answer is worked out on the first request for a cell and then served from the cache.
		var ok = wallOrDoorCache.TryGetValue(floorCell, out res);
		if (!ok) {
			res = IsWall(floorCell) || IsDoor(floorCell);
			wallOrDoorCache[floorCell] = res;
		}
		return res;
	}
	
	private bool IsWall(Cell floorCell)
	{
	    foreach(var room in RoomManager.Instance.Rooms)
	    {
	        if (room.wallCellsHashSet.Contains(floorCell))
	            return true;
        }
	    return false;
	}
	
	private bool IsDoor(Cell floorCell)
	{
	    foreach(var room in RoomManager.Instance.Rooms)
	    {
	        if (room.doorsCellsHashSet.Contains(floorCell))
	            return true;
        }
	    return false;
	}

    public ShipRoom GetRoomThatContains(Vector3 worldPos, int radius = 2)
    {
        MapGridCells();

        Cell gridCell = PaintDirtManager.Instance.WorldToDirtGridPos(worldPos);
        ShipRoom room = GetRoomThatContains(gridCell);

        if (room == null)
        {
            // Falls back to the nearest mapped cell within radius cells; the MapGridCells call
            // above makes sure this search has a map to read.
            room = GetCloseRoomInRadius(gridCell, radius);
        }

        return room;
    }

    public ShipRoom GetRoomFromConstructableCell(Cell gridCell)
    {
        foreach (var room in rooms)
        {
            // Uses floorCells rather than the dirt-grid map, and returns the first room in list
            // order whose floorCells holds the cell.
            if (room.floorCells.Contains(gridCell))
                return room;
        }
        return null;
    }

    public Dictionary<ShipRoom, int> DistanceFromAnyPlayer()
    {
        // This local name shadows the rooms field, which is reached as this.rooms below.
        Dictionary<ShipRoom, int> rooms = new Dictionary<ShipRoom, int>();
        Queue<ShipRoom> unvisited = new Queue<ShipRoom>();

        // Breadth-first search seeded with every player's lastRoom at distance 0; players with no
        // lastRoom are skipped.
        foreach (PlayerCharacter players in MultiplayerManager.instance.playerCharacters)
        {
            ShipRoom room = players.lastRoom;
            if (room == null) continue;
            rooms[room] = 0;
            unvisited.Enqueue(room);
        }

        while (unvisited.Count > 0)
        {
            ShipRoom u = unvisited.Dequeue();
            foreach (var n in u.spaceshipDoors)
            {
                foreach (var j in n.ConnectedRooms)
                {
                    // A room gets its distance when it is first discovered, which in breadth-first
                    // order is the fewest door hops. For example, a player in A with doors A–B and
                    // B–C gives A 0, B 1 and C 2; rooms that no door path reaches are left out.
                    if (!unvisited.Contains(j) && !rooms.ContainsKey(j))
                    {
                        unvisited.Enqueue(j);
                        if (!rooms.ContainsKey(j) || rooms[u] + 1 < rooms[j])
                        {
                            rooms[j] = rooms[u] + 1;
                        }
                    }
                }
            }
        }

        // When no player is in any room, every room is reported at int.MaxValue.
        if (rooms.Count == 0)
        {
            foreach (ShipRoom room in this.rooms)
                rooms[room] = int.MaxValue;
        }

        return rooms;
    }

}
