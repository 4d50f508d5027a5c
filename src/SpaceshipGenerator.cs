/*
 * Builds a spaceship layout on a square tile grid once the client joins a Photon room, then hands
 * the grid and room list to the Spaceship component. Every random choice in the stages comes from
 * a System.Random seeded through GetSeed, so the same seed and settings give the same layout.
 * CreateShip runs the stages in order, one per frame: it places overlapping rectangles as rooms
 * and corridors, turns shared walls into candidate paths, and keeps a random spanning set of them
 * as doors. It then drops doorless rooms, picks an exterior entrance, and assigns styles, a
 * generator and outlets. The matrix grid and the roomNodes list are the state each stage reads and
 * rewrites, and a failed entrance search restarts the whole build.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;

public class SpaceshipGenerator : MonoBehaviour
{
	public Spaceship spaceship;

	public int seed;

	public int tutorialSeed;

	/// <summary>
	/// Tile grid indexed [x, y]; CreateShip sizes it to radius * 10 on each side, so Width and
	/// Height are equal.
	/// </summary>
	public Tile[,] matrix;

	/// <summary>
	/// Rooms and corridors in creation order; later stages remove entries, and CreateDoors and
	/// SetRoomStyles may re-sort it, which changes the owner GetRoomThatContains finds.
	/// </summary>
	public List<SpaceshipNode> roomNodes;

	public SpaceshipEntrance entrance;

	/// <summary>
	/// Each RandomRange call draws from this stream, so adding or reordering draws anywhere changes
	/// every later layout decision for a given seed.
	/// </summary>
	private System.Random random;

	/// <summary>
	/// Room counts per size tier; GetShipSize returns one of them, and matching the Mini count is
	/// what marks the tutorial layout.
	/// </summary>
	public int numberOfRoomsMini;

	public int numberOfRoomsSmall;

	public int numberOfRoomsMedium;

	public int numberOfRoomsLarge;

	public int numberOfRoomsGiant;

	/// <summary>
	/// RandomRange excludes its upper bound, so room sides run from minRoomSize to maxRoomsize - 1.
	/// </summary>
	public int minRoomSize;

	public int maxRoomsize;

	/// <summary>
	/// Largest offset of a room from the grid center, and one tenth of the grid side.
	/// </summary>
	public int radius;

	/// <summary>
	/// The share of a new rectangle's area that must already be occupied lies strictly between
	/// minOverlap and maxOverlap, so every later room touches the existing ship.
	/// </summary>
	public float minOverlap;

	public float maxOverlap;

	/// <summary>
	/// Upper bound on how many previously empty cells one rectangle may add.
	/// </summary>
	public int maxRoomCells;

	/// <summary>
	/// Counts placement attempts in RandomizeRooms, where it caps the loop at 10000, and is printed
	/// by PrintMatrix.
	/// </summary>
	private int iterationsCounter;

	/// <summary>
	/// Set once generation starts so Update launches CreateShip only once; nothing in this class
	/// sets it back to false.
	/// </summary>
	private bool isGenerating;

	[HideInInspector]
	public int numberOfRooms;

	public string sizeForDebugging = "SMALL";

	public int Width
	{
		get
		{
			return this.matrix.GetLength(0);
		}
	}

	public int Height
	{
		get
		{
			return this.matrix.GetLength(1);
		}
	}

	/// <summary>
	/// Compares room counts, so any tier whose count equals the Mini count is also treated as the
	/// tutorial.
	/// </summary>
	private bool IsTutorial
	{
		get
		{
			return this.GetShipSize() == this.numberOfRoomsMini;
		}
	}

	/// <summary>
	/// Waits for the Photon room, because GetSeed and GetShipSize read its custom properties.
	/// </summary>
	private void Update()
	{
		if (PhotonNetwork.InRoom && !this.isGenerating)
		{
			this.isGenerating = true;
			this.random = new System.Random(this.GetSeed());
			base.StartCoroutine(this.CreateShip());
		}
	}

	private IEnumerator CreateShip()
	{
		this.iterationsCounter = 0;
		// Destroy is deferred to the end of the frame, so indexing up to childCount stays stable
		// while the old ship's objects are cleared; baked nav mesh data is removed as well.
		for (int i = 0; i < this.spaceship.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(this.spaceship.transform.GetChild(i).gameObject);
		}
		foreach (NavMeshSurface navMeshSurface in this.spaceship.navMeshes)
		{
			navMeshSurface.RemoveData();
		}
		// Example: radius 8 gives an 80 x 80 grid, and rooms are placed within about 8 cells of
		// its middle.
		this.matrix = new Tile[this.radius * 10, this.radius * 10];
		this.roomNodes = new List<SpaceshipNode>();
		this.numberOfRooms = this.GetShipSize();
		this.RandomizeRooms();
		// Each yield moves the next stage to a later frame; the order matters because each stage
		// reads the paths, doors and tiles the previous one wrote.
		yield return 1;
		this.FindRoomConnections();
		yield return 1;
		this.GroupDoors();
		yield return 1;
		this.CreateDoors();
		yield return 1;
		this.RemoveUnusedCorridors();
		yield return 1;
		this.RemoveUnconnectedRooms();
		yield return 1;
		// Without a usable entrance the build starts over on a fresh grid; the Random keeps
		// advancing, so the retry differs but is still the same for the same seed.
		if (!this.CreateEntrance())
		{
			base.StartCoroutine(this.CreateShip());
		}
		else
		{
			this.SetRoomStyles();
			yield return 1;
			this.CreateOutlets();
			yield return 1;
			this.PrintMatrix();
			yield return 1;
			this.spaceship.Initialize();
			yield return 1;
			this.iterationsCounter = 0;
		}
	}

	/// <summary>
	/// A nonzero seed is kept; only a zero seed is replaced by a locally chosen seven-digit value
	/// from UnityEngine.Random.
	/// </summary>
	private int RandomizeSeed()
	{
		if (this.seed == 0)
		{
			this.seed = UnityEngine.Random.Range(1000000, 9999999);
		}
		return this.seed;
	}

	/// <summary>
	/// Maps the room's shipSize property, or sizeForDebugging when it is absent, to a room count.
	/// Outside a room or for an unknown name it logs and falls back to the Medium count; the
	/// property is cast to string, so it must be stored as one.
	/// </summary>
	public int GetShipSize()
	{
		if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null)
		{
			string text = this.sizeForDebugging;
			if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("shipSize"))
			{
				text = (string)PhotonNetwork.CurrentRoom.CustomProperties["shipSize"];
			}
			if (text.Equals("MINI"))
			{
				return this.numberOfRoomsMini;
			}
			if (text.Equals("SMALL"))
			{
				return this.numberOfRoomsSmall;
			}
			if (text.Equals("MEDIUM"))
			{
				return this.numberOfRoomsMedium;
			}
			if (text.Equals("LARGE"))
			{
				return this.numberOfRoomsLarge;
			}
			if (text.Equals("GIANT"))
			{
				return this.numberOfRoomsGiant;
			}
		}
		Debug.Log("No Size in Current Room, Creating MEDIUM");
		return this.numberOfRoomsMedium;
	}

	/// <summary>
	/// Mini ships use tutorialSeed when nonzero, otherwise a local seed. Other tiers copy the
	/// room's seed property only while seed is still 0, so later changes to the property are not
	/// picked up.
	/// </summary>
	private int GetSeed()
	{
		if (this.GetShipSize() == this.numberOfRoomsMini)
		{
			if (this.tutorialSeed != 0)
			{
				return this.tutorialSeed;
			}
			return this.RandomizeSeed();
		}
		else
		{
			if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.CustomProperties["seed"] != null)
			{
				if (this.seed == 0)
				{
					this.seed = (int)PhotonNetwork.CurrentRoom.CustomProperties["seed"];
				}
				return this.seed;
			}
			Debug.LogError("No Seed in Current Room");
			this.RandomizeSeed();
			return this.seed;
		}
	}

	/// <summary>
	/// Keeps drawing random rectangles near the center until the list holds numberOfRooms ordinary
	/// rooms plus the corridors kept, or 10000 attempts pass. The first rectangle is always
	/// accepted; later ones must pass isRoomValid.
	/// </summary>
	private void RandomizeRooms()
	{
		int corridorCount = 0;
		// Example: 20 rooms give ceil(20 / 6) = 4 corridors at most, each following at least 4
		// ordinary rooms after the previous one; Mini ships get none.
		int corridorBudget = Mathf.CeilToInt(this.numberOfRooms / 6f);
		if (this.GetShipSize() == this.numberOfRoomsMini)
		{
			corridorBudget = 0;
		}
		int roomsUntilNextCorridor = 0;
		while (this.roomNodes.Count < this.numberOfRooms + corridorCount)
		{
			this.iterationsCounter++;
			if (this.iterationsCounter > 10000)
			{
				break;
			}
			int roomX = 0;
			int roomY = 0;
			int roomWidth = this.RandomRange(this.minRoomSize, this.maxRoomsize);
			int roomHeight = this.RandomRange(this.minRoomSize, this.maxRoomsize);
			// The first room is centered using the earlier drawn size, then resized to minRoomSize
			// on both sides, since RandomRange(min, min + 1) always returns min; the earlier draws
			// still consume random numbers.
			if (this.roomNodes.Count == 0)
			{
				roomX = this.Width / 2 - roomWidth / 2;
				roomY = this.Height / 2 - roomHeight / 2;
				roomWidth = this.RandomRange(this.minRoomSize, this.minRoomSize + 1);
				roomHeight = this.RandomRange(this.minRoomSize, this.minRoomSize + 1);
			}
			else
			{
				// Later rooms are offset from the center by an integer in [-radius, radius).
				roomX = this.Width / 2 - roomWidth / 2 + this.RandomRange(-this.radius, this.radius);
				roomY = this.Height / 2 - roomHeight / 2 + this.RandomRange(-this.radius, this.radius);
			}
			// The first room skips validation, which it could never pass on an empty grid because
			// the overlap must be strictly greater than area * minOverlap.
			if (this.isRoomValid(roomX, roomY, roomWidth, roomHeight) || this.roomNodes.Count == 0)
			{
				Rect rect = new Rect(roomX, roomY, roomWidth, roomHeight);
				SpaceshipNode spaceshipNode = new SpaceshipNode(rect);
				this.roomNodes.Add(spaceshipNode);
				// Only empty cells are drawn, so the node's cell lists hold just the cells this
				// rectangle added; the corridor test below looks at those cells only.
				this.DrawRectangle(spaceshipNode, roomX, roomY, roomWidth, roomHeight);
				if (this.roomNodes.Count > 1 && this.isCorridor(spaceshipNode))
				{
					// A corridor is kept only while the budget lasts and after corridorBudget ordinary
					// rooms have followed the previous corridor; roomsUntilNextCorridor counts down
					// that spacing. A rejected corridor is erased from the grid.
					if (corridorCount < corridorBudget && roomsUntilNextCorridor <= 0)
					{
						spaceshipNode.isCorridor = true;
						corridorCount++;
						roomsUntilNextCorridor = corridorBudget;
					}
					else
					{
						this.RemoveRoom(spaceshipNode);
					}
				}
				else
				{
					// Each ordinary room counts down the spacing before the next corridor may be
					// kept; rejected corridors do not count.
					roomsUntilNextCorridor--;
				}
			}
		}
	}

	/// <summary>
	/// Returns false as soon as one floor cell has three or more orthogonal floor neighbours in the
	/// same room. Example: a 3-wide rectangle has a one-cell-wide floor line whose cells have at
	/// most two neighbours, so it is a corridor; in a two-wide interior a middle cell has three. A
	/// room with no new floor cells also counts.
	/// </summary>
	private bool isCorridor(SpaceshipNode room)
	{
		using (List<Cell>.Enumerator enumerator = room.floorCells.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Cell floor = enumerator.Current;
				int num = room.floorCells.FindAll((Cell obj) => obj != floor && ((obj.x + 1 == floor.x && obj.y == floor.y) || (obj.x - 1 == floor.x && obj.y == floor.y) || (obj.x == floor.x && obj.y + 1 == floor.y) || (obj.x == floor.x && obj.y - 1 == floor.y))).Count;
				if (num > 2)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Accepts a rectangle when the occupied share of its area is within the overlap bounds, it
	/// adds at most maxRoomCells cells, and no row or column inside it runs empty, occupied, then
	/// empty again, so existing tiles never split the new area.
	/// </summary>
	private bool isRoomValid(int posX, int posY, int roomWidth, int roomHeight)
	{
		if (posX + roomWidth >= this.Width && posY + roomHeight >= this.Height)
		{
			return false;
		}
		int overlapCount = 0;
		for (int i = posX; i < posX + roomWidth; i++)
		{
			for (int j = posY; j < posY + roomHeight; j++)
			{
				if (this.matrix[i, j] != Tile.Empty)
				{
					overlapCount++;
				}
			}
		}
		// In each column, flag records an empty cell seen and flag2 an occupied cell after it; a
		// further empty cell means occupied tiles sit between two empty stretches.
		for (int k = posX; k < posX + roomWidth; k++)
		{
			bool flag = false;
			bool flag2 = false;
			for (int l = posY; l < posY + roomHeight; l++)
			{
				if (this.matrix[k, l] != Tile.Empty)
				{
					if (flag)
					{
						flag2 = true;
					}
				}
				else if (!flag)
				{
					flag = true;
				}
				else if (flag2)
				{
					return false;
				}
			}
			flag = false;
			flag2 = false;
		}
		// The same test along each row.
		for (int m = posY; m < posY + roomHeight; m++)
		{
			bool flag3 = false;
			bool flag4 = false;
			for (int n = posX; n < posX + roomWidth; n++)
			{
				if (this.matrix[n, m] != Tile.Empty)
				{
					if (flag3)
					{
						flag4 = true;
					}
				}
				else if (!flag3)
				{
					flag3 = true;
				}
				else if (flag4)
				{
					return false;
				}
			}
			flag3 = false;
			flag4 = false;
		}
		// Example: a 6 x 5 rectangle over 9 occupied cells has area 30 and adds 21 cells; with
		// bounds 0.1 and 0.5 it passes since 3 < 9 < 15, provided 21 <= maxRoomCells.
		int area = roomWidth * roomHeight;
		if (area - overlapCount > this.maxRoomCells)
		{
			return false;
		}
		return overlapCount > area * this.minOverlap && overlapCount < area * this.maxOverlap;
	}

	/// <summary>
	/// The rectangle's outer ring becomes Wall and its inside Floor, but only on Empty cells; cells
	/// already taken keep their tile and stay with their earlier room.
	/// </summary>
	private void DrawRectangle(SpaceshipNode room, int posX, int posY, int roomWidth, int roomHeight)
	{
		int minX = posX;
		int minY = posY;
		int maxX = posX + roomWidth - 1;
		int maxY = posY + roomHeight - 1;
		for (int i = posX; i < posX + roomWidth; i++)
		{
			for (int j = posY; j < posY + roomHeight; j++)
			{
				if (this.matrix[i, j] == Tile.Empty)
				{
					if (i == minX || i == maxX || j == minY || j == maxY)
					{
						this.matrix[i, j] = Tile.Wall;
						room.wallCells.Add(new Cell(i, j));
					}
					else
					{
						this.matrix[i, j] = Tile.Floor;
						room.floorCells.Add(new Cell(i, j));
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes DrawRectangle; because the node recorded only the cells it drew, other rooms keep
	/// their tiles.
	/// </summary>
	private void RemoveRoom(SpaceshipNode room)
	{
		this.roomNodes.Remove(room);
		foreach (Cell cell in room.floorCells)
		{
			this.matrix[cell.x, cell.y] = Tile.Empty;
		}
		foreach (Cell cell2 in room.wallCells)
		{
			this.matrix[cell2.x, cell2.y] = Tile.Empty;
		}
	}

	/// <summary>
	/// These one-character codes feed the pattern matching in FindRoomConnections and the
	/// PrintMatrix log, so changing them changes which connections are found.
	/// </summary>
	public string TileToChar(int x, int y)
	{
		switch (this.matrix[x, y])
		{
		case Tile.Empty:
			return "-";
		case Tile.Floor:
			return "0";
		case Tile.Wall:
			return "/";
		case Tile.Door:
			return "X";
		case Tile.Generator:
			return "G";
		case Tile.Outlet:
			return "T";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Slides a text window along every row, then every column, looking for floor-wall-floor (one
	/// shared wall) and floor-wall-wall-floor (two walls side by side). Each match adds a path in
	/// both directions between the rooms that own the two end floors, giving each node its
	/// candidate doors.
	/// </summary>
	private void FindRoomConnections()
	{
		string text = string.Empty;
		for (int i = 0; i < this.Height; i++)
		{
			for (int j = 0; j < this.Width; j++)
			{
				text += this.TileToChar(j, i);
				// The window is held at four characters for the double-wall test and then trimmed
				// to three for the single-wall test, so both patterns are checked at every cell.
				if (text.Length > 4)
				{
					text = text.Substring(1);
				}
				if (text.Equals("0//0"))
				{
					// Example: for '0//0' ending at column j, the floors are at j-3 and j and the
					// walls at j-2 and j-1; the path stored on the j-3 room has doorPos j-1 and
					// tubeDoorPos j-2, and the reverse path swaps them.
					SpaceshipNode roomThatContains = this.GetRoomThatContains(j - 3, i);
					SpaceshipNode roomThatContains2 = this.GetRoomThatContains(j, i);
					if (roomThatContains != roomThatContains2)
					{
						roomThatContains.paths.Add(new SpaceshipPath(new Vector2(j - 1, i), roomThatContains, roomThatContains2)
						{
							tubeDoor = true,
							tubeDoorPos = new Vector2(j - 2, i)
						});
						roomThatContains2.paths.Add(new SpaceshipPath(new Vector2(j - 2, i), roomThatContains2, roomThatContains)
						{
							tubeDoor = true,
							tubeDoorPos = new Vector2(j - 1, i)
						});
					}
				}
				if (text.Length > 3)
				{
					text = text.Substring(1);
				}
				// For '0/0' the single wall cell is the doorPos of both directions.
				if (text.Equals("0/0"))
				{
					SpaceshipNode roomThatContains3 = this.GetRoomThatContains(j - 2, i);
					SpaceshipNode roomThatContains4 = this.GetRoomThatContains(j, i);
					roomThatContains3.paths.Add(new SpaceshipPath(new Vector2(j - 1, i), roomThatContains3, roomThatContains4));
					roomThatContains4.paths.Add(new SpaceshipPath(new Vector2(j - 1, i), roomThatContains4, roomThatContains3));
				}
			}
			// Clearing the window per row stops a match from spanning the end of one row and the
			// start of the next.
			text = string.Empty;
		}
		// Same scan down each column, with the offsets applied to y instead of x.
		for (int k = 0; k < this.Width; k++)
		{
			for (int l = 0; l < this.Height; l++)
			{
				text += this.TileToChar(k, l);
				if (text.Length > 4)
				{
					text = text.Substring(1);
				}
				if (text.Equals("0//0"))
				{
					SpaceshipNode roomThatContains6 = this.GetRoomThatContains(k, l - 3);
					SpaceshipNode roomThatContains7 = this.GetRoomThatContains(k, l);
					if (roomThatContains6 != roomThatContains7)
					{
						roomThatContains6.paths.Add(new SpaceshipPath(new Vector2(k, l - 1), roomThatContains6, roomThatContains7)
						{
							tubeDoor = true,
							tubeDoorPos = new Vector2(k, l - 2)
						});
						roomThatContains7.paths.Add(new SpaceshipPath(new Vector2(k, l - 2), roomThatContains7, roomThatContains6)
						{
							tubeDoor = true,
							tubeDoorPos = new Vector2(k, l - 1)
						});
					}
				}
				if (text.Length > 3)
				{
					text = text.Substring(1);
				}
				if (text.Equals("0/0"))
				{
					SpaceshipNode roomThatContains8 = this.GetRoomThatContains(k, l - 2);
					SpaceshipNode roomThatContains9 = this.GetRoomThatContains(k, l);
					roomThatContains8.paths.Add(new SpaceshipPath(new Vector2(k, l - 1), roomThatContains8, roomThatContains9));
					roomThatContains9.paths.Add(new SpaceshipPath(new Vector2(k, l - 1), roomThatContains9, roomThatContains8));
				}
			}
			text = string.Empty;
		}
	}

	/// <summary>
	/// The first node in list order whose ContainsCell accepts the cell wins; null when none does.
	/// </summary>
	public SpaceshipNode GetRoomThatContains(int x, int y)
	{
		foreach (SpaceshipNode spaceshipNode in this.roomNodes)
		{
			if (spaceshipNode.ContainsCell(x, y))
			{
				return spaceshipNode;
			}
		}
		return null;
	}

	/// <summary>
	/// For each non-corridor room, groups the single-wall paths to the same neighbour that share a
	/// row or column with the current one. When a group has two or more and a coin flip passes, the
	/// first after sorting becomes a double door that also covers the second's cell, and the rest
	/// of the group is dropped.
	/// </summary>
	private void GroupDoors()
	{
		foreach (SpaceshipNode spaceshipNode in this.roomNodes)
		{
			if (!spaceshipNode.isCorridor)
			{
				List<SpaceshipPath> toRemove = new List<SpaceshipPath>();
				using (List<SpaceshipPath>.Enumerator enumerator2 = spaceshipNode.paths.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						SpaceshipPath path = enumerator2.Current;
						List<SpaceshipPath> list = spaceshipNode.paths.FindAll((SpaceshipPath obj) => !obj.tubeDoor && obj.nextRoom == path.nextRoom && (obj.doorPos.x == path.doorPos.x || obj.doorPos.y == path.doorPos.y));
						// The coin flip draws from the seeded stream only when a group exists, so
						// the grid contents decide how many draws happen here.
						if (list.Count >= 2 && this.RandomRange(0f, 1f) > 0.5f)
						{
							// The key is the summed x and y difference, so along one row or column
							// the lowest coordinate comes first.
							list.Sort((SpaceshipPath x, SpaceshipPath y) => Mathf.RoundToInt(x.doorPos.x - y.doorPos.x + (x.doorPos.y - y.doorPos.y)));
							list[0].doubleDoor = true;
							list[0].doubleDoorPos = list[1].doorPos;
							if (list[0].tubeDoor)
							{
								list[0].tubeDoubleDoor = true;
								list[0].tubeDoubleDoorPos = list[1].tubeDoorPos;
							}
							list.RemoveAt(0);
							toRemove.AddRange(list);
						}
					}
				}
				// Removal waits until the enumeration ends, because a List cannot change while it
				// is being enumerated.
				spaceshipNode.paths.RemoveAll((SpaceshipPath obj) => toRemove.Contains(obj));
				toRemove.Clear();
			}
		}
	}

	/// <summary>
	/// Keeps doors with a randomized spanning walk from a start room: the first corridor, or else
	/// the room with the most floor cells. A visited room keeps its paths to rooms not yet reached,
	/// so every reached room gets exactly one door from the room that reached it. A few extra paths
	/// then add loops, every other path is dropped, and the kept ones become Door tiles.
	/// </summary>
	private void CreateDoors()
	{
		List<SpaceshipNode> list = new List<SpaceshipNode>();
		List<SpaceshipNode> list2 = new List<SpaceshipNode>();
		List<SpaceshipPath> door = new List<SpaceshipPath>();
		SpaceshipNode spaceshipNode = this.roomNodes.Find((SpaceshipNode obj) => obj.isCorridor);
		if (spaceshipNode == null)
		{
			this.roomNodes.Sort((SpaceshipNode x, SpaceshipNode y) => y.floorCells.Count - x.floorCells.Count);
			spaceshipNode = this.roomNodes[0];
		}
		list2.Add(spaceshipNode);
		list.Add(spaceshipNode);
		while (list.Count > 0)
		{
			// Expanding a random frontier room, not the oldest, makes the tree's shape depend on
			// the seed.
			SpaceshipNode spaceshipNode2 = list[this.RandomRange(0, list.Count)];
			foreach (SpaceshipPath spaceshipPath in spaceshipNode2.paths)
			{
				if (!list2.Contains(spaceshipPath.nextRoom))
				{
					list2.Add(spaceshipPath.nextRoom);
					list.Add(spaceshipPath.nextRoom);
					door.Add(spaceshipPath);
					// The visiting room records doorPos, and the reached room records tubeDoorPos
					// for a double-wall path or the same doorPos for a shared wall.
					spaceshipNode2.doors.Add(spaceshipPath.doorPos);
					if (spaceshipPath.tubeDoor)
					{
						spaceshipPath.nextRoom.doors.Add(spaceshipPath.tubeDoorPos);
					}
					else
					{
						spaceshipPath.nextRoom.doors.Add(spaceshipPath.doorPos);
					}
				}
			}
			list.Remove(spaceshipNode2);
		}
		// Collects one path per room pair the tree left without a door, testing both directions so
		// each pair is listed once.
		List<SpaceshipPath> list3 = new List<SpaceshipPath>();
		foreach (SpaceshipNode spaceshipNode3 in this.roomNodes)
		{
			foreach (SpaceshipPath spaceshipPath2 in spaceshipNode3.paths)
			{
				if (!door.Exists((SpaceshipPath obj) => (obj.fromRoom == spaceshipNode3 && obj.nextRoom == spaceshipPath2.nextRoom) || (obj.nextRoom == spaceshipNode3 && obj.fromRoom == spaceshipPath2.nextRoom)))
				{
					if (!list3.Exists((SpaceshipPath obj) => (obj.fromRoom == spaceshipNode3 && obj.nextRoom == spaceshipPath2.nextRoom) || (obj.nextRoom == spaceshipNode3 && obj.fromRoom == spaceshipPath2.nextRoom)))
					{
						list3.Add(spaceshipPath2);
					}
				}
			}
		}
		if (list3.Count > 0)
		{
			// One extra draw per six rooms; e.g. 20 rooms draw at i = 0, 6, 12 and 18, so at most
			// four loops are added, and repeated picks add nothing.
			for (int i = 0; i < this.numberOfRooms; i += 6)
			{
				SpaceshipPath spaceshipPath3 = list3[this.RandomRange(0, list3.Count)];
				if (!door.Contains(spaceshipPath3))
				{
					door.Add(spaceshipPath3);
				}
			}
		}
		foreach (SpaceshipNode spaceshipNode4 in this.roomNodes)
		{
			// Only the visiting room's path is in door, so a reached room loses its reverse path;
			// its door cell was already copied into its doors list.
			spaceshipNode4.paths.RemoveAll((SpaceshipPath obj) => !door.Contains(obj));
		}
		foreach (SpaceshipNode spaceshipNode5 in this.roomNodes)
		{
			using (List<SpaceshipPath>.Enumerator enumerator3 = spaceshipNode5.paths.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					SpaceshipPath spaceshipPath4 = enumerator3.Current;
					// Every kept path stamps its own cell plus the partner cells of tube and
					// double doors.
					this.matrix[(int)spaceshipPath4.doorPos.x, (int)spaceshipPath4.doorPos.y] = Tile.Door;
					if (spaceshipPath4.tubeDoubleDoor)
					{
						this.matrix[(int)spaceshipPath4.tubeDoubleDoorPos.x, (int)spaceshipPath4.tubeDoubleDoorPos.y] = Tile.Door;
					}
					if (spaceshipPath4.tubeDoor)
					{
						this.matrix[(int)spaceshipPath4.tubeDoorPos.x, (int)spaceshipPath4.tubeDoorPos.y] = Tile.Door;
					}
					if (spaceshipPath4.doubleDoor)
					{
						this.matrix[(int)spaceshipPath4.doubleDoorPos.x, (int)spaceshipPath4.doubleDoorPos.y] = Tile.Door;
					}
				}
			}
		}
	}

	private void RemoveUnusedCorridors()
	{
	}

	/// <summary>
	/// Rooms with no door cells were never reached by CreateDoors; their floor is cleared to Empty
	/// and they leave roomNodes, while their wall tiles stay in the grid.
	/// </summary>
	private void RemoveUnconnectedRooms()
	{
		List<SpaceshipNode> roomsToRemove = new List<SpaceshipNode>();
		foreach (SpaceshipNode spaceshipNode in this.roomNodes)
		{
			if (spaceshipNode != null && spaceshipNode.doors.Count == 0)
			{
				roomsToRemove.Add(spaceshipNode);
				foreach (Cell cell in spaceshipNode.doors)
				{
					this.matrix[cell.x, cell.y] = Tile.Wall;
				}
				foreach (Cell cell2 in spaceshipNode.floorCells)
				{
					this.matrix[cell2.x, cell2.y] = Tile.Empty;
				}
			}
		}
		// Removal happens after the foreach, which cannot tolerate changes to the list it
		// enumerates.
		this.roomNodes.RemoveAll((SpaceshipNode obj) => roomsToRemove.Contains(obj));
	}

	/// <summary>
	/// Adds an outer wall cell to an entrance candidate of the same room and the same wide-space
	/// kind that already holds a wall cell orthogonally next to it; otherwise it starts a new
	/// candidate, so candidates grow into runs of contiguous outer wall.
	/// </summary>
	private void CreatePossibleEntrance(SpaceshipNode room, int x, int y, bool wideSpace, ref List<SpaceshipEntrance> entrancesAvailable)
	{
		SpaceshipEntrance spaceshipEntrance = entrancesAvailable.Find((SpaceshipEntrance obj) => obj.room == room && obj.wideSpaceInFront == wideSpace && obj.externalWall.FindAll(delegate(Vector2 v)
		{
			bool result;
			if ((int)v.x == x)
			{
				result = (Mathf.Abs((int)v.y - y) == 1);
			}
			else
			{
				result = ((int)v.y == y && Mathf.Abs((int)v.x - x) == 1);
			}
			return result;
		}).Count > 0);
		if (spaceshipEntrance == null)
		{
			spaceshipEntrance = new SpaceshipEntrance();
			entrancesAvailable.Add(spaceshipEntrance);
			spaceshipEntrance.externalWall = new List<Vector2>();
			spaceshipEntrance.room = room;
			spaceshipEntrance.wideSpaceInFront = wideSpace;
		}
		spaceshipEntrance.externalWall.Add(new Vector2(x, y));
		// Sorting by the summed coordinate difference orders the run along its row or column,
		// which lets CreateEntrance take its two middle cells.
		spaceshipEntrance.externalWall.Sort((Vector2 obj1, Vector2 obj2) => (int)(obj1.x - obj2.x) + (int)(obj1.y - obj2.y));
	}

	/// <summary>
	/// From every floor cell, looks in each of the four directions for a Wall with Empty beyond it;
	/// three empty cells past the wall mark wide space, one marks narrow. Candidates are ranked by
	/// room floor size, the first wide one in a non-corridor room with a door and at least two wall
	/// cells becomes the entrance, and false means none qualified.
	/// </summary>
	private bool CreateEntrance()
	{
		List<SpaceshipEntrance> list = new List<SpaceshipEntrance>();
		foreach (SpaceshipNode spaceshipNode in this.roomNodes)
		{
			foreach (Cell cell in spaceshipNode.floorCells)
			{
				int x = cell.x;
				int y = cell.y;
				if (this.matrix[x - 1, y] == Tile.Wall && this.matrix[x - 2, y] == Tile.Empty && this.matrix[x - 3, y] == Tile.Empty && this.matrix[x - 4, y] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x - 1, y, true, ref list);
				}
				else if (this.matrix[x - 1, y] == Tile.Wall && this.matrix[x - 2, y] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x - 1, y, false, ref list);
				}
				if (this.matrix[x + 1, y] == Tile.Wall && this.matrix[x + 2, y] == Tile.Empty && this.matrix[x + 3, y] == Tile.Empty && this.matrix[x + 4, y] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x + 1, y, true, ref list);
				}
				else if (this.matrix[x + 1, y] == Tile.Wall && this.matrix[x + 2, y] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x + 1, y, false, ref list);
				}
				if (this.matrix[x, y - 1] == Tile.Wall && this.matrix[x, y - 2] == Tile.Empty && this.matrix[x, y - 3] == Tile.Empty && this.matrix[x, y - 4] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x, y - 1, true, ref list);
				}
				else if (this.matrix[x, y - 1] == Tile.Wall && this.matrix[x, y - 2] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x, y - 1, false, ref list);
				}
				if (this.matrix[x, y + 1] == Tile.Wall && this.matrix[x, y + 2] == Tile.Empty && this.matrix[x, y + 3] == Tile.Empty && this.matrix[x, y + 4] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x, y + 1, true, ref list);
				}
				else if (this.matrix[x, y + 1] == Tile.Wall && this.matrix[x, y + 2] == Tile.Empty)
				{
					this.CreatePossibleEntrance(spaceshipNode, x, y + 1, false, ref list);
				}
			}
		}
		list.Sort((SpaceshipEntrance obj1, SpaceshipEntrance obj2) => obj2.room.floorCells.Count - obj1.room.floorCells.Count);
		bool result = false;
		foreach (SpaceshipEntrance spaceshipEntrance in list)
		{
			if (!result && spaceshipEntrance.wideSpaceInFront && !spaceshipEntrance.room.isCorridor && spaceshipEntrance.room.doors.Count >= 1 && spaceshipEntrance.externalWall.Count >= 2)
			{
				int count = spaceshipEntrance.externalWall.Count;
				// The two middle cells of the sorted run become the entrance door; e.g. runs of 4
				// and 5 both use indices 1 and 2.
				spaceshipEntrance.doorPos1 = spaceshipEntrance.externalWall[count / 2 - 1];
				spaceshipEntrance.doorPos2 = spaceshipEntrance.externalWall[count / 2];
				this.matrix[(int)spaceshipEntrance.doorPos1.x, (int)spaceshipEntrance.doorPos1.y] = Tile.Door;
				this.matrix[(int)spaceshipEntrance.doorPos2.x, (int)spaceshipEntrance.doorPos2.y] = Tile.Door;
				this.entrance = spaceshipEntrance;
				spaceshipEntrance.room.isSpaceshipEntrance = true;
				// Only doorPos1 joins the room's doors, which later feeds outlet placement.
				spaceshipEntrance.room.doors.Add(spaceshipEntrance.doorPos1);
				result = true;
			}
			else
			{
				// Every other candidate, including ones after the entrance was chosen, stays on
				// its room as an exterior wall.
				spaceshipEntrance.room.externalWalls.Add(spaceshipEntrance);
			}
		}
		return result;
	}

	/// <summary>
	/// After sorting by door count, most first, the entrance room becomes a LivingRoom and
	/// corridors get the Corridor style. The next two rooms become Kitchen and CargoBay, rooms with
	/// one door become Bedrooms, and the rest split on a draw: above 0.66 WorkShop, above 0.33
	/// Laboratory, otherwise LivingRoom.
	/// </summary>
	private void SetRoomStyles()
	{
		bool flag = false;
		bool flag2 = false;
		this.roomNodes.Sort((SpaceshipNode a, SpaceshipNode b) => b.doors.Count.CompareTo(a.doors.Count));
		foreach (SpaceshipNode spaceshipNode in this.roomNodes)
		{
			if (spaceshipNode.isSpaceshipEntrance)
			{
				spaceshipNode.styleType = RoomStyleType.LivingRoom;
			}
			else if (spaceshipNode.isCorridor)
			{
				spaceshipNode.styleType = RoomStyleType.Corridor;
			}
			else if (!flag)
			{
				spaceshipNode.styleType = RoomStyleType.Kitchen;
				flag = true;
			}
			else if (!flag2)
			{
				spaceshipNode.styleType = RoomStyleType.CargoBay;
				flag2 = true;
			}
			else if (spaceshipNode.doors.Count <= 1)
			{
				spaceshipNode.styleType = RoomStyleType.Bedroom;
			}
			else
			{
				float num = this.RandomRange(0f, 1f);
				spaceshipNode.styleType = ((num > 0.66f) ? RoomStyleType.WorkShop : ((num > 0.33f) ? RoomStyleType.Laboratory : RoomStyleType.LivingRoom));
			}
		}
	}

	/// <summary>
	/// For each non-corridor room with a door, places the generator on the floor cell farthest from
	/// its nearest door, then grows outlets from it; num counts rooms that received a generator.
	/// </summary>
	private void CreateOutlets()
	{
		int num = 0;
		foreach (SpaceshipNode room in this.roomNodes)
		{
			SpaceshipNode node = room;
			if (room.doors.Count != 0 && !room.isCorridor)
			{
				float num2 = 0f;
				Cell a = Vector2.zero;
				List<Cell> list = new List<Cell>(room.floorCells.ToArray());
				// Cells orthogonally next to a door cell are never generator spots.
				list.RemoveAll((Cell obj) => this.IsInFrontOfDoor(obj.x, obj.y, ref room.doors));
				foreach (Cell tile in list)
				{
					// Sorting the doors by distance to this tile puts its nearest door first, so
					// num3 is the distance to the closest door.
					room.doors.Sort((Cell x, Cell y) => Mathf.RoundToInt(Vector2.Distance(new Vector2(tile.x, tile.y), new Vector2(x.x, x.y)) - Vector2.Distance(new Vector2(tile.x, tile.y), new Vector2(y.x, y.y))));
					float num3 = Vector2.Distance(new Vector2(tile.x, tile.y), new Vector2(room.doors[0].x, room.doors[0].y));
					if (num2 < num3)
					{
						num2 = num3;
						a = tile;
					}
				}
				// Vector2.zero stands for no cell found, which happens when every floor cell
				// touches a door; such rooms get no generator and leave num unchanged.
				if (!(a == Vector2.zero))
				{
					List<Cell> list2 = new List<Cell>();
					List<WirePosition> list3 = new List<WirePosition>();
					// The first pass allows only outlets that run along a wall; if it finds one or
					// none, a second pass drops that constraint.
					this.GetOutletPositions(ref node, ref list3, ref list2, a, true);
					if (list2.Count <= 1)
					{
						list2.Clear();
						list3.Clear();
						this.GetOutletPositions(ref node, ref list3, ref list2, a, false);
					}
					this.matrix[a.x, a.y] = Tile.Generator;
					room.generatorPos = a;
					if (list2.Count > 0)
					{
						// In the tutorial layout, the second room that received a generator loses
						// its second outlet and the matching wire.
						if (this.IsTutorial && num == 1 && list2.Count > 1)
						{
							list2.RemoveAt(1);
							list3.RemoveAt(1);
						}
						foreach (Cell cell in list2)
						{
							this.matrix[cell.x, cell.y] = Tile.Outlet;
						}
						room.outletsPos = list2;
						room.outletWirePos = list3;
					}
					num++;
				}
			}
		}
	}

	/// <summary>
	/// Grows outlets from the generator: its accepted floor neighbours are always taken, then
	/// random frontier cells add unvisited neighbours until the budget of roughly one outlet per
	/// five floor cells is spent. Each outlet gets a wire from the cell it grew from, so the wires
	/// form a tree rooted at the generator.
	/// </summary>
	private void GetOutletPositions(ref SpaceshipNode room, ref List<WirePosition> wires, ref List<Cell> outlets, Cell generatorTile, bool firstPass)
	{
		// The division is done in integers before CeilToInt, so 24 floor cells give a budget of 4.
		int num = Mathf.CeilToInt(room.floorCells.Count / 5);
		List<Cell> list = this.GetNeighboursFloorTiles(generatorTile.x, generatorTile.y, firstPass, ref room.doors);
		List<Cell> visited = new List<Cell>
		{
			generatorTile
		};
		foreach (Cell cell in list)
		{
			visited.Add(cell);
			outlets.Add(cell);
			wires.Add(new WirePosition(new Vector2(generatorTile.x, generatorTile.y), new Vector2(cell.x, cell.y)));
		}
		// The first ring can exceed the budget; num then drops to zero or below and the loop stops
		// after one frontier cell.
		num -= list.Count;
		while (list.Count > 0)
		{
			Cell cell2 = list[this.RandomRange(0, list.Count)];
			List<Cell> list2 = this.GetNeighboursFloorTiles(cell2.x, cell2.y, firstPass, ref room.doors);
			list2.RemoveAll((Cell obj) => visited.Contains(obj));
			for (int i = 0; i < list2.Count; i++)
			{
				if (num <= 0)
				{
					break;
				}
				Cell cell3 = list2[i];
				list.Add(cell3);
				visited.Add(cell3);
				outlets.Add(cell3);
				wires.Add(new WirePosition(new Vector2(cell2.x, cell2.y), new Vector2(cell3.x, cell3.y)));
				num--;
			}
			// An expanded cell leaves the frontier, so the loop also ends when the frontier
			// empties.
			list.Remove(cell2);
			if (num <= 0)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Returns the orthogonal Floor neighbours; with nextToWall set, a neighbour must also touch a
	/// wall cell from the origin's 3x3 block and must not sit next to a door.
	/// </summary>
	private List<Cell> GetNeighboursFloorTiles(int x, int y, bool nextToWall, ref List<Cell> doors)
	{
		List<Cell> list = new List<Cell>();
		if (this.matrix[x, y - 1] == Tile.Floor)
		{
			if (!nextToWall || (this.IsNextToWallNotOnOpositeSide(x, y - 1, x, y) && !this.IsInFrontOfDoor(x, y - 1, ref doors)))
			{
				list.Add(new Vector2(x, y - 1));
			}
		}
		if (this.matrix[x + 1, y] == Tile.Floor)
		{
			if (!nextToWall || (this.IsNextToWallNotOnOpositeSide(x + 1, y, x, y) && !this.IsInFrontOfDoor(x + 1, y, ref doors)))
			{
				list.Add(new Vector2(x + 1, y));
			}
		}
		if (this.matrix[x, y + 1] == Tile.Floor)
		{
			if (!nextToWall || (this.IsNextToWallNotOnOpositeSide(x, y + 1, x, y) && !this.IsInFrontOfDoor(x, y + 1, ref doors)))
			{
				list.Add(new Vector2(x, y + 1));
			}
		}
		if (this.matrix[x - 1, y] == Tile.Floor)
		{
			if (!nextToWall || (this.IsNextToWallNotOnOpositeSide(x - 1, y, x, y) && !this.IsInFrontOfDoor(x - 1, y, ref doors)))
			{
				list.Add(new Vector2(x - 1, y));
			}
		}
		return list;
	}

	/// <summary>
	/// Collects the walls in the 3x3 block around the origin and reports whether any is
	/// orthogonally adjacent to (x, y), so the cell has to run along a wall the origin also
	/// touches.
	/// </summary>
	private bool IsNextToWallNotOnOpositeSide(int x, int y, int origX, int origY)
	{
		List<Vector2> list = new List<Vector2>();
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				if (this.matrix[origX + i, origY + j] == Tile.Wall)
				{
					list.Add(new Vector2(origX + i, origY + j));
				}
			}
		}
		return list.Contains(new Vector2(x - 1, y)) || list.Contains(new Vector2(x + 1, y)) || list.Contains(new Vector2(x, y - 1)) || list.Contains(new Vector2(x, y + 1));
	}

	private bool IsNextToWall(int x, int y)
	{
		return this.matrix[x, y - 1] == Tile.Wall || this.matrix[x + 1, y] == Tile.Wall || this.matrix[x, y + 1] == Tile.Wall || this.matrix[x - 1, y] == Tile.Wall;
	}

	/// <summary>
	/// Only the four orthogonal neighbours are tested; a door diagonal to the cell does not count.
	/// </summary>
	private bool IsInFrontOfDoor(int x, int y, ref List<Cell> doors)
	{
		return doors.Contains(new Vector2(x, y - 1)) || doors.Contains(new Vector2(x + 1, y)) || doors.Contains(new Vector2(x, y + 1)) || doors.Contains(new Vector2(x - 1, y));
	}

	/// <summary>
	/// Logs the grid with y in the outer loop and x in the inner loop, using the TileToChar codes,
	/// after the attempt count and seed.
	/// </summary>
	private void PrintMatrix()
	{
		string text = string.Concat(new object[]
		{
			"Generated Matrix (iterations: ",
			this.iterationsCounter,
			") - Seed: ",
			this.seed,
			"\n"
		});
		for (int i = 0; i < this.Height; i++)
		{
			for (int j = 0; j < this.Width; j++)
			{
				text = text + this.TileToChar(j, i) + " ";
			}
			text += "\n";
		}
		Debug.Log(text);
	}

	/// <summary>
	/// Returns an integer in [x, y); e.g. (0, 4) gives 0 to 3 and (-8, 8) gives -8 to 7, since
	/// FloorToInt rounds negatives down.
	/// </summary>
	public int RandomRange(int x, int y)
	{
		int result = Mathf.FloorToInt((float)(x + this.random.NextDouble() * (y - x)));
		return result;
	}

	/// <summary>
	/// Float in [x, y) drawn from the same seeded stream as the integer overload.
	/// </summary>
	public float RandomRange(float x, float y)
	{
		return (float)((double)x + this.random.NextDouble() * (double)(y - x));
	}
}
