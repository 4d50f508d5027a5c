/*
 * Builds the scene for a procedurally generated spaceship from the tile grid and room graph held
 * by the parent SpaceshipGenerator, and keeps every Photon client in step while doing it. Each
 * client calls Initialize, which reports readiness to the master client. Once every player has
 * reported, the master broadcasts a fixed sequence of RPCs, each building one layer on all
 * clients: room parents, tiles and walls, doors and porch, combined meshes, materials, paintable
 * dirt canvases, nav meshes, fog-of-war polygons, outlets, shafts, exterior decoration, ShipRoom
 * data and item drops. Later steps read objects made by earlier ones, so the order matters.
 * Networked objects are spawned only inside master-client branches; purely visual pieces are
 * instantiated locally on each client. Each step raises loadingStage, which loadingFinished
 * compares with loadingSteps.
 */
using Es.InkPainter;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using PaintSet = Es.InkPainter.InkCanvas.PaintSet;

/// <summary>
/// Scene-wide singleton that turns generator output into GameObjects; most steps are PunRPC methods
/// meant to run on every client in the order GenerateRoutine sends them.
/// </summary>
public class Spaceship : MonoBehaviourPun
{
    /// <summary>
    /// Set in Awake, so the most recently awakened Spaceship wins; loadingFinished reads through it
    /// rather than through this.
    /// </summary>
    public static Spaceship Instance;

    /// <summary>
    /// Networked door prefabs, spawned by name through PhotonNetwork.InstantiateSceneObject, so
    /// only the prefab's name is used at run time.
    /// </summary>
    public GameObject prefabSingleDoor;
    public GameObject prefabDoubleDoor;
    public GameObject prefabTubeDoor;
    public GameObject prefabTubeDoubleDoor;

    /// <summary>
    /// Floor-frame pieces placed locally under each door opening on every client, matching the four
    /// networked door kinds above.
    /// </summary>
    public GameObject prefabFloorSingleDoor;
    public GameObject prefabFloorDoubleDoor;
    public GameObject prefabFloorTubeDoor;
    public GameObject prefabFloorTubeDoubleDoor;

    public GameObject prefabGenerator;
    public GameObject prefabOutlet;
    public GameObject prefabOutletWire;
    public GameObject prefabVentilationShaft;
    public GameObject prefabPorch;
    public GameObject prefabShop;
    public GameObject prefabFaucet;

    public GameObject prefabInferiorExternalSpaceship;
    public GameObject prefabExternalWall1;
    public GameObject prefabExternalWall2;
    public GameObject prefabExternalCorner;
    public GameObject prefabExternalAntenna;
    public GameObject prefabExternalClothes;
    public GameObject prefabExternalVent;

    /// <summary>
    /// References filled only on the master client during RandomizeDrops; batteryFirstRoom is set
    /// on both the tutorial path and the normal path, the others only on the tutorial path.
    /// </summary>
    [HideInInspector]
    public GrabObject batteryFirstRoom;
    [HideInInspector]
    public GrabObject batterySecondRoom;
    [HideInInspector]
    public GrabObject recyclerBoxFirstRoom;
    /// <summary>
    /// World position of the entrance room's second outlet; it stays at its default unless the
    /// tutorial entrance room has at least two outlets.
    /// </summary>
    [HideInInspector]
    public Vector3 outletToBuildRecycler;
    [HideInInspector]
    public Bucket bucketInPorch;
    [HideInInspector]
    public Broom broomInTutorial;
    [HideInInspector]
    public GrabObject hortaBoxSecondRoom;
    [HideInInspector]
    public ModuleCouch tutorialSofa;

    public Material dirtCanvasFloorMaterial;
    public Material fogOfWarMaterial;
    /// <summary>
    /// Texture names and paint flags copied into a fresh PaintSet for every room's dirt canvas in
    /// CreateDirtFloor.
    /// </summary>
    public PaintSet paintData;

    /// <summary>
    /// Surfaces cleared and rebuilt in BakeNavMeshes, after all floors and doors exist and the dirt
    /// overlays are marked to be ignored.
    /// </summary>
    public List<NavMeshSurface> navMeshes;

    /// <summary>
    /// Looked up by RoomStyleType; every styleType used by a room, plus LivingRoom for the entrance
    /// floor, needs a matching entry or the later prefab reads fail.
    /// </summary>
    public List<RoomStyle> styles;
    /// <summary>
    /// Items laid out on the porch in the non-tutorial drop; null entries are removed first, and
    /// only indices 0 and 1 get distinct spots.
    /// </summary>
    public List<InstantiateObject> porchInitialObjects;

    /// <summary>
    /// Fetched from the parent on every access, so this object must stay a child of the
    /// SpaceshipGenerator.
    /// </summary>
    public SpaceshipGenerator generator => transform.parent.GetComponent<SpaceshipGenerator>();

    /// <summary>
    /// Progress counter raised by each build step; the full sequence adds 15 (twelve steps add one,
    /// AddShipRoomData adds three).
    /// </summary>
    public int loadingStage;
    public int loadingSteps;

    /// <summary>
    /// True once the stage count reaches loadingSteps; with 15 steps in total this happens only
    /// after RandomizeDrops if loadingSteps is 15.
    /// </summary>
    public bool loadingFinished => Instance.loadingStage >= Instance.loadingSteps;

    /// <summary>
    /// A ship counts as the tutorial when the generator's ship size equals its mini room count;
    /// several drop and dirt rules branch on this.
    /// </summary>
    public bool IsTutorialLevel => generator.GetShipSize() == generator.numberOfRoomsMini;

    /// <summary>
    /// Shaft count and candidate rooms for InstantiateVentilationShafts, either set there by
    /// default or filled in by a ChallengeManager.MoreShafts handler.
    /// </summary>
    public int shaftCounter;
    public List<SpaceshipNode> nodesToAddShaft;

    public void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Every client calls this; the master also sends the RPC to itself, so its own call counts
    /// toward the ready total that GenerateRoutine waits for.
    /// </summary>
    public void Initialize()
    {
        photonView.RPC("PlayerFinished", RpcTarget.MasterClient);

        if (PhotonNetwork.IsMasterClient)
        {
            StartCoroutine(GenerateRoutine());
        }
    }

    int playersReadyToInitialize;
    /// <summary>
    /// Ready counter kept only on the master client, raised once per PlayerFinished RPC.
    /// </summary>
    [PunRPC]
    public void PlayerFinished()
    {
        playersReadyToInitialize++;
    }

