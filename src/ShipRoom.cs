/*
 * Tracks one ship room: its floor dirt grid, enemies and eggs, doors, outlets, power state and
 * whether it is active. Initialize must run first, because it builds the dirt grid, the centre
 * point and the collider and outlet lists used later. Each frame Update re-counts dirt, follows
 * the energy core into Status, puts rooms under fog of war to sleep and occasionally spreads water
 * dirt. FixedUpdate puts corridors to sleep when the camera cannot see them. Dirt marks arrive
 * through ApplyDirt and are kept in both a dictionary and a matrix. Breadth-first helpers give the
 * rooms reachable through open clean doors and the hop distances to other rooms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System.Collections;
using Es.InkPainter;

public class ShipRoom : MonoBehaviour
{
    public List<Constructable> constructablesInRoom = new List<Constructable>();
    public List<Cell> floorCells;
    private bool isDirty;
    private LightingRoom roomLighting;
    public Renderer emissiveFooter;

    private RoomStatus status;
    public ModuleEnergyCore roomCore;
    public List<Vector3> floorPos;
    private float dirtPercentage;
    private float spawnTimer;
    public RoomStyleType styleType;

    public bool isSpaceshipEntrance;

    public Transform floorParent, wallParent, canvasFloor;
    public Cell generatorCell;
    /// <summary>
    /// Holds the same cells as dirtGrid's keys, so coroutines can walk the room's cells.
    /// </summary>
    public HashSet<Cell> dirtGridList = new HashSet<Cell>(new Cell.CellComparer());
    /// <summary>
    /// Mirrors the dirty flags of dirtGrid by cell x and y so neighbour lookups can take any cell;
    /// indices must fall within 0..999.
    /// </summary>
    public bool[,] dirtGridMatrix = new bool[1000, 1000];
    /// <summary>
    /// Cells that ApplyDirt refuses to mark dirty; cleaning still clears them.
    /// </summary>
    public List<Cell> blockedDirtCells = new List<Cell>();
    public HashSet<EnemyAI> enemies = new HashSet<EnemyAI>();
    public HashSet<Cell> eggs = new HashSet<Cell>(new Cell.CellComparer());
    public List<Cell> outletsCells;
    /// <summary>
    /// Eggs count toward the cap together with live enemies.
    /// </summary>
    public bool isFullOfEnemies => enemies.Count + eggs.Count >= GameValues.Instance.MaxAliensPerRoom;
    public List<Cell> doorsCells;
    public List<Cell> wallCells;
    public HashSet<Cell> doorsCellsHashSet;
    public HashSet<Cell> wallCellsHashSet;
    public List<ModuleDoor> spaceshipDoors;
    public Collider canvasCollider;
    public ModuleDoor entranceDoor;

    public InkCanvas inkCanvas;
    public Vector3 centeredPosition;
    public Dictionary<Cell, bool> dirtGrid;
    public FloorShineController floorShineController;
    public List<PowerOutlet> outlets;
    public List<ModuleVentilationShaft> shafts = new List<ModuleVentilationShaft>();

    public FogofWar fogofWar;
    private float fogOfWarTimer = 0;

    public bool inactive;
    private float inactiveTime = 0;
    private List<Collider> colliders;
    private float cleanTime = 4;
    private float maxCleanTime = 4;

    /// <summary>
    /// The setter ignores repeated values and does nothing while emissiveFooter is null; Initialize
    /// writes the backing field directly.
    /// </summary>
    public RoomStatus Status
    {
        get { return status; }
        set
        {
            if (status != value && emissiveFooter != null)
            {
                status = value;
            }
        }
    }

    public float DirtPercentage { get => dirtPercentage; }
    public float SpawnTimer { get => spawnTimer; set => spawnTimer = value; }
    public bool IsDirty { get => isDirty; }
    /// <summary>
    /// Read once when the room object is created, so it stays null if MultiplayerManager.instance
    /// was not set by then.
    /// </summary>
    private MultiplayerManager multiplayerManager = MultiplayerManager.instance;

    /// <summary>
    /// Must run before Update, FixedUpdate or the dirt helpers, which depend on the grid, colliders
    /// and outlets built here.
    /// </summary>
    public void Initialize()
    {
        roomLighting = GetComponentInChildren<LightingRoom>();
        emissiveFooter = wallParent.GetComponent<Renderer>();
        floorShineController = floorParent.gameObject.AddComponent<FloorShineController>();
        cleanTime = maxCleanTime;

        centeredPosition = Vector3.zero;
        foreach (var pos in floorPos)
        {
            centeredPosition += pos;
        }
        // The centre is the plain average of the floor positions: floors at x 0 and 4 give x 2.
        centeredPosition /= floorPos.Count;
        InitializeDirtGrid();
        status = RoomStatus.Safe;
        outlets = new List<PowerOutlet>();
        foreach (var o in GetComponentsInChildren<PowerOutlet>())
        {
            outlets.Add(o);
        }
        colliders = new List<Collider>(GetComponentsInChildren<Collider>());
    }

    Plane[] planes;
    /// <summary>
    /// Only corridors are handled here: a corridor is put to sleep when none of its collider bounds
    /// touches the main camera's frustum.
    /// </summary>
    private void FixedUpdate()
    {
        if (styleType == RoomStyleType.Corridor)
        {
            bool shouldBeActive = true;
            try
            {
                planes = GeometryUtility.CalculateFrustumPlanes(CameraManager.Instance.camera);
                foreach (var c in colliders)
                {
                    if (GeometryUtility.TestPlanesAABB(planes, c.bounds))
                    {
                        shouldBeActive = false;
                        break;
                    }
                }
            }
            catch
            {
                // If the frustum test throws, for example with no camera, the corridor is treated
                // as visible and stays awake.
                shouldBeActive = false;
            }

            // Despite its name, a true flag here means nothing was visible and the room should go
            // inactive.
            if (shouldBeActive)
            {
                if (!inactive)
                    SetInactive(true);
            }
            else
            {
                if (inactive)
                {
                    SetInactive(false);
                }
            }
        }
    }
    float dirtCheckCounter = 0;
    bool setOnColor = false;

    /// <summary>
    /// Refreshes the footer light, then, while the game is not paused, runs the dirt, inactivity,
    /// core-status and neighbour-dirt timers.
    /// </summary>
    private void Update()
    {
        if (emissiveFooter)
        {
            var color = GameValues.Instance.lightStripOnColor;
            // A disabled room shows the off colour only when fog of war is not active on it;
            // otherwise its footer keeps the last colour set.
            if (status == RoomStatus.Disabled)
            {
                if (setOnColor)
                    setOnColor = false;
                if (fogofWar && !fogofWar.fogofWarActive)
                {
                    color = GameValues.Instance.lightStripOffCurrentColor;
                    emissiveFooter.material.SetColor("_EmissionColor", color);
                }
            }
            else
            {
                if (!setOnColor)
                    emissiveFooter.material.SetColor("_EmissionColor", GameValues.Instance.lightStripOnColor);
            }
        }

        if (!LoopManager.Instance.GamePaused)
        {
            dirtCheckCounter += Time.deltaTime;
            // The dirt count runs at most every half second, not every frame.
            if (dirtCheckCounter > 0.5f && dirtGrid != null)
            {
                CheckDirt();
                dirtCheckCounter = 0;
            }
            if (inactive)
            {
                inactiveTime += Time.deltaTime;
                // A sleeping room gets new dirt only while clean: once TimeToSpawnDirtInactiveRoom
                // passes, the master client scatters alien dirt on two floor tiles.
                if (!IsDirty && inactiveTime > GameValues.Instance.TimeToSpawnDirtInactiveRoom)
                {
                    inactiveTime = 0;
                    fogOfWarTimer = 0;
                    // Only the master client sends the buffered dirt RPCs; each client cleans its
                    // own doors and constructables locally.
                    if (PhotonNetwork.IsMasterClient)
                    {
                        RandomizeDirt(2);
                    }
                    foreach (var c in constructablesInRoom)
                    {
                        c.Clean(false);
                    }
                    foreach (var d in spaceshipDoors)
                    {
                        d.Clean(false);
                    }
                }
            }
            else
            {
                inactiveTime = 0;
            }

            if (styleType != RoomStyleType.Corridor)
            {
                // A non-corridor room with an energy core that is switched off and has active fog
                // of war goes to sleep after RoomDeactivateTime; any other state wakes it and
                // resets the timer.
                if (roomCore != null && !roomCore.isOn && fogofWar && fogofWar.fogofWarActive)
                {
                    if (!inactive)
                    {
                        fogOfWarTimer += Time.deltaTime;
                        if (fogOfWarTimer > GameValues.Instance.RoomDeactivateTime)
                        {
                            SetInactive(true);
                        }
                    }
                }
                else
                {
                    if (inactive)
                    {
                        SetInactive(false);
                    }
                    fogOfWarTimer = 0;
                }
            }

            // Status follows the core: on moves Disabled to Safe, off moves Safe to Disabled, and
            // any other status stays. A room without a core is always set Safe.
            if (roomCore != null)
            {
                if (roomCore.isOn && status == RoomStatus.Disabled)
                {
                    Status = RoomStatus.Safe;
                }
                else if (!roomCore.isOn && status == RoomStatus.Safe)
                {
                    Status = RoomStatus.Disabled;
                }
            }
            else
            {
                Status = RoomStatus.Safe;
            }
            // Roughly every 3 to 5 seconds an awake room runs the neighbour dirt pass.
            cleanTime -= Time.deltaTime;
            if (cleanTime <= 0 && !inactive)
            {
                StartCoroutine(CheckDirtyNeighbors());
                cleanTime = maxCleanTime + UnityEngine.Random.Range(-1f, 1f);
            }
        }
    }
    /// <summary>
    /// The status parameter here means the new inactive flag, not the room's RoomStatus.
    /// </summary>
    public void SetInactive(bool status)
    {
        inactiveTime = 0;
        fogOfWarTimer = 0;
        // Destroyed enemies compare equal to null under Unity's rules and are pruned before the
        // loops.
        enemies.RemoveWhere(o => o == null);
        if (status)
        {
            foreach (var e in enemies)
            {
                if (!e.inactive && e.keepActiveTimer <= 0)
                {
                    e.inactive = true;
                }
            }
            if (!Spaceship.Instance.IsTutorialLevel && styleType != RoomStyleType.Corridor)
            {
                if (roomCore != null)
                {
                    foreach (var d in spaceshipDoors)
                    {
                        d.photonView.RPC("CleanRPC", RpcTarget.All, false, true);
                    }
                    foreach (var c in constructablesInRoom)
                    {
                        c.photonView.RPC("CleanRPC", RpcTarget.All, false, true);
                    }
                }
            }
            // Overrides the reset above so the fog timer restarts 2 seconds short of
            // RoomDeactivateTime.
            fogOfWarTimer = GameValues.Instance.RoomDeactivateTime - 2;
        }
        else
        {
            foreach (var e in enemies)
            {
                if (e.inactive)
                {
                    e.inactive = false;
                }
                // Cockroaches still inside an egg keep their GameObject off when the room wakes.
                if (e is Cockroach && !(e as Cockroach).insideEgg)
                {
                    e.gameObject.SetActive(true);
                }
            }
        }
        this.inactive = status;
    }
    /// <summary>
    /// Only a dirty cell is examined: its 3x3 block, itself included, is scanned in dirtGridMatrix,
    /// and the scan stops once two dirty cells are found.
    /// </summary>
    IEnumerator CheckAndDirty(Cell key)
    {
        List<Cell> neighborCells = new List<Cell>();
        if (dirtGrid[key])
        {
            var currentCell = key;
            neighborCells.Clear();
            // With the centre cell dirty, a result of one cell means it has no dirty neighbour.
            for (short i = (short)(currentCell.x - 1); i <= currentCell.x + 1; i++)
            {
                if (neighborCells.Count > 1)
                {
                    break;
                }
                for (short j = (short)(currentCell.y - 1); j <= currentCell.y + 1; j++)
                {
                    if (neighborCells.Count > 1)
                    {
                        break;
                    }
                    var c = new Cell(i, j);
                    if (dirtGridMatrix[c.x, c.y])
                    {
                        neighborCells.Add(c);
                    }
                }
            }
        }

        // When at most one dirty cell was found, the master client paints water at it with a
        // buffered RPC, rotation 0 and scale 0.03. A clean cell finds nothing and sends nothing.
        if (neighborCells.Count <= 1 && PhotonNetwork.IsMasterClient)
        {
            foreach (var cell in neighborCells)
            {
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllBuffered, DirtType.Water, PaintDirtManager.Instance.CellToWorldPosition(cell), 0f, (float)0.03);
            }
        }

        // The work above runs synchronously when the coroutine starts; this yield only ends it a
        // frame later.
        yield return 0;
    }
    /// <summary>
    /// Starts one CheckAndDirty per room cell, all of which finish before the first yield.
    /// </summary>
    IEnumerator CheckDirtyNeighbors()
    {
        if (dirtGrid != null)
        {
            foreach (var key in dirtGridList)
            {
                StartCoroutine(CheckAndDirty(key));
            }
        }
        yield return 0;
    }
    /// <summary>
    /// Breadth-first search from this room that crosses only doors that are open and not dirty; the
    /// result lists this room first.
    /// </summary>
    public List<ShipRoom> ReachableRooms()
    {
        List<ShipRoom> queue = new List<ShipRoom> { this };
        List<ShipRoom> reachableRooms = new List<ShipRoom>();
        while (queue.Count > 0)
        {
            ShipRoom currentRoom = queue[0];
            reachableRooms.Add(currentRoom);
            queue.Remove(currentRoom);
            foreach (ModuleDoor door in currentRoom.spaceshipDoors)
            {
                // Dirty or closed doors cut off the rooms behind them for this search.
                if (!door.IsDirty && door.IsOpened)
                {
                    foreach (ShipRoom connectedRoom in door.ConnectedRooms)
                    {
                        if (!queue.Contains(connectedRoom) && !reachableRooms.Contains(connectedRoom))
                        {
                            queue.Add(connectedRoom);
                        }
                    }
                }

            }
        }
        return reachableRooms;
    }
    /// <summary>
    /// Spreads each floor tile into dirt cells by sampling a square of points around its position
    /// and mapping each point to a dirt grid cell; shared cells are added once.
    /// </summary>
    private void InitializeDirtGrid()
    {
        dirtGrid = new Dictionary<Cell, bool>(new Cell.CellComparer());
        var cellSize = PaintDirtManager.cellSize;
        // This ratio is how many dirt cells span one construction cell: a ratio of 4 samples
        // offsets -2..2, giving 5 by 5 points per tile.
        var relation = ConstructionGrid.cellsize / PaintDirtManager.cellSize;
        foreach (var pos in floorPos)
        {
            for (float i = -(relation / 2); i <= relation / 2; i++)
            {
                for (float j = -(relation / 2); j <= relation / 2; j++)
                {
                    var localPos = new Vector3(pos.x + i * cellSize, pos.y, pos.z + j * cellSize);
                    Cell gridPos = PaintDirtManager.Instance.WorldToDirtGridPos(localPos);
                    if (!dirtGrid.ContainsKey(gridPos))
                    {
                        dirtGrid.Add(gridPos, false);
                        dirtGridList.Add(gridPos);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Dirtying skips blocked cells, and cells outside this room are ignored; the dictionary and
    /// matrix are updated together.
    /// </summary>
    public void ApplyDirt(Cell gridPosition, bool clean = false)
    {
        if (!clean && dirtGrid.ContainsKey(gridPosition) && blockedDirtCells.Contains(gridPosition))
        {
            return;
        }
        if (dirtGrid.ContainsKey(gridPosition))
        {
            dirtGrid[gridPosition] = !clean;
            dirtGridMatrix[gridPosition.x, gridPosition.y] = !clean;
        }
    }
    /// <summary>
    /// Counts dirty cells and stops as soon as DirtThreshold is reached, marking the room dirty
    /// without touching spawnTimer.
    /// </summary>
    private void CheckDirt()
    {
        float dirtCounter = 0;
        foreach (var item in dirtGrid)
        {
            if (item.Value)
                dirtCounter++;
            // With a threshold of 10 and 5 dirty cells the loop ends with no change to isDirty;
            // only a fully clean grid clears it below.
            if (dirtCounter >= GameValues.Instance.DirtThreshold)
            {
                isDirty = true;
                return;
            }
        }

        // Below the threshold each check resets the spawn timer to a fresh egg cooldown.
        spawnTimer = GameValues.Instance.GetEggSpawnCooldown();

        // Cleaning the last cell of a dirty room wipes the ink canvas, starts the floor shine and
        // clears the dirty flag.
        if (dirtCounter <= 0 && isDirty)
        {
            inkCanvas.ResetPaint();
            floorShineController.StartShine();
            isDirty = false;
        }
    }
    public List<Vector3> DirtWorldPosition()
    {
        PaintDirtManager paintDirtManager = PaintDirtManager.Instance;
        List<Vector3> dirtPositions = new List<Vector3>();
        foreach (var pair in dirtGrid)
        {
            if (pair.Value)
            {
                dirtPositions.Add(paintDirtManager.CellToWorldPosition(pair.Key));
            }
        }
        return dirtPositions;
    }
    public List<Cell> DirtPositions()
    {
        List<Cell> dirtPositions = new List<Cell>();
        foreach (var pair in dirtGrid)
        {
            if (pair.Value)
            {
                dirtPositions.Add(pair.Key);
            }
        }
        return dirtPositions;
    }
    /// <summary>
    /// Picks uniformly from all room cells, dirty or clean; dirtGrid must be non-empty.
    /// </summary>
    public Vector3 GetRandomPosInsideRoom()
    {
        var cells = new List<Cell>(dirtGrid.Keys);
        var index = UnityEngine.Random.Range(0, dirtGrid.Count);
        var cell = cells[index];
        return PaintDirtManager.Instance.CellToWorldPosition(cell);
    }
    private Dictionary<ShipRoom, int> distanceFromOtherRooms = new Dictionary<ShipRoom, int>();
    /// <summary>
    /// Hop distance by breadth-first search through every door, open or not; it is computed on the
    /// first call with an empty cache and then reused.
    /// </summary>
    public Dictionary<ShipRoom, int> DistanceFromOtherRooms()
    {
        if (distanceFromOtherRooms == null)
        {
            distanceFromOtherRooms = new Dictionary<ShipRoom, int>();
        }

        // Breadth-first order means the first distance stored for a room is already the shortest;
        // this room is 0, its door neighbours 1.
        if (distanceFromOtherRooms.Count == 0)
        {
            Queue<ShipRoom> queue = new Queue<ShipRoom>();
            distanceFromOtherRooms[this] = 0;
            queue.Enqueue(this);

            while (queue.Count > 0)
            {
                ShipRoom currentRoom = queue.Dequeue();
                foreach (ModuleDoor door in currentRoom.spaceshipDoors)
                {
                    foreach (ShipRoom connectedRoom in door.ConnectedRooms)
                    {
                        if (!queue.Contains(connectedRoom) && !distanceFromOtherRooms.ContainsKey(connectedRoom))
                        {
                            queue.Enqueue(connectedRoom);
                            if (!distanceFromOtherRooms.ContainsKey(connectedRoom) || distanceFromOtherRooms[currentRoom] + 1 < distanceFromOtherRooms[connectedRoom])
                            {
                                distanceFromOtherRooms[connectedRoom] = distanceFromOtherRooms[currentRoom] + 1;
                            }
                        }
                    }
                }
            }
        }

        return distanceFromOtherRooms;
    }

    /// <summary>
    /// Returns the first outlet on that grid cell, or null when none matches.
    /// </summary>
    public PowerOutlet GetOutlet(Cell gridPos)
    {
        return outlets.Find(obj => obj.gridPos == gridPos);
    }
    public bool HasAnyPlayerInside()
    {
        for (int i = 0; i < multiplayerManager.playerCharacters.Count; i++)
        {
            var p = multiplayerManager.playerCharacters[i];
            if (p == null)
            {
                continue;
            }
            if (p.lastRoom == this)
            {
                return true;
            }
        }
        return false;
    }
    public bool HasAnyAliensInside()
    {
        foreach (EnemyAI e in SpawnManager.Instance.Enemies)
        {
            if (e.lastRoom == this)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Unlike HasAnyAliensInside, this skips null entries in the enemy list.
    /// </summary>
    public List<Transform> AliensInside()
    {
        List<Transform> aliens = new List<Transform>();
        foreach (EnemyAI e in SpawnManager.Instance.Enemies)
        {
            if (e != null && e.lastRoom == this)
            {
                aliens.Add(e.transform);
            }
        }
        return aliens;
    }

    /// <summary>
    /// Splats alien dirt around the first amount floor positions through buffered RPCs, so late
    /// joiners receive them too.
    /// </summary>
    public void RandomizeDirt(int amount)
    {
        var scale = 0.05f;
        var radius = 1f;
        var minInstances = 6f;
        var maxInstances = 10f;
        foreach (var pos in floorPos)
        {
            amount--;
            if (amount < 0)
            {
                break;
            }
            var p = pos;
            // The bound is redrawn on each pass, so every tile gets at least 6 splats and at most
            // 10.
            for (int j = 0; j < UnityEngine.Random.Range(minInstances, maxInstances); j++)
            {
                var deviation = UnityEngine.Random.insideUnitCircle * radius;
                // Offsets add up, so each splat drifts a further random step of up to radius 1
                // from the previous one.
                p.x += deviation.x;
                p.z += deviation.y;
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllBuffered, DirtType.Alien, p, UnityEngine.Random.Range(0f, 360f), scale);
            }
        }
    }
    /// <summary>
    /// In the editor, blocked cells are drawn blue, dirty ones red and clean ones white.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (dirtGrid != null)
        {
            foreach (var item in dirtGrid)
            {
                var p = PaintDirtManager.Instance.CellToWorldPosition(item.Key);
                if (blockedDirtCells.Contains(item.Key))
                {
                    Gizmos.color = Color.blue;
                }
                else
                {
                    Gizmos.color = item.Value ? Color.red : Color.white;
                }
                Gizmos.DrawSphere(p, 0.2f);
            }
        }
    }
}
