/*
 * Queues dirt and cleaning paint requests that arrive locally or by Photon RPC, then drains a
 * batch of them each frame in Update, stamping each onto the ship rooms' dirt grids and their
 * InkPainter canvases. The DirtFloor overloads fill in defaults and push into incomingRequests.
 * Update drops near-duplicates, splits the rest into priority and normal queues, and calls Paint
 * on as many as the frame budget allows. Paint resolves the target rooms, marks each covered cell
 * dirty or clean, spawns trash bags on the master client as cleaned cells add up, and raycasts
 * onto the room canvas.
 */
using System.Collections.Generic;
using Es.InkPainter;
using Photon.Pun;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Instance via PaintDirtManager.Instance paintings RPC via PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.All, dirtType, positionToDirty);
/// </summary>
public class PaintDirtManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to run Awake is the one every other script reaches.
    /// </summary>
    public static PaintDirtManager Instance;
    /// <summary>
    /// Recomputed on every access from ConstructionGrid.cellsize, so the dirt grid always has four
    /// cells per construction cell along each axis.
    /// </summary>
    public static float cellSize => ConstructionGrid.cellsize / 4f; //divide it by 4 to get the cell size of the dirt grid (be aware of caching the value)
    public PhotonView photonView;
    /// <summary>
    /// Keyed by dirt type. Each entry supplies the texture, colour and default angle and scale for
    /// that type, and a type with no entry makes Paint and the short DirtFloor overloads throw
    /// KeyNotFoundException.
    /// </summary>
    [SerializeField] public Dictionary<DirtType, Brush> brushes;
    //priority pra coisas que o player tá em cima, coisas com menos priority vai fazendo aos poucos por lag

    public Queue<PaintRequest> incomingRequests = new Queue<PaintRequest>();
    public Queue<PaintRequest> requests = new Queue<PaintRequest>();
    public Queue<PaintRequest> priorityRequests = new Queue<PaintRequest>();

    /// <summary>
    /// number of paint requests processed per frame
    /// </summary>
    private int processThisFrame = 20; //When you have a floor, depending on how big that floor is, the amount your get should be something like size*4

    /// <summary>
    /// Read by NeedsToPaintPosition as the last paint time per dirt cell; a cell with no entry
    /// reads as time 0.
    /// </summary>
    private Dictionary<Cell, float> gridUpdateTimerDict = new Dictionary<Cell, float>(new Cell.CellComparer());

    /// <summary>
    /// Grows by trashDecreaseFactor after every trash bag, raising the number of cleaned cells
    /// needed for the next bag.
    /// </summary>
    private float decreaseFactorTrashBags = 0;
    /// <summary>
    /// Counts cleaned cells since the last trash bag, across all Paint calls and rooms.
    /// </summary>
    private int cleanCount = 0;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        photonView = GetComponent<PhotonView>();
    }

    void Update()
    {
        //send all incoming requests to either the priority or normal queue
        for (int i = 0; i < incomingRequests.Count; i++)
        {
            PaintRequest request = incomingRequests.Dequeue();

            //if there is a similar request already in the queue, ignore the new one, this avoids unnecessary duplicates
            if (QueueComplement.HasSimilar(requests, request) || QueueComplement.HasSimilar(priorityRequests, request))
                continue;

            if (request.priority)
                priorityRequests.Enqueue(request);
            else
                requests.Enqueue(request);
        }

        //if the queues are too big, process more requests per frame
        if (priorityRequests.Count + requests.Count > 20)
            processThisFrame += (priorityRequests.Count + requests.Count) / 10;
        else
            processThisFrame = 20;

        //handle all the requests, prioritizing the priority queue
        var queueToProcess = priorityRequests;
        // The budget grows by a tenth of the backlog on every frame the backlog stays above 20,
        // and it drops back to 20 only once the backlog shrinks. For example, 60 waiting requests
        // add 6 per frame, giving 26, then 32, then 38.
        for (int i = 0; i < processThisFrame; i++)
        {
            // The priority queue is drained first. Once it is empty the rest of the budget goes to
            // the normal queue, and the loop stops early when both queues are empty.
            if (queueToProcess == priorityRequests && priorityRequests.Count == 0)
                queueToProcess = requests;

            if (queueToProcess == requests && requests.Count == 0)
                break;

            Paint(queueToProcess.Dequeue());
        }
    }

    /// <summary>
    /// Adds one or more dirt cells to be processed to the queue
    /// if you want to call this on the client side, use a RPC
    /// </summary>
    [PunRPC]
    public void DirtFloor(DirtType dirtType, Vector3 position)
    {
        // Uses the brush's configured RotateAngle and Scale as defaults. Every short overload ends
        // in the full overload with priority true, sourcePos equal to position and no room names.
        DirtFloor(dirtType, position, brushes[dirtType].RotateAngle, brushes[dirtType].Scale);
    }

    /// <summary>
    /// Adds one or more dirt cells to be processed to the queue
    /// if you want to call this on the client side, use a RPC
    /// </summary>
    [PunRPC]
    public void DirtFloor(DirtType dirtType, Vector3 position, float angle)
    {
        DirtFloor(dirtType, position, angle, brushes[dirtType].Scale);
    }

    /// <summary>
    /// Adds one or more dirt cells to be processed to the queue
    /// if you want to call this on the client side, use a RPC
    /// </summary>
    [PunRPC]
    public void DirtFloor(DirtType dirtType, Vector3 position, float angle, float scale)
    {
        DirtFloor(dirtType, position, angle, scale, true);
    }

    /// <summary>
    /// Adds one or more dirt cells to be processed to the queue
    /// if you want to call this on the client side, use a RPC
    /// </summary>
    [PunRPC]
    public void DirtFloor(DirtType dirtType, Vector3 position, float angle, float scale, bool priority)
    {
        DirtFloor(dirtType, position, angle, scale, priority, position, null);
    }

    /// <summary>
    /// Batch form that sends many stamps in one RPC. Positions and angles are paired by index,
    /// extra entries in the longer array are dropped, and a null array enqueues nothing.
    /// </summary>
    [PunRPC]
    public void DirtFloor(DirtType dirtType, Vector3[] position, float[] angle, float scale, bool priority)
    {
        if (position == null || angle == null)
            return;

        int count = Mathf.Min(position.Length, angle.Length);
        for (int i = 0; i < count; i++)
        {
            incomingRequests.Enqueue(new PaintRequest(dirtType, position[i], angle[i], scale, priority, position[i], null));
        }
    }

    /// <summary>
    /// Adds one or more dirt cells to be processed to the queue
    /// if you want to call this on the client side, use a RPC
    /// </summary>
    [PunRPC]
    public void DirtFloor(DirtType dirtType, Vector3 position, float angle, float scale, bool priority, Vector3 sourcePos, string[] rooms = null)
    {
        // Only enqueues; painting happens later in Update, so the grid never changes within this
        // call.
        incomingRequests.Enqueue(new PaintRequest(dirtType, position, angle, scale, priority, sourcePos, rooms));
    }

    /// <summary>
    /// Returns if there is a room and its been 1 second, helps reducing the amount of calls to the paint manager to clean and helps with the latency as its latency use to be 1s.
    /// </summary>
    public bool NeedsToPaintPosition(DirtType dirtType, Vector3 position, float angle, float scale, bool priority)
    {
        Cell cell = WorldToDirtGridPos(position);

        float time = 0;
        // A cell with no timer entry reads as time 0, so every position is rejected during the
        // first second after the level loads.
        gridUpdateTimerDict.TryGetValue(cell, out time);

        if (Time.timeSinceLevelLoad - time < 1)
            return false;

        var room = RoomManager.Instance.GetRoomThatContains(cell);

        // Returns true only for a cell that is in a room's dirt grid and whose dirtGridMatrix
        // entry is false; angle, scale, priority and dirtType don't affect the result.
        if (room == null || !room.dirtGrid.ContainsKey(cell) || room.dirtGridMatrix[cell.x, cell.y])
            return false;

        return true;
    }

    public void Paint(PaintRequest paint)
    {
        Brush brush = new Es.InkPainter.Brush(brushes[paint.dirtType].BrushTexture, paint.scale, brushes[paint.dirtType].Color);
        brush.RotateAngle = -paint.angle;
        // A brush whose red channel is below 1 counts as a cleaning brush. That switches the
        // covered cells to clean, widens the radius and counts cells toward trash bags.
        bool cleaning = brush.Color.r < 1;

        Cell startCell = WorldToDirtGridPos(paint.position);

        List<ShipRoom> rooms = new List<ShipRoom>();

        //if there is no room specified find the closest rooms
        if (paint.rooms == null || paint.rooms.Length == 0)
        {
            ShipRoom r = RoomManager.Instance.GetRoomThatContains(startCell);

            if (r != null)
                rooms.Add(r);
        }
        else
        {
            // Named rooms are looked up by GameObject name. Names that don't match an object with
            // a ShipRoom are skipped, and if none match, the radius fallback below still runs.
            foreach (var room in paint.rooms)
            {
                GameObject roomObject = GameObject.Find(room);
                ShipRoom shipRoom = roomObject != null ? roomObject.GetComponent<ShipRoom>() : null;

                if (shipRoom != null)
                    rooms.Add(shipRoom);
            }
        }

        if (rooms.Count == 0)
        {
            // Last resort: the room of the nearest mapped cell within 4 dirt cells of the start
            // cell. If there is no such room, the request paints nothing.
            ShipRoom r = RoomManager.Instance.GetCloseRoomInRadius(startCell, 4);

            if (r != null)
                rooms.Add(r);
        }

        foreach (var room in rooms)
        {
            //cleaning brush is bigger than dirty brush because of its linerender
            float radius = brush.Scale * (cleaning ? 23 : 20);
            // The bounding square comes from a world-space offset of radius and is then clamped to
            // the room's matrix bounds, so the indices below stay inside dirtGridMatrix.
            Cell minRadius = WorldToDirtGridPos(paint.position - new Vector3(radius, 0, radius));
            Cell maxRadius = WorldToDirtGridPos(paint.position + new Vector3(radius, 0, radius));

            //only visit cells that can belong to the room's dirt grid
            int minX = Mathf.Max(minRadius.x, 0);
            int minY = Mathf.Max(minRadius.y, 0);
            int maxX = Mathf.Min(maxRadius.x, room.dirtGridMatrix.GetLength(0) - 1);
            int maxY = Mathf.Min(maxRadius.y, room.dirtGridMatrix.GetLength(1) - 1);

            // Loops over short coordinates because Cell stores short x and y.
            for (short x = (short)minX; x <= maxX; x++)
            {
                for (short y = (short)minY; y <= maxY; y++)
                {
                    Cell gridCell = new Cell(x, y);

                    // Within the square, only cells whose grid distance from startCell is at most
                    // radius are touched, which gives a disc.
                    if (Vector2.Distance(new Vector2(gridCell.x, gridCell.y), new Vector2(startCell.x, startCell.y)) > radius)
                        continue;

                    // Only cells that were dirty are counted, so cleaning an already clean cell
                    // never advances toward a trash bag.
                    if (cleaning && room.dirtGrid.ContainsKey(gridCell) && room.dirtGrid[gridCell])
                    {
                        cleanCount++;
                    }

                    // Only the master client spawns bags, so each bag is created once for
                    // everyone. For example, with cellsToTrashBags 10 and trashDecreaseFactor 2,
                    // the first bag comes at 10 cleaned cells, the next at 12, then 14.
                    if (PhotonNetwork.IsMasterClient && cleanCount >= GameValues.Instance.cellsToTrashBags + decreaseFactorTrashBags)
                    {
                        bool morph = false;

                        if (ChallengeManager.Instance.ObjectMorph != null && ChallengeManager.Instance.ObjectMorph.GetInvocationList().Length > 0 &&
                            ChallengeManager.Instance.HasActiveChallengeOfType(ChallengeType.ObjectMorph))
                        {
                            foreach (ChallengeObjectMorph challenge in ChallengeManager.Instance.GetAllActiveChallengesOfType(ChallengeType.ObjectMorph))
                            {
                                if(!challenge.morphAll)
                                {
                                    // Find returns null when no object has that name, and Unity
                                    // converts a null object to false, so such a challenge is
                                    // skipped unless it morphs everything.
                                    if (challenge.objectsToMorph.Find(go => go.name == "GrabObject_Trash") == false)
                                        continue;
                                }

                                morph = true;
                            }
                        }

                        if (morph)
                        {
                            // With an active morph challenge, the bag is handed to the ObjectMorph
                            // handlers instead of being spawned directly.
                            ChallengeManager.Instance.ObjectMorph.Invoke(this, "GrabObject_Trash", paint.position, Quaternion.identity);
                        }
                        else
                        {
                            PhotonNetwork.InstantiateSceneObject("GrabObject_Trash", paint.position, Quaternion.identity, 0);
                        }
                        
                        // Raising the threshold and zeroing the counter here means each later bag
                        // needs more cleaned cells.
                        decreaseFactorTrashBags += GameValues.Instance.trashDecreaseFactor;
                        cleanCount = 0;
                    }

                    // Runs for every cell in the disc, whether or not a bag was spawned.
                    room.ApplyDirt(gridCell, cleaning);
                }
            }

            //shoot the ray
            Ray ray = new Ray(paint.position + Vector3.up, Vector3.down);
            // Casts from one unit above the paint point straight down, up to 10 units, against
            // this room's canvas collider only. A miss leaves the texture untouched, but the grid
            // changes made above still stand.
            if (room.canvasCollider.Raycast(ray, out RaycastHit hit, 10))
            {
                room.inkCanvas.Paint(brush, hit);
            }
        }
    }

    public bool IsDirty(Vector3 worldPos)
    {
        Cell cell = WorldToDirtGridPos(worldPos);
        var room = RoomManager.Instance.GetRoomThatContains(cell);

        // The room is found through the map built from dirt grid keys, so the cell is normally
        // present in that room's dirtGrid.
        if (room != null)
            return room.dirtGrid[cell];

        return false;
    }

    public Cell WorldToDirtGridPos(Vector3 position) //pode usar esse
    {
        Cell cell = new Cell();

        // Rounds to the nearest dirt cell and casts to short. For example, with a cellSize of
        // 0.25, x = 1.1 gives 4.4, which rounds to cell 4, and z = -0.2 gives -0.8, which rounds
        // to -1.
        cell.x = (short)Mathf.RoundToInt(position.x / cellSize);
        cell.y = (short)Mathf.RoundToInt(position.z / cellSize);

        return cell;
    }

    public Vector3 CellToWorldPosition(Cell position) //pode usar esse
    {
        // Inverse of WorldToDirtGridPos up to rounding: returns the cell's centre at height 0.
        return new Vector3(position.x * cellSize, 0, position.y * cellSize);
    }
}