    IEnumerator GenerateRoutine()
    {
        // Polls every half second and only proceeds once the ready count reaches the player
        // count.
        while (PhotonNetwork.PlayerList.Length > playersReadyToInitialize)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // Five seconds are spread evenly over the steps; with loadingSteps of 10 each pause lasts
        // 0.5 s.
        float loadingTime = 5;

        // AllViaServer routes every step through the server, so all clients, the master included,
        // receive the steps in the order they are sent here.
        photonView.RPC("CreateRoomParents", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("InstantiateAllTiles", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("InstantiateDoors", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("CombineMeshes", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("RandomizeRoomMaterials", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("CreateDirtFloor", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("BakeNavMeshes", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("CreateFogOfWar", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("InstantiateOutlets", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("InstantiateVentilationShafts", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("InstantiateExternalDecoration", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("AddShipRoomData", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
        photonView.RPC("RandomizeDrops", RpcTarget.AllViaServer);
        yield return new WaitForSeconds(loadingTime / loadingSteps);
    }

    [PunRPC]
    void CreateRoomParents()
    {
        // Creates one Transform per room with a ShipRoom component plus Floor and Walls children,
        // which the tile steps later fill with prefab pieces.
        foreach (var room in generator.roomNodes)
        {
            // The name concatenates rect and generatorPos without separators; rect (3,12) with
            // generatorPos (5,7) gives "Room-312-57". Doors and generators receive only this name
            // string as instantiation data.
            room.transform = new GameObject("Room-" + room.rect.x + room.rect.y + "-" + room.generatorPos.x + room.generatorPos.y).GetComponent<Transform>();
            room.transform.parent = transform;
            ShipRoom shipRoom = room.transform.gameObject.AddComponent<ShipRoom>();

            // The Floor child always gets a CombineMeshes component, so CreateDirtFloor can later
            // read a merged mesh from floorParent.
            room.floorParent = new GameObject("Floor").GetComponent<Transform>();
            room.floorParent.parent = room.transform;
            room.floorParent.gameObject.AddComponent<CombineMeshes>();
            shipRoom.floorParent = room.floorParent;
            
            room.wallParent = new GameObject("Walls").GetComponent<Transform>();
            room.wallParent.parent = room.transform;
            // Corridor walls are not combined; RandomizeRoomMaterials copes with this by checking
            // for a missing MeshRenderer on wallParent.
            if (!room.isCorridor)
                room.wallParent.gameObject.AddComponent<CombineMeshes>();
            shipRoom.wallParent = room.wallParent;
        }

        loadingStage++;
    }

    /// <summary>
    /// The tile predicates truncate float coordinates to ints and index generator.matrix directly,
    /// so callers must keep x and y inside the grid.
    /// </summary>
    bool IsEmpty(float x, float y)
    {
        return generator.matrix[(int)x, (int)y] == Tile.Empty;
    }

    /// <summary>
    /// Generator and outlet tiles count as floor here, so walls, corners and fog outlines treat
    /// those cells as walkable.
    /// </summary>
    bool IsFloor(float x, float y)
    {
        return generator.matrix[(int)x, (int)y] == Tile.Floor || generator.matrix[(int)x, (int)y] == Tile.Generator || generator.matrix[(int)x, (int)y] == Tile.Outlet;
    }

    bool IsWall(float x, float y)
    {
        return generator.matrix[(int)x, (int)y] == Tile.Wall;
    }

    bool IsWallOrDoor(float x, float y)
    {
        return generator.matrix[(int)x, (int)y] == Tile.Wall || generator.matrix[(int)x, (int)y] == Tile.Door;
    }

    bool IsDoor(float x, float y)
    {
        return generator.matrix[(int)x, (int)y] == Tile.Door;
    }

    /// <summary>
    /// Scans every path of every room for a tube door whose door cell or tube cell matches; the
    /// break leaves only the inner loop, but the flag stays true.
    /// </summary>
    bool IsTubeDoor(float x, float y)
    {
        var isTubeDoor = false;

        foreach (var fromNode in generator.roomNodes)
        {
            foreach (var path in fromNode.paths)
            {
                if (path.tubeDoor)
                {
                    if (((int)path.doorPos.x == (int)x && (int)path.doorPos.y == (int)y) ||
                        ((int)path.tubeDoorPos.x == (int)x && (int)path.tubeDoorPos.y == (int)y))
                    {
                        isTubeDoor = true;
                        break;
                    }
                }
            }
        }

        return isTubeDoor;
    }

    /// <summary>
    /// Maps grid cell (x, y) to world (x, 0, y) scaled by the cell size; with cellsize 2, cell (3,
    /// 4) lands at (6, 0, 8). Fractional inputs give midpoints between cells.
    /// </summary>
    Vector3 CellToWorldPos(float x, float y)
    {
        return new Vector3(x * ConstructionGrid.cellsize, 0, y * ConstructionGrid.cellsize);
    }

    /// <summary>
    /// For every floor cell, places a floor tile, then looks at the 8 neighbours to add straight
    /// wall pieces and corner pieces, each rotated to face back toward the floor cell.
    /// </summary>
    [PunRPC]
    void InstantiateAllTiles()
    {
        foreach (var room in generator.roomNodes)
        {
            // Also stores the style on the room node, which InstantiateDoors,
            // RandomizeRoomMaterials and RandomizeDrops read later.
            var style = styles.Find(obj => obj.type == room.styleType);
            room.roomStyle = style;

            foreach (var cell in room.floorCells)
            {
                Instantiate(style.prefabFloor, CellToWorldPos(cell.x, cell.y), Quaternion.identity, room.floorParent);

                var wallMiddle = style.prefabWallMiddle;
                // The second wall variant is picked with UnityEngine.Random on each client
                // separately, about 60% of the time when it exists, unlike the
                // generator.RandomRange draws used elsewhere.
                if (style.prefabWallMiddle2 != null && UnityEngine.Random.Range(0f, 1f) > 0.4f)
                    wallMiddle = style.prefabWallMiddle2;

                // A straight wall piece goes on an adjacent wall cell only when both cells
                // flanking it along the wall line are wall or door, so wall ends are left to the
                // corner rules below.
                if (IsWall(cell.x, cell.y - 1) && IsWallOrDoor(cell.x - 1, cell.y - 1) && IsWallOrDoor(cell.x + 1, cell.y - 1))
                    Instantiate(wallMiddle, CellToWorldPos(cell.x, cell.y - 1), Quaternion.LookRotation(Vector3.forward), room.wallParent);

                if (IsWall(cell.x + 1, cell.y) && IsWallOrDoor(cell.x + 1, cell.y - 1) && IsWallOrDoor(cell.x + 1, cell.y + 1))
                    Instantiate(wallMiddle, CellToWorldPos(cell.x + 1, cell.y), Quaternion.LookRotation(Vector3.left), room.wallParent);

                if (IsWall(cell.x, cell.y + 1) && IsWallOrDoor(cell.x - 1, cell.y + 1) && IsWallOrDoor(cell.x + 1, cell.y + 1))
                    Instantiate(wallMiddle, CellToWorldPos(cell.x, cell.y + 1), Quaternion.LookRotation(Vector3.back), room.wallParent);

                if (IsWall(cell.x - 1, cell.y) && IsWallOrDoor(cell.x - 1, cell.y - 1) && IsWallOrDoor(cell.x - 1, cell.y + 1))
                    Instantiate(wallMiddle, CellToWorldPos(cell.x - 1, cell.y), Quaternion.LookRotation(Vector3.right), room.wallParent);

                // Diagonal corner rule: when both orthogonal neighbours toward the diagonal are
                // wall or door, an outer-corner piece fills the diagonal wall cell; when neither
                // is, an inner-corner piece goes there instead; a mixed case places nothing.
                if (IsWallOrDoor(cell.x, cell.y - 1) && IsWall(cell.x + 1, cell.y - 1) && IsWallOrDoor(cell.x + 1, cell.y))
                {
                    Instantiate(style.prefabWallOuterCorner, CellToWorldPos(cell.x + 1, cell.y - 1), Quaternion.LookRotation(Vector3.forward), room.wallParent);
                }
                else if (!IsWallOrDoor(cell.x, cell.y - 1) && IsWall(cell.x + 1, cell.y - 1) && !IsWallOrDoor(cell.x + 1, cell.y))
                {
                    // Inner corners also get a floor tile under them, except in CargoBay and
                    // Corridor styles. Example: with (5,4) and (6,5) floor and (6,4) wall, cell
                    // (5,5) adds floor and an inner corner at (6,4).
                    if (style.type != RoomStyleType.CargoBay && style.type != RoomStyleType.Corridor)
                        Instantiate(style.prefabFloor, CellToWorldPos(cell.x + 1, cell.y - 1), Quaternion.identity, room.floorParent);
                    Instantiate(style.prefabWallInnerCorner, CellToWorldPos(cell.x + 1, cell.y - 1), Quaternion.LookRotation(Vector3.forward), room.wallParent);
                }

                if (IsWallOrDoor(cell.x + 1, cell.y) && IsWall(cell.x + 1, cell.y + 1) && IsWallOrDoor(cell.x, cell.y + 1))
                {
                    Instantiate(style.prefabWallOuterCorner, CellToWorldPos(cell.x + 1, cell.y + 1), Quaternion.LookRotation(Vector3.left), room.wallParent);
                }
                else if (!IsWallOrDoor(cell.x + 1, cell.y) && IsWall(cell.x + 1, cell.y + 1) && !IsWallOrDoor(cell.x, cell.y + 1))
                {
                    if (style.type != RoomStyleType.CargoBay && style.type != RoomStyleType.Corridor)
                        Instantiate(style.prefabFloor, CellToWorldPos(cell.x + 1, cell.y + 1), Quaternion.identity, room.floorParent);
                    Instantiate(style.prefabWallInnerCorner, CellToWorldPos(cell.x + 1, cell.y + 1), Quaternion.LookRotation(Vector3.left), room.wallParent);
                }

                if (IsWallOrDoor(cell.x, cell.y + 1) && IsWall(cell.x - 1, cell.y + 1) && IsWallOrDoor(cell.x - 1, cell.y))
                {
                    Instantiate(style.prefabWallOuterCorner, CellToWorldPos(cell.x - 1, cell.y + 1), Quaternion.LookRotation(Vector3.back), room.wallParent);
                }
                else if (!IsWallOrDoor(cell.x, cell.y + 1) && IsWall(cell.x - 1, cell.y + 1) && !IsWallOrDoor(cell.x - 1, cell.y))
                {
                    if (style.type != RoomStyleType.CargoBay && style.type != RoomStyleType.Corridor)
                        Instantiate(style.prefabFloor, CellToWorldPos(cell.x - 1, cell.y + 1), Quaternion.identity, room.floorParent);
                    Instantiate(style.prefabWallInnerCorner, CellToWorldPos(cell.x - 1, cell.y + 1), Quaternion.LookRotation(Vector3.back), room.wallParent);
                }

                if (IsWallOrDoor(cell.x - 1, cell.y) && IsWall(cell.x - 1, cell.y - 1) && IsWallOrDoor(cell.x, cell.y - 1))
                {
                    Instantiate(style.prefabWallOuterCorner, CellToWorldPos(cell.x - 1, cell.y - 1), Quaternion.LookRotation(Vector3.right), room.wallParent);
                }
                else if (!IsWallOrDoor(cell.x - 1, cell.y) && IsWall(cell.x - 1, cell.y - 1) && !IsWallOrDoor(cell.x, cell.y - 1))
                {
                    if (style.type != RoomStyleType.CargoBay && style.type != RoomStyleType.Corridor)
                        Instantiate(style.prefabFloor, CellToWorldPos(cell.x - 1, cell.y - 1), Quaternion.identity, room.floorParent);
                    Instantiate(style.prefabWallInnerCorner, CellToWorldPos(cell.x - 1, cell.y - 1), Quaternion.LookRotation(Vector3.right), room.wallParent);
                }
            }
        }

        loadingStage++;
    }

    /// <summary>
    /// Places one networked door per path plus local floor frames and floor tiles for the door
    /// cells, then the entrance double door, the porch and the master-spawned shop and faucet.
    /// </summary>
    [PunRPC]
    void InstantiateDoors()
    {
        // Shared across all branches; it holds the most recently spawned door and is only assigned
        // on the master client.
        ModuleDoor door = null;

        foreach (var fromNode in generator.roomNodes)
        {
            var style = fromNode.roomStyle;
            var fromShip = fromNode.transform.GetComponent<ShipRoom>();

            // Door lists are created lazily for both sides of each path; nothing is added to them
            // in this method.
            if (fromShip.spaceshipDoors == null)
                fromShip.spaceshipDoors = new List<ModuleDoor>();

            foreach (var path in fromNode.paths)
            {
                var toShip = path.nextRoom.transform.GetComponent<ShipRoom>();

                if (toShip.spaceshipDoors == null)
                    toShip.spaceshipDoors = new List<ModuleDoor>();

                var doorRotation = Quaternion.LookRotation(Vector3.forward);

                // Doors face +z by default; a wall on either x side of the door cell means the
                // wall runs along x, so the door turns to face +x.
                if (IsWall(path.doorPos.x - 1, path.doorPos.y) || IsWall(path.doorPos.x + 1, path.doorPos.y))
                    doorRotation = Quaternion.LookRotation(Vector3.right);

                // Tube double doors are centred on the mean of their four cells; tube and double
                // doors use the midpoint of two cells, and single doors sit on doorPos.
                if (path.tubeDoubleDoor)
                {
                    var doorPosition = (CellToWorldPos(path.doorPos.x, path.doorPos.y) + CellToWorldPos(path.doubleDoorPos.x, path.doubleDoorPos.y) +
                                    CellToWorldPos(path.tubeDoorPos.x, path.tubeDoorPos.y) + CellToWorldPos(path.tubeDoubleDoorPos.x, path.tubeDoubleDoorPos.y)) / 4;

                    // The master spawns a scene-owned door carrying the two room names, then
                    // SetSpaceshipParent is sent to all clients to attach it.
                    if (PhotonNetwork.IsMasterClient)
                    {
                        door = PhotonNetwork.InstantiateSceneObject(prefabTubeDoubleDoor.name, doorPosition, doorRotation,
                            data: new[] { fromShip.gameObject.name, toShip.gameObject.name }).GetComponent<ModuleDoor>();
                        door.photonView.RPC("SetSpaceshipParent", RpcTarget.All);
                    }

                    // Every client places the local frame and fills the door cells with the source
                    // room's floor prefab under its floorParent, so CombineMeshes, which runs
                    // later, merges them into that room's floor.
                    Instantiate(prefabFloorTubeDoubleDoor, doorPosition, doorRotation);

                    Instantiate(style.prefabFloor, CellToWorldPos(path.doorPos.x, path.doorPos.y), Quaternion.identity, fromNode.floorParent);
                    Instantiate(style.prefabFloor, CellToWorldPos(path.doubleDoorPos.x, path.doubleDoorPos.y), Quaternion.identity, fromNode.floorParent);
                    Instantiate(style.prefabFloor, CellToWorldPos(path.tubeDoorPos.x, path.tubeDoorPos.y), Quaternion.identity, fromNode.floorParent);
                    Instantiate(style.prefabFloor, CellToWorldPos(path.tubeDoubleDoorPos.x, path.tubeDoubleDoorPos.y), Quaternion.identity, fromNode.floorParent);
                }
                else if (path.tubeDoor)
                {
                    var doorPosition = (CellToWorldPos(path.doorPos.x, path.doorPos.y) + CellToWorldPos(path.tubeDoorPos.x, path.tubeDoorPos.y)) / 2;

                    if (PhotonNetwork.IsMasterClient)
                    {
                        door = PhotonNetwork.InstantiateSceneObject(prefabTubeDoor.name, doorPosition, doorRotation,
                            data: new[] { fromShip.gameObject.name, toShip.gameObject.name }).GetComponent<ModuleDoor>();
                        door.photonView.RPC("SetSpaceshipParent", RpcTarget.All);
                    }

                    Instantiate(prefabFloorTubeDoor, doorPosition, doorRotation);

                    Instantiate(style.prefabFloor, CellToWorldPos(path.doorPos.x, path.doorPos.y), Quaternion.identity, fromNode.floorParent);
                    Instantiate(style.prefabFloor, CellToWorldPos(path.tubeDoorPos.x, path.tubeDoorPos.y), Quaternion.identity, fromNode.floorParent);
                }
                else if (path.doubleDoor)
                {
                    var doorPosition = (CellToWorldPos(path.doorPos.x, path.doorPos.y) + CellToWorldPos(path.doubleDoorPos.x, path.doubleDoorPos.y)) / 2;

                    if (PhotonNetwork.IsMasterClient)
                    {
                        door = PhotonNetwork.InstantiateSceneObject(prefabDoubleDoor.name, doorPosition, doorRotation,
                            data: new[] { fromShip.gameObject.name, toShip.gameObject.name }).GetComponent<ModuleDoor>();
                        door.photonView.RPC("SetSpaceshipParent", RpcTarget.All);
                    }

                    Instantiate(prefabFloorDoubleDoor, doorPosition, doorRotation);

                    Instantiate(style.prefabFloor, CellToWorldPos(path.doorPos.x, path.doorPos.y), Quaternion.identity, fromNode.floorParent);
                    Instantiate(style.prefabFloor, CellToWorldPos(path.doubleDoorPos.x, path.doubleDoorPos.y), Quaternion.identity, fromNode.floorParent);
                }
                else
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        door = PhotonNetwork.InstantiateSceneObject(prefabSingleDoor.name, CellToWorldPos(path.doorPos.x, path.doorPos.y), doorRotation,
                            data: new[] { fromShip.gameObject.name, toShip.gameObject.name }).GetComponent<ModuleDoor>();
                        door.photonView.RPC("SetSpaceshipParent", RpcTarget.All);                        
                    }

                    Instantiate(prefabFloorSingleDoor, CellToWorldPos(path.doorPos.x, path.doorPos.y), doorRotation);
                    Instantiate(style.prefabFloor, CellToWorldPos(path.doorPos.x, path.doorPos.y), Quaternion.identity, fromNode.floorParent);
                }
            }
        }

        // The entrance door cells always get the LivingRoom style's floor, whatever style the
        // entrance room itself uses.
        var entranceRoomStyle = styles.Find(obj => obj.type == RoomStyleType.LivingRoom);

        // Stored on every client for later use; Find returns the first room flagged as the
        // entrance.
        entranceRoomNode = generator.roomNodes.Find(obj => obj.isSpaceshipEntrance);
        entranceShipRoom = entranceRoomNode.transform.GetComponent<ShipRoom>();

        var entranceDoorRotation = Quaternion.LookRotation(Vector3.forward);
        
        var entranceDoor_x1 = (int)generator.entrance.doorPos1.x;
        var entranceDoor_y1 = (int)generator.entrance.doorPos1.y;
        var entranceDoor_x2 = (int)generator.entrance.doorPos2.x;
        var entranceDoor_y2 = (int)generator.entrance.doorPos2.y;

        // Only the cell on the -x side of the first door cell is checked to decide whether the
        // door faces +x.
        if (IsWall(entranceDoor_x1 - 1, entranceDoor_y1))
            entranceDoorRotation = Quaternion.LookRotation(Vector3.right);

        var entranceDoorPosition = (CellToWorldPos(entranceDoor_x1, entranceDoor_y1) + CellToWorldPos(entranceDoor_x2, entranceDoor_y2)) / 2;

        // The entrance door gets only the entrance room's name and is set up through
        // InitializeEntranceDoor rather than SetSpaceshipParent.
        if (PhotonNetwork.IsMasterClient)
        {
            door = PhotonNetwork.InstantiateSceneObject(prefabDoubleDoor.name, entranceDoorPosition, entranceDoorRotation, data: new[] { entranceShipRoom.gameObject.name }).GetComponent<ModuleDoor>();
            door.photonView.RPC("InitializeEntranceDoor", RpcTarget.All);
        }

        Instantiate(prefabFloorDoubleDoor, entranceDoorPosition, entranceDoorRotation);
        Instantiate(entranceRoomStyle.prefabFloor, CellToWorldPos(entranceDoor_x1, entranceDoor_y1), Quaternion.identity, generator.entrance.room.floorParent);
        Instantiate(entranceRoomStyle.prefabFloor, CellToWorldPos(entranceDoor_x2, entranceDoor_y2), Quaternion.identity, generator.entrance.room.floorParent);

        // Rotation is recomputed to point from the floor side toward the outside: floor at x-1
        // gives +x, floor at y+1 gives -z; if no side is floor, the door rotation is kept.
        if (IsFloor(entranceDoor_x1 - 1, entranceDoor_y1))
            entranceDoorRotation = Quaternion.LookRotation(Vector3.right);
        else if (IsFloor(entranceDoor_x1 + 1, entranceDoor_y1))
            entranceDoorRotation = Quaternion.LookRotation(Vector3.left);
        else if (IsFloor(entranceDoor_x1, entranceDoor_y1 - 1))
            entranceDoorRotation = Quaternion.LookRotation(Vector3.forward);
        else if (IsFloor(entranceDoor_x1, entranceDoor_y1 + 1))
            entranceDoorRotation = Quaternion.LookRotation(Vector3.back);

        // The porch sits centred on the entrance door; its PlayerSpawner supplies the shop and
        // faucet anchors, and RandomizeDrops later finds that faucet through FindObjectOfType.
        var instantiatedPorchGO = Instantiate(prefabPorch, entranceDoorPosition, entranceDoorRotation, generator.spaceship.transform);

        var spawnPoint = instantiatedPorchGO.GetComponent<PlayerSpawner>();

        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.InstantiateSceneObject(prefabShop.name, spawnPoint.shopPosition.position, spawnPoint.shopPosition.rotation);
            PhotonNetwork.InstantiateSceneObject(prefabFaucet.name, spawnPoint.faucetPosition.position, spawnPoint.faucetPosition.rotation);
        }

        loadingStage++;
    }

    [PunRPC]
    void CombineMeshes()
    {
        // Runs each CombineMeshes component under this ship, including every Floor and
        // non-corridor Walls parent made in CreateRoomParents, after all tiles and door floors
        // exist.
        var combinators = GetComponentsInChildren<CombineMeshes>();
        
        foreach (var combinator in combinators)
        {
            combinator.Initialize();

            // Combined floor objects are moved to layer 12; matching is by the exact object name
            // "Floor".
            if (combinator.gameObject.name == "Floor")
            {
                combinator.gameObject.layer = 12;
            }
        }

        loadingStage++;
    }

    /// <summary>
    /// Picks one wall and one floor material index per style and reuses them for every room of that
    /// style, so rooms sharing a style look alike.
    /// </summary>
    [PunRPC]
    void RandomizeRoomMaterials()
    {
        Dictionary<RoomStyle, int> lastIndex = new Dictionary<RoomStyle, int>();
        Dictionary<RoomStyle, int> lastIndex2 = new Dictionary<RoomStyle, int>();

        foreach (var room in generator.roomNodes)
        {
            var style = room.roomStyle;

            // Styles with at most one wall and one floor material are skipped entirely, leaving
            // their prefab materials in place.
            if (style.wallMaterials.Count <= 1 && style.floorMaterials.Count <= 1)
                continue;

            int index = 0;
            int index2 = 0;

            if (lastIndex.ContainsKey(style))
            {
                index = lastIndex[style];
                index2 = lastIndex2[style];
            }
            else
            {
                // Indices come from generator.RandomRange(0, 20) and are wrapped onto the list
                // length below.
                index = generator.RandomRange(0, 20);
                index2 = generator.RandomRange(0, 20);

                lastIndex.Add(style, index);
                lastIndex2.Add(style, index2);
            }

            var wallMeshRenderer = room.wallParent.GetComponent<MeshRenderer>();

            // Mathf.Repeat wraps the index into the list, so index 13 with 3 wall materials
            // selects wallMaterials[1].
            if (wallMeshRenderer != null)
                wallMeshRenderer.material = style.wallMaterials[Mathf.RoundToInt(Mathf.Repeat(index, style.wallMaterials.Count))];

            var floorMeshRenderer = room.floorParent.GetComponent<MeshRenderer>();

            if (floorMeshRenderer != null)
                floorMeshRenderer.material = style.floorMaterials[Mathf.RoundToInt(Mathf.Repeat(index2, style.floorMaterials.Count))];
        }

        loadingStage++;
    }

    /// <summary>
    /// Adds a paintable overlay per room that copies the combined floor mesh, gives both planar
    /// UVs, and attaches an InkCanvas that the dirt painting uses.
    /// </summary>
    [PunRPC]
    void CreateDirtFloor()
    {
        // The overlay is raised this far above the floor it copies.
        float offsetY = 0.005f;

        foreach (var room in generator.roomNodes)
        {
            var dirtFloorInstance = new GameObject("PaintCanvasDirtFloor");
            room.canvasFloor = dirtFloorInstance.transform;

            var meshFilter = dirtFloorInstance.AddComponent<MeshFilter>();
            // The combined mesh from CombineMeshes is required; the UVs computed next are also
            // written back to the floor so both share one layout.
            meshFilter.mesh = room.floorParent.GetComponent<MeshFilter>().mesh;
            meshFilter.mesh.uv = PlannarMappingUV(meshFilter.mesh);
            room.floorParent.GetComponent<MeshFilter>().mesh.uv = meshFilter.mesh.uv;
            Renderer meshRenderer = dirtFloorInstance.AddComponent<MeshRenderer>();

            MeshCollider meshCollider = dirtFloorInstance.AddComponent<MeshCollider>();
            // The overlay's collider is later stored as ShipRoom.canvasCollider in
            // AddShipRoomData.
            meshCollider.sharedMesh = meshFilter.sharedMesh;

            // Parented to the room transform, beside Floor, with the floor's scale and rotation
            // copied.
            dirtFloorInstance.transform.parent = room.floorParent.parent;
            dirtFloorInstance.transform.localScale = room.floorParent.localScale;
            dirtFloorInstance.transform.rotation = room.floorParent.rotation;
            dirtFloorInstance.transform.position = room.floorParent.position + Vector3.up * offsetY;

            meshRenderer.material = dirtCanvasFloorMaterial;
            meshRenderer.receiveShadows = true;
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;

            // Excluded from nav mesh builds, so the BakeNavMeshes step that follows sees only the
            // real floor.
            var navMeshModifier = dirtFloorInstance.AddComponent<NavMeshModifier>();
            navMeshModifier.ignoreFromBuild = true;

            dirtFloorInstance.layer = 8; // floorcanvas Layer

            var ps = new PaintSet(paintData.mainTextureName, paintData.normalTextureName, paintData.heightTextureName, paintData.useMainPaint, paintData.useNormalPaint, paintData.useHeightPaint);
            dirtFloorInstance.AddInkCanvas(ps);
        }

        loadingStage++;
    }

    /// <summary>
    /// Projects vertices onto the XZ plane so that UV equals the distance from the mesh's minimum
    /// corner divided by ten cells; the width terms cancel out.
    /// </summary>
    Vector2[] PlannarMappingUV(Mesh mesh)
    {
        // Min starts at +infinity on x and z, while max starts at zero rather than -infinity.
        Vector3 min = new Vector3(float.PositiveInfinity, 0, float.PositiveInfinity);
        Vector3 max = Vector3.zero;

        Vector3[] vertices = mesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            var v = vertices[i];
            if (v.x < min.x)
                min.x = v.x;
            if (v.z < min.z)
                min.z = v.z;
            if (v.x > max.x)
                max.x = v.x;
            if (v.z > max.z)
                max.z = v.z;
        }

        // With cellsize 2, ufator is 20, so a vertex 30 units from min.x gets u = 30 / 20 = 1.5
        // and the texture repeats once per ten cells.
        float ufator = ConstructionGrid.cellsize * 10;
        float width = max.x - min.x;
        float height = max.z - min.z;

        float x_repeat = width / ufator;
        float y_repeat = height / ufator;

        Vector2[] mappedUV = mesh.uv;

        for (int i = 0; i < mappedUV.Length; i++)
        {
            // Indexes vertices by the UV index, so this relies on the mesh's uv array matching its
            // vertex array in length.
            mappedUV[i] = new Vector2((vertices[i].x - min.x) / width * x_repeat, (vertices[i].z - min.z) / height * y_repeat);
        }

        return mappedUV;
    }

    /// <summary>
    /// Places one reflection probe per room at the floor cell whose farthest fellow floor cell is
    /// nearest, and renders the rooms one after another.
    /// </summary>
    IEnumerator CreateReflectionProbes()
    {
        foreach (var roomNode in generator.roomNodes)
        {
            // For each cell stores the largest distance to any other floor cell of the same room;
            // this is quadratic in the room's cell count.
            var distances = new Dictionary<Cell, float>();

            foreach (var mainCell in roomNode.floorCells)
            {
                float dist = 0;

                foreach (var cell in roomNode.floorCells)
                {
                    var dist2 = Vector2.Distance(new Vector2(cell.x, cell.y), new Vector2(mainCell.x, mainCell.y));

                    if (dist < dist2)
                        dist = dist2;
                }

                distances.Add(mainCell, dist);
            }

            // Picks the smallest of those maxima; for cells (0,0), (1,0), (2,0) the maxima are 2,
            // 1, 2, so (1,0) wins. On ties the first entry enumerated is kept.
            Cell centerCell = Vector2.zero;
            float lowestDist = Mathf.Infinity;

            foreach (var kv in distances)
            {
                if (lowestDist > kv.Value)
                {
                    lowestDist = kv.Value;
                    centerCell = kv.Key;
                }
            }

            Vector3 offset = Vector3.up;

            yield return StartCoroutine(InstantiateProbe(roomNode.transform, CellToWorldPos(centerCell.x, centerCell.y) + offset));
        }
    }

    /// <summary>
    /// Creates a realtime, script-refreshed probe with 64-pixel faces and a 20x3x20 box, then waits
    /// until its single render finishes.
    /// </summary>
    IEnumerator InstantiateProbe(Transform roomTransform, Vector3 position)
    {
        GameObject probeGameObject = new GameObject("ReflectionProbe");
        ReflectionProbe probeComponent = probeGameObject.AddComponent<ReflectionProbe>();
        probeComponent.mode = ReflectionProbeMode.Realtime;
        probeComponent.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
        probeComponent.clearFlags = ReflectionProbeClearFlags.SolidColor;
        probeComponent.backgroundColor = Color.white;
        probeComponent.resolution = 64;
        probeComponent.size = new Vector3(20f, 3f, 20f);
        probeGameObject.transform.position = position;
        probeGameObject.transform.parent = roomTransform;
        probeComponent.timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;

        // Returns a render id; the loop yields one frame at a time until IsFinishedRendering
        // reports that id as done.
        int i = probeComponent.RenderProbe(null);

        while (!probeComponent.IsFinishedRendering(i))
            yield return 1;
    }

    [PunRPC]
    void BakeNavMeshes()
    {
        foreach (var navMesh in navMeshes)
        {
            // A Renderer on the surface object is switched on only while the mesh is built and
            // switched off again afterwards.
            var meshRenderer = navMesh.GetComponent<Renderer>();
                        
            if (meshRenderer != null)
                meshRenderer.enabled = true;

            // Existing data is removed before each build, so repeated calls replace the nav mesh
            // instead of adding another.
            navMesh.RemoveData();
            navMesh.BuildNavMesh();

            if (meshRenderer != null)
                meshRenderer.enabled = false;
        }

        loadingStage++;
    }

    /// <summary>
    /// For each non-corridor room, walks the ring of wall cells around the floor to collect polygon
    /// corners, then triangulates each room's corners into a flat mesh covered by the fog material.
    /// </summary>
    [PunRPC]
    void CreateFogOfWar()
    {
        foreach (var room in generator.roomNodes)
        {
            // Corridors get no new outline; the mesh loop below still visits them with whatever
            // corners they already hold.
            if (room.isCorridor)
                continue;

            // Sorting
            room.floorCells.Sort((Cell i, Cell k) => { return 1000 * (i.x - k.x) + (i.y - k.y); });

            // Creating border shadow
            room.corners.Clear();
            Vector2 current = new(room.floorCells[0].x - 1, room.floorCells[0].y - 1);
            room.corners.Add(current);

            // The walk starts heading +x along the bottom wall row with the floor on the +y side,
            // and next begins one cell to the right of the start corner.
            Direction dir = Direction.Right;
            Direction f = Direction.Up;
            Vector2 next = new(current.x + 1, current.y);

            // Stops once next comes back to the start corner; the 10000 cap ends the loop if it
            // never does.
            for (int i = 0; i < 10000; i++)
            {
                if (next == current)
                    break;

                switch (dir)
                {
                    // Each case passes the step vector and the outward vector, whose negation
                    // points to the floor side; Right from AddCorners turns the walk
                    // counter-clockwise at a convex corner, Left turns it the other way at a
                    // concave one, Up keeps the heading.
                    case Direction.Right:
                        f = AddCorners(Vector2.right, Vector2.down, ref next, room);
                        dir = f == Direction.Right ? Direction.Down : f == Direction.Left ? Direction.Up : Direction.Right;
                        break;
                    // This case steps +y with floor on -x; from here a Right return heads -x along
                    // the top row.
                    case Direction.Down:
                        f = AddCorners(Vector2.up, Vector2.right, ref next, room);
                        dir = f == Direction.Right ? Direction.Left : f == Direction.Left ? Direction.Right : Direction.Down;
                        break;
                    // Steps -x with the floor on the -y side; a Right return turns to step -y down
                    // the left column.
                    case Direction.Left:
                        f = AddCorners(Vector2.left, Vector2.up, ref next, room);
                        dir = f == Direction.Right ? Direction.Up : f == Direction.Left ? Direction.Down : Direction.Left;
                        break;
                    // Steps -y with the floor on the +x side; a Right return turns back to +x,
                    // closing the counter-clockwise loop.
                    case Direction.Up:
                        f = AddCorners(Vector2.down, Vector2.left, ref next, room);
                        dir = f == Direction.Right ? Direction.Right : f == Direction.Left ? Direction.Left : Direction.Up;
                        break;
                }
            }
        }

        // Creating meshes
        foreach (var room in generator.roomNodes)
        {
            var vertList = new List<Vector2>(room.corners);
            vertList.ForEach(obj => obj = (Vector2)CellToWorldPos(obj.x, obj.y));

            // Corners stay in grid units; scaling by cell size is done by the transform below
            // instead.
            var triangulator = new Triangulator(vertList.ToArray());
            var indices = triangulator.Triangulate();

            var verts = new Vector3[vertList.Count];

            // Grid y goes into local y; the 90-degree x rotation below maps local y onto world z,
            // matching CellToWorldPos.
            for (int i = 0; i < verts.Length; i++)
                verts[i] = new Vector3(vertList[i].x, vertList[i].y, 0);

            Mesh mesh = new Mesh();
            mesh.vertices = verts;
            mesh.triangles = indices;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            var fow = new GameObject("Fog of War");

            // The new object starts at the world origin, so after the Translate it sits 2 units
            // up, with the local scale turning grid units into world units.
            fow.transform.parent = room.transform;
            fow.transform.Translate(Vector3.up * 2);
            fow.transform.localScale = Vector3.one * ConstructionGrid.cellsize;
            fow.transform.eulerAngles = new Vector3(90, 0, 0);

            fow.AddComponent<FogofWar>();
            var meshRenderer = fow.AddComponent<MeshRenderer>();
            meshRenderer.material = fogOfWarMaterial;
            var meshFilter = fow.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            // CreateUV also assigns the UVs to the mesh itself before returning them.
            meshFilter.mesh.uv = CreateUV(meshFilter.mesh);
        }

        loadingStage++;
    }

    /// <summary>
    /// Gives each triangle's vertices planar UVs taken from the two axes other than the triangle
    /// normal's dominant axis; the fog meshes lie in z = 0, so they get (x, y).
    /// </summary>
    public Vector2[] CreateUV(Mesh mesh)
    {
        int i = 0;
        Vector3[] verts = mesh.vertices;
        int[] tris = mesh.triangles;

        Vector2[] uvs = new Vector2[verts.Length];

        for (i = 0; i < tris.Length; i += 3)
        {
            Vector3 lhs = verts[tris[i]];

            Vector3 point2 = verts[tris[i + 1]];
            Vector3 point3 = verts[tris[i + 2]];

            Vector3 point1to2 = point2 - lhs;
            Vector3 point1to3 = point3 - lhs;

            // The absolute normalised components choose the projection; when two components tie
            // for largest, no branch runs and those vertices keep (0, 0).
            Vector3 normal = Vector3.Cross(point1to2, point1to3);
            normal = new Vector3(Mathf.Abs(normal.normalized.x), Mathf.Abs(normal.normalized.y), Mathf.Abs(normal.normalized.z));

            if (normal.x > normal.y && normal.x > normal.z)
            {
                uvs[tris[i]] = new Vector2(verts[tris[i]].z, verts[tris[i]].y);
                uvs[tris[i + 1]] = new Vector2(verts[tris[i + 1]].z, verts[tris[i + 1]].y);
                uvs[tris[i + 2]] = new Vector2(verts[tris[i + 2]].z, verts[tris[i + 2]].y);
            }
            else if (normal.y > normal.x && normal.y > normal.z)
            {
                uvs[tris[i]] = new Vector2(verts[tris[i]].x, verts[tris[i]].z);
                uvs[tris[i + 1]] = new Vector2(verts[tris[i + 1]].x, verts[tris[i + 1]].z);
                uvs[tris[i + 2]] = new Vector2(verts[tris[i + 2]].x, verts[tris[i + 2]].z);
            }
            else if (normal.z > normal.x && normal.z > normal.y)
            {
                uvs[tris[i]] = new Vector2(verts[tris[i]].x, verts[tris[i]].y);
                uvs[tris[i + 1]] = new Vector2(verts[tris[i + 1]].x, verts[tris[i + 1]].y);
                uvs[tris[i + 2]] = new Vector2(verts[tris[i + 2]].x, verts[tris[i + 2]].y);
            }
                
        }

        mesh.uv = uvs;
        return uvs;
    }

    /// <summary>
    /// Advances the fog walk by at most one cell from curr along dir, appends outline corners to
    /// room.corners, and reports Up to go straight, Right for a convex turn or Left for a concave
    /// turn; up is the outward side.
    /// </summary>
    private Direction AddCorners(Vector2 dir, Vector2 up, ref Vector2 curr, SpaceshipNode room)
    {
        Direction state = Direction.Up;

        // A tube door ahead makes the outline detour around the tube opening in half-cell steps,
        // adding four corners.
        if (IsTubeDoor(curr.x + dir.x, curr.y + dir.y))
        {
            // If the tube continues toward the floor side, the walk ends one cell further in on
            // that side.
            if (IsTubeDoor(curr.x + dir.x - up.x, curr.y + dir.y - up.y))
            {
                curr.x += dir.x;
                curr.y += dir.y;
                room.corners.Add(curr - dir / 2);
                room.corners.Add(curr - dir / 2 - up / 2);
                room.corners.Add(curr + dir / 2 - up / 2);
                room.corners.Add(curr + dir / 2 - up);
                curr.x -= up.x;
                curr.y -= up.y;
            }
            else if (IsFloor(curr.x + dir.x + dir.x, curr.y + dir.y + dir.y))
            {
                // If floor lies two cells ahead, the notch goes outward and the walk ends one cell
                // further out.
                curr.x += dir.x;
                curr.y += dir.y;
                room.corners.Add(curr - dir / 2);
                room.corners.Add(curr - dir / 2 + up / 2);
                room.corners.Add(curr + dir / 2 + up / 2);
                room.corners.Add(curr + dir / 2 + up);
                curr.x += up.x;
                curr.y += up.y;
            }
            else
            {
                // Otherwise the notch is added and the walk stays on the same line.
                curr.x += dir.x;
                curr.y += dir.y;
                room.corners.Add(curr - dir / 2);
                room.corners.Add(curr - dir / 2 + up / 2);
                room.corners.Add(curr + dir / 2 + up / 2);
                room.corners.Add(curr + dir / 2);
            }
        }
        else if (IsWallOrDoor(curr.x + dir.x, curr.y + dir.y))
        {
            // Floor on the inner side of the next wall cell means the wall runs straight on, so
            // the walk moves without adding a corner.
            if (IsFloor(curr.x + dir.x - up.x, curr.y + dir.y - up.y))
            {
                curr.x += dir.x;
                curr.y += dir.y;
            }
            else if (IsWallOrDoor(curr.x + dir.x - up.x, curr.y + dir.y - up.y))
            {
                // Wall on both the next cell and its inner side means a convex corner; the cell is
                // recorded unless it is the start corner, so the closing vertex is not duplicated.
                curr.x += dir.x;
                curr.y += dir.y;
                state = Direction.Right;

                if (curr != room.corners[0])
                    room.corners.Add(curr);
            }
        }
        else if (IsFloor(curr.x + dir.x, curr.y + dir.y))
        {
            // Floor directly ahead means a concave corner: curr is recorded and the walk turns
            // without moving.
            room.corners.Add(curr);
            state = Direction.Left;
        }

        return state;
    }

    RoomStyle GetStyleByType(RoomStyleType type)
    {
        return styles.Find(obj => obj.type == type);
    }

    /// <summary>
    /// Reparents one transform onto another when invoked as an RPC.
    /// </summary>
    [PunRPC]
    void SetParent(Transform target, Transform parent)
    {
        target.parent = parent;
    }

    /// <summary>
    /// Places each room's networked generator against a neighbouring wall, plus local outlets and
    /// the wires between them, under a "Generator and Outlets" child of the room.
    /// </summary>
    [PunRPC]
    void InstantiateOutlets()
    {
        foreach (var roomNode in generator.roomNodes)
        {
            // A generatorPos of (0,0) means the room has no generator, so the room is skipped
            // entirely, outlets included.
            if (roomNode.generatorPos == Vector2.zero)
                continue;

            var parentGo = new GameObject("Generator and Outlets");
            parentGo.transform.parent = roomNode.transform;

            int x = roomNode.generatorPos.x;
            int y = roomNode.generatorPos.y;

            // Takes the first wall found to the -x, -y or +x side, otherwise assumes the +y
            // neighbour is the wall.
            Vector3 wallPosition = IsWall(x - 1, y) ? CellToWorldPos(x - 1, y) :
                                IsWall(x, y - 1) ? CellToWorldPos(x, y - 1) :
                                IsWall(x + 1, y) ? CellToWorldPos(x + 1, y) :
                                CellToWorldPos(x, y + 1);

            // Looks from the wall toward the generator cell, so the generator faces into the room.
            var rotation = Quaternion.LookRotation(CellToWorldPos(x, y) - wallPosition);

            if (PhotonNetwork.IsMasterClient)
            {
                // PhotonNetwork.InstantiateSceneObject -> Que torna o objeto pertencente a qualquer jogador, mesmo que a instância tenha sido feita pelo master client
                var generator = PhotonNetwork.InstantiateSceneObject(prefabGenerator.name, CellToWorldPos(roomNode.generatorPos.x, roomNode.generatorPos.y), rotation,
                    data: new object[] { roomNode.transform.gameObject.name });
            }

            foreach (var outletPos in roomNode.outletsPos)
            {
                // Outlets are local objects on every client, each told its grid cell.
                var outlet = Instantiate(prefabOutlet, CellToWorldPos(outletPos.x, outletPos.y), Quaternion.identity, parentGo.transform);

                outlet.GetComponent<PowerOutlet>().gridPos = outletPos;
            }

            foreach (var wireInfo in roomNode.outletWirePos)
            {
                // Each wire sits midway between its two cells and points along the from-to
                // direction.
                var wirePosition = (CellToWorldPos(wireInfo.from.x, wireInfo.from.y) + CellToWorldPos(wireInfo.to.x, wireInfo.to.y)) / 2;
                var wireRotation = Quaternion.LookRotation(wirePosition - CellToWorldPos(wireInfo.from.x, wireInfo.from.y));

                Instantiate(prefabOutletWire, wirePosition, wireRotation, parentGo.transform);
            }
        }

        loadingStage++;
    }

    /// <summary>
    /// Master-only step that places scene-owned ventilation shafts on wall-adjacent floor cells of
    /// randomly chosen rooms.
    /// </summary>
    [PunRPC]
    void InstantiateVentilationShafts()
    {
        // Raised before the master check so every client's loading counter advances even though
        // only the master spawns shafts.
        loadingStage++;

        if (!PhotonNetwork.IsMasterClient)
            return;

        // When MoreShafts has subscribers, the handler is called with this Spaceship and is
        // expected to set shaftCounter and nodesToAddShaft, which the loop below reads.
        if (ChallengeManager.Instance.MoreShafts != null &&
            ChallengeManager.Instance.MoreShafts.GetInvocationList().Length > 0)
        {
            ChallengeManager.Instance.MoreShafts(this);
        }
        else
        {
            // Default is one shaft per five rooms, rounded up; 12 rooms give ceil(2.4) = 3.
            shaftCounter = Mathf.CeilToInt(generator.roomNodes.Count / 5f);

            // Default candidates are rooms with exactly one door that are neither cargo bays nor
            // corridors.
            nodesToAddShaft = new List<SpaceshipNode>(generator.roomNodes.FindAll(obj => obj.doors.Count == 1 && obj.styleType != RoomStyleType.CargoBay && obj.styleType != RoomStyleType.Corridor));
        }

        for (int i = 0; i < shaftCounter; i++)
        {
            // Ends early once every candidate room has been used.
            if (nodesToAddShaft.Count == 0)
                break;
            int j = generator.RandomRange(0, nodesToAddShaft.Count);
            var roomNode = nodesToAddShaft[j];
            var candidates = new List<Cell>();

            foreach (var cell in roomNode.floorCells)
            {
                short x = cell.x;
                short y = cell.y;

                // A cell qualifies when a wall lies to its +x or +y side and none of its four
                // neighbours is a door.
                if (IsWall(x + 1, y) || IsWall(x, y + 1))
                {
                    if (!IsDoor(x - 1, y) && !IsDoor(x + 1, y) && !IsDoor(x, y - 1) && !IsDoor(x, y + 1))
                        candidates.Add(cell);
                }
            }

            if (candidates.Count > 0)
            {
                var candidate = candidates[generator.RandomRange(0, candidates.Count)];
                var position = CellToWorldPos(candidate.x, candidate.y);
                // Prefers the +x wall; the shaft then faces away from that wall into the room.
                var wall = IsWall(candidate.x + 1, candidate.y) ? CellToWorldPos(candidate.x + 1, candidate.y) : CellToWorldPos(candidate.x, candidate.y + 1);
                var rotation = Quaternion.LookRotation(position - wall);

                PhotonNetwork.InstantiateSceneObject(prefabVentilationShaft.name, position, rotation);
            }
            else
            {
                // A room without a usable cell does not use up a shaft; the count is retried on
                // another room, and since the room is removed below, the loop still ends.
                i--;
            }

            nodesToAddShaft.RemoveAt(j);
        }
    }

    /// <summary>
    /// Adds exterior dressing under an "External Details" child: a hull piece at the ship's
    /// centroid, corner pieces at convex outer corners, and wall panels along long exterior walls.
    /// </summary>
    [PunRPC]
    void InstantiateExternalDecoration()
    {
        var externalDecoration = new GameObject("External Details").transform;

        externalDecoration.parent = transform;

        // The centroid is the mean of every floor cell of every room, in grid units.
        Vector2 spaceshipCenter = Vector3.zero;
        int index = 0;

        foreach (var room in generator.roomNodes)
        {
            foreach (var cell in room.floorCells)
            {
                spaceshipCenter += new Vector2(cell.x, cell.y);
                index++;
            }
        }

        spaceshipCenter /= index;

        Instantiate(prefabInferiorExternalSpaceship, CellToWorldPos(spaceshipCenter.x, spaceshipCenter.y), Quaternion.identity, externalDecoration);

        // Both loops run from 2 to Width - 3, which keeps the two-cell neighbour reads inside the
        // grid; the same Width bounds both axes.
        for (int i = 2; i < generator.Width - 2; i++)
        {
            for (int j = 2; j < generator.Width - 2; j++)
            {
                // Cells belonging to corridors or the entrance room get no corner pieces.
                var node = generator.GetRoomThatContains(i, j);
                if (node != null && (node.isCorridor || node.isSpaceshipEntrance))
                    continue;

                // TL
                if (IsFloor(i, j) && IsWall(i + 1, j - 1) &&
                    IsEmpty(i + 2, j - 1) && IsEmpty(i + 2, j - 2) && IsEmpty(i + 1, j - 2))
                {
                    Instantiate(prefabExternalCorner, CellToWorldPos(i + 1, j - 1), Quaternion.LookRotation(Vector3.right), externalDecoration);
                }

                // BL
                if (IsFloor(i, j) && IsWall(i + 1, j + 1) &&
                    IsEmpty(i + 2, j + 1) && IsEmpty(i + 2, j + 2) && IsEmpty(i + 1, j + 2))
                {
                    Instantiate(prefabExternalCorner, CellToWorldPos(i + 1, j + 1), Quaternion.LookRotation(Vector3.forward), externalDecoration);
                }

                // BR
                if (IsFloor(i, j) && IsWall(i - 1, j + 1) &&
                    IsEmpty(i - 2, j + 1) && IsEmpty(i - 2, j + 2) && IsEmpty(i - 1, j + 2))
                {
                    Instantiate(prefabExternalCorner, CellToWorldPos(i - 1, j + 1), Quaternion.LookRotation(Vector3.left), externalDecoration);
                }

                // TR
                if (IsFloor(i, j) && IsWall(i - 1, j - 1) &&
                    IsEmpty(i - 2, j - 1) && IsEmpty(i - 2, j - 2) && IsEmpty(i - 1, j - 2))
                {
                    Instantiate(prefabExternalCorner, CellToWorldPos(i - 1, j - 1), Quaternion.LookRotation(Vector3.back), externalDecoration);
                }
            }
        }

        // Exterior walls of fewer than three cells get no panel.
        foreach (var room in generator.roomNodes)
        {
            if (room.isCorridor)
                continue;

            foreach (var wall in room.externalWalls)
            {
                if (wall.externalWall.Count < 3)
                    continue;

                var wallCenter = Vector2.zero;
                int i = 0;

                foreach (var cell in wall.externalWall)
                {
                    wallCenter += cell;
                    i++;
                }

                wallCenter /= i;

                // The panel faces the floor cell next to the first wall cell, checking -y, then
                // -x, then +x, and defaults to +z.
                var axisCell = wall.externalWall[0];
                var rot = Quaternion.LookRotation(Vector3.forward);

                if (IsFloor(axisCell.x, axisCell.y - 1))
                {
                    rot = Quaternion.LookRotation(Vector3.back);
                }
                else if (IsFloor(axisCell.x - 1, axisCell.y))
                {
                    rot = Quaternion.LookRotation(Vector3.left);
                }
                else if (IsFloor(axisCell.x + 1, axisCell.y))
                {
                    rot = Quaternion.LookRotation(Vector3.right);
                }

                // Walls of five or more cells get the first panel prefab; three or four cells get
                // the second.
                if (wall.externalWall.Count >= 5)
                {
                    Instantiate(prefabExternalWall1, CellToWorldPos(wallCenter.x, wallCenter.y), rot, externalDecoration);
                }
                else if (wall.externalWall.Count >= 3)
                {
                    Instantiate(prefabExternalWall2, CellToWorldPos(wallCenter.x, wallCenter.y), rot, externalDecoration);
                }

            }
        }

        loadingStage++;
    }

    /// <summary>
    /// Master-only placement of starting items; every client still raises loadingStage at the end.
    /// </summary>
    [PunRPC]
    void RandomizeDrops()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // The delivery transform is read from ShopManager, so that manager must already exist
            // when this step runs.
            var deliveryTransform = ShopManager.Instance.deliveryTransform;

            // Tutorial path: a fixed script of items in the entrance room and in the room at index
            // 1 of roomNodes.
            if (IsTutorialLevel)
            {
                // Showerhead
                var bucket = PhotonNetwork.InstantiateSceneObject("GrabObject_Bucket", Vector3.zero, Quaternion.identity).GetComponent<GrabObject>();

                // The bucket is spawned at the origin and handed to the porch faucet by ViewID, so
                // it ends up stored there rather than lying on the floor.
                FindObjectOfType<ModuleFaucet>().photonView.RPC("StoreItem", RpcTarget.All, bucket.photonView.ViewID);

                bucketInPorch = bucket.GetComponent<Bucket>();

                var index = 0;

                foreach (var node in generator.roomNodes)
                {
                    // Keeps only cells whose tile is exactly Floor, leaving out generator and
                    // outlet cells.
                    var nonAlienCells = node.floorCells.FindAll(obj => generator.matrix[obj.x, obj.y] == Tile.Floor);

                    // Battery in spaceship entrance
                    if (node.isSpaceshipEntrance)
                    {
                        // The battery spawns 2 units above a random plain floor cell of the
                        // entrance room.
                        var cell = nonAlienCells[generator.RandomRange(0, nonAlienCells.Count)];
                        var pos = CellToWorldPos(cell.x, cell.y) + Vector3.up * 2;

                        var battery = PhotonNetwork.InstantiateSceneObject("GrabObject_Battery", pos, Quaternion.identity).GetComponent<GrabObject>();
                        batteryFirstRoom = battery;

                        // Create cleaner in one outlet
                        if (node.outletsPos.Count > 0)
                        {
                            // The first outlet gets a cleaner built on the spot; a second outlet
                            // only has its position recorded for the recycler.
                            var outletPos = node.outletsPos[0];
                            var cleanerPos = CellToWorldPos(outletPos.x, outletPos.y);
                            var newCleaner = PhotonNetwork.Instantiate("Workstation_Cleaner", cleanerPos, Quaternion.Euler(0, 270, 0)).GetComponent<ModuleCleaner>();

                            newCleaner.cellsToConstruct = new List<Cell> { outletPos };
                            newCleaner.Construct(newCleaner.transform.position, newCleaner.transform.rotation);

                            // Construction Box for recycler in the other outlet
                            if (node.outletsPos.Count > 1)
                            {
                                outletToBuildRecycler = CellToWorldPos(node.outletsPos[1].x, node.outletsPos[1].y);
                            }
                        }

                        // The recycler box uses the second plain floor cell, so the entrance room
                        // needs at least two of them.
                        var cellRecycler = nonAlienCells[1];
                        var posRecycler = CellToWorldPos(cellRecycler.x, cellRecycler.y) + Vector3.up * 2;

                        recyclerBoxFirstRoom = InstantiateObjectOrBox(Resources.Load<GameObject>("Workstation_Recycler"), posRecycler).GetComponent<GrabObject>();
                    }
                    else if (index == 1)
                    {
                        // Applies to the second room in roomNodes order, and only when that room
                        // is not the entrance; it reads floorCells[1] and floorCells[3], so the
                        // room needs at least four cells.
                        var fromPos = CellToWorldPos(node.floorCells[1].x, node.floorCells[1].y) + Vector3.up * 1;
                        broomInTutorial = PhotonNetwork.InstantiateSceneObject("GrabObject_Broom", fromPos, Quaternion.Euler(43, 76, 69)).GetComponent<Broom>();

                        // Horta box
                        var hortaPos = CellToWorldPos(node.floorCells[3].x, node.floorCells[3].y) + Vector3.up * 1;
                        hortaBoxSecondRoom = InstantiateObjectOrBox(Resources.Load<GameObject>("Workstation_Horta"), hortaPos).GetComponent<GrabObject>();
                        
                        // Battery on this room
                        Vector3 batteryPos = (fromPos + hortaPos) / 2;
                        // The second-room battery is placed midway between the broom and the horta
                        // box.
                        var battery = PhotonNetwork.InstantiateSceneObject("GrabObject_Battery", batteryPos, Quaternion.identity).GetComponent<GrabObject>();
                        batterySecondRoom = battery;

                        // Chair with one outlet
                        if (node.outletsPos.Count > 0)
                        {
                            // A room with no outlets gets no armchair, and tutorialSofa stays
                            // unset.
                            var outletPos = node.outletsPos[0];
                            var armChairPos = CellToWorldPos(outletPos.x, outletPos.y);
                            var newCouch = PhotonNetwork.Instantiate("Workstation_ArmChair", armChairPos, Quaternion.Euler(0, 0, 0)).GetComponent<ModuleCouch>();

                            newCouch.cellsToConstruct = new List<Cell> { outletPos };
                            newCouch.Construct(newCouch.transform.position, newCouch.transform.rotation);
                            tutorialSofa = newCouch;
                        }
                    }

                    index++;
                }
            }
            else
            {
                // Normal path: the broom goes 1.2 units to the delivery transform's left and 1
                // unit up.
                Vector3 porchTr = ShopManager.Instance.deliveryTransform.position + deliveryTransform.right * -1.2f + deliveryTransform.up * 1.0f;

                PhotonNetwork.InstantiateSceneObject("GrabObject_Broom", porchTr, Quaternion.Euler(43, 76, 69));
                var bucket = PhotonNetwork.InstantiateSceneObject("GrabObject_Bucket", Vector3.zero, Quaternion.identity).GetComponent<GrabObject>();

                // Same faucet hand-off as the tutorial path, but sent through the server.
                FindObjectOfType<ModuleFaucet>().photonView.RPC("StoreItem", RpcTarget.AllViaServer, bucket.photonView.ViewID);

                // Null entries are removed from the serialized list itself before the layout
                // below.
                porchInitialObjects.RemoveAll(obj => obj == null);

                for (int i = 0; i < porchInitialObjects.Count; i++)
                {
                    // Index 0 sits 0.6 forward, index 1 sits 0.6 back, and every index from 2 up
                    // shares one spot 1.2 units up.
                    Vector3 porchPos = deliveryTransform.position + deliveryTransform.up * (i >= 2 ? 1.2f : 0f) + deliveryTransform.forward * (i == 0 ? 0.6f : i == 1 ? -0.6f : 0f);

                    InstantiateObjectOrBox(porchInitialObjects[i].Object, porchPos);
                }

                foreach (var roomNode in generator.roomNodes)
                {
                    // Drops land only on cells whose tile is exactly Floor, and every room needs
                    // at least one.
                    var nonAlienCells = roomNode.floorCells.FindAll(obj => generator.matrix[obj.x, obj.y] == Tile.Floor);

                    // Create battery first room.
                    if (roomNode.isSpaceshipEntrance)
                    {
                        var firstRoomBattery = nonAlienCells[generator.RandomRange(0, nonAlienCells.Count)];
                        var firstRoomBatteryPos = CellToWorldPos(firstRoomBattery.x, firstRoomBattery.y) + Vector3.up * 2;

                        var battery = PhotonNetwork.InstantiateSceneObject("GrabObject_Battery", firstRoomBatteryPos, Quaternion.identity).GetComponent<GrabObject>();
                        batteryFirstRoom = battery;
                    }

                    // Cleans the style's shared list, which every room using that style also
                    // reads.
                    roomNode.roomStyle.preexistingObjects.RemoveAll(obj => obj == null);

                    for (int i = 0; i < roomNode.roomStyle.objectAmount; i++)
                    {
                        var cell = nonAlienCells[generator.RandomRange(0, nonAlienCells.Count)];
                        var pos = CellToWorldPos(cell.x, cell.y) + Vector3.up;

                        // In fixed mode the i-th prefab is used, so the list needs at least
                        // objectAmount entries; in random mode any entry may repeat.
                        var go = roomNode.roomStyle.isObjectDropRandom ? null : roomNode.roomStyle.preexistingObjects[i];

                        if (roomNode.roomStyle.isObjectDropRandom) {
                            go = roomNode.roomStyle.preexistingObjects[generator.RandomRange(0, roomNode.roomStyle.preexistingObjects.Count)];
                        }

                        InstantiateObjectOrBox(go, pos);
                    }
                }   
            }
        }

        loadingStage++;
    }

    /// <summary>
    /// Spawns a construction box that remembers the prefab when it carries a Constructable
    /// component, otherwise spawns the prefab itself by name; the spawned object is returned either
    /// way.
    /// </summary>
    GameObject InstantiateObjectOrBox(GameObject go, Vector3 pos)
    {
        Constructable constructable;

        if ((constructable = go.GetComponent<Constructable>()) != null)
        {
            // The box prefab name is built from the Constructable's boxType, and each client is
            // told the original prefab name through SetPrefabName.
            var box = PhotonNetwork.InstantiateSceneObject("GrabObject_ConstructionBox_" + constructable.boxType, pos, Quaternion.identity);
            var constructionBox = box.GetComponent<ConstructionBox>();

            constructionBox.ObjectId = constructable.ObjectId;
            constructionBox.photonView.RPC("SetPrefabName", RpcTarget.All, go.name);

            return box;
        }
        else
        {
            return PhotonNetwork.InstantiateSceneObject(go.name, pos, Quaternion.identity);
        }
    }

    [PunRPC]
    void AddShipRoomData()
    {
        // Copies each generator node's data into its ShipRoom, derives the wall and door cells
        // around the floor, initialises the room and registers it with RoomManager.
        foreach (var node in generator.roomNodes)
        {
            var shipRoom = node.transform.GetComponent<ShipRoom>();
            shipRoom.styleType = node.styleType;
            shipRoom.floorParent = node.floorParent;
            shipRoom.wallParent = node.wallParent;
            shipRoom.canvasFloor = node.canvasFloor;
            // canvasFloor comes from CreateDirtFloor, so this step must run after it.
            shipRoom.canvasCollider = node.canvasFloor.GetComponent<Collider>();
            shipRoom.inkCanvas = node.canvasFloor.GetComponent<InkCanvas>();
            shipRoom.generatorCell = node.generatorPos;
            shipRoom.outletsCells = node.outletsPos;
            shipRoom.floorCells = node.floorCells;

            shipRoom.floorPos = new List<Vector3>();

            foreach (var cell in node.floorCells)
                shipRoom.floorPos.Add(CellToWorldPos(cell.x, cell.y));

            // Wall and door cells are gathered from the 3x3 block around each floor cell,
            // diagonals included; List.Contains keeps each cell once.
            shipRoom.wallCells = new List<Cell>();
            shipRoom.doorsCells = new List<Cell>();

            foreach (var floorCell in node.floorCells)
            {
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        Cell cellToAdd = new Cell(floorCell.x + i, floorCell.y + j);

                        if (IsWall(cellToAdd.x, cellToAdd.y) && !shipRoom.wallCells.Contains(cellToAdd))
                            shipRoom.wallCells.Add(cellToAdd);
                        if ((IsDoor(cellToAdd.x, cellToAdd.y)) && !shipRoom.doorsCells.Contains(cellToAdd))
                            shipRoom.doorsCells.Add(cellToAdd);
                    }
                }
            }

            // Hash-set copies built with CellComparer give fast membership tests alongside the
            // ordered lists.
            shipRoom.wallCellsHashSet = new HashSet<Cell>(shipRoom.wallCells, new Cell.CellComparer());
            shipRoom.doorsCellsHashSet = new HashSet<Cell>(shipRoom.doorsCells, new Cell.CellComparer());

            shipRoom.Initialize();
            Singleton<RoomManager>.Instance.Rooms.Add(shipRoom);
        }
            
        // The construction grid is initialised once, after every room has been registered.
        Singleton<ConstructionGrid>.Instance.Initialize();
        
        // Adds three rather than one, so the whole sequence totals 15 stages.
        loadingStage += 3;
    }

    /// <summary>
    /// Assigned in InstantiateDoors on every client.
    /// </summary>
    public SpaceshipNode entranceRoomNode;
    public ShipRoom entranceShipRoom;

    /// <summary>
    /// Public entry point that scatters alien dirt across the rooms, broadcasts it to all clients
    /// in a single RPC, then sends CleanRPC calls and deactivates rooms.
    /// </summary>
    public void RandomizeDirt()
    {
        float radius = 0.05f;
        float uniformity = 1;
        float minDirtAmount = 6;
        float maxDirtAmount = 10;

        // In the tutorial, the first room processed after skipping the entrance (index 0) gets
        // only a single dirty cell and keeps its constructables.
        int excludeIndex = 0;

        List<Vector3> positions = new List<Vector3>();
        List<float> angles = new List<float>();

        int index = 0;

        foreach (var roomNode in generator.roomNodes)
        {
            float rand = 1;

            // In the tutorial the entrance room gets no dirt at all; index is not raised for it.
            if (roomNode.isSpaceshipEntrance && IsTutorialLevel)
                continue;

            if (roomNode.isSpaceshipEntrance)
            {
                var entranceDoorPos = Singleton<RoomManager>.Instance.entranceRoom.entranceDoor.transform.position;
                // Entrance cells are sorted nearest-first to the entrance door; distance
                // differences are scaled by 100 and truncated, so gaps under 0.01 units count as
                // equal.
                roomNode.floorCells.Sort((x, y) => (int)((Vector3.Distance(CellToWorldPos(x.x, x.y), entranceDoorPos) - Vector3.Distance(CellToWorldPos(y.x, y.y), entranceDoorPos)) * 100));
            }

            foreach (var cell in roomNode.floorCells)
            {
                // rand starts at 1, so for the entrance or the excluded room the first cell passes
                // at 0 and the second breaks at -1; for the entrance, only the cell nearest the
                // door gets dirt.
                if (roomNode.isSpaceshipEntrance || (IsTutorialLevel && index == excludeIndex))
                {
                    rand--;
                    if (rand < 0)
                        break;
                }

                var position = CellToWorldPos(cell.x, cell.y);

                // Create alien dirt on tiled position
                for (int i = 0; i < UnityEngine.Random.Range(minDirtAmount, maxDirtAmount); i++)
                {
                    // The loop bound is redrawn on every check; 6 to 10 blobs result. Offsets
                    // accumulate on position, so the blobs drift away from the cell centre in
                    // steps of up to one unit.
                    Vector2 randOffset = UnityEngine.Random.insideUnitCircle * uniformity;
                    position.x += randOffset.x;
                    position.z += randOffset.y;
                    positions.Add(position);
                    angles.Add(UnityEngine.Random.Range(0f, 360f));
                }
            }

            index++;
        }

        // Positions and angles come from UnityEngine.Random on the caller only and are sent to all
        // clients, so every client paints the same dirt.
        PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.All, DirtType.Alien, positions.ToArray(), angles.ToArray(), radius, false);

        index = 0;

        // When Rooms holds only the rooms added by AddShipRoomData, they follow roomNodes order,
        // so index 0 here matches the excluded room above.
        foreach (var shipRoom in Singleton<RoomManager>.Instance.Rooms)
        {
            if (shipRoom.isSpaceshipEntrance)
                continue;

            // Doors are sent CleanRPC even in the excluded tutorial room, because the exclusion
            // check comes after this loop.
            foreach (var door in shipRoom.spaceshipDoors)
            {
                door.photonView.RPC("CleanRPC", RpcTarget.All, false, false);
            }

            if (IsTutorialLevel && index == excludeIndex)
                continue;

            foreach (var obj in shipRoom.constructablesInRoom)
            {
                obj.photonView.RPC("CleanRPC", RpcTarget.All, false, false);
            }

            // Every non-entrance, non-corridor room, the excluded tutorial room aside, is marked
            // inactive after its objects are sent CleanRPC.
            if (shipRoom.styleType != RoomStyleType.Corridor)
                shipRoom.SetInactive(true);

            index++;
        }
    }
}
