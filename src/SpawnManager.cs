/*
 * Spawns enemies once the game starts. Two coroutines run the spawning, each counting down only on
 * the master client while the game is not paused. One sends waves of eggs to doors between fogged
 * and revealed rooms. The other now and then places eggs inside dirty rooms, on the dirt cell with
 * the best score. Egg cells are tracked in a shared set and in each room's own egg list;
 * EggDestroyed clears both and records the hatched enemy. Update, which has no master-client
 * check, prunes dead enemies and, once timeSlots10min is above zero, evolves one cockroach at
 * intervals.
 */
using Photon.Pun;
using Rewired.Integration.UnityUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static LoopLevel;

public class SpawnManager : Singleton<SpawnManager>
{
    [SerializeField]
    private GameObject alienPrefab;
    public int transformOneAlienInterval;
    private float transformNextAlienTimer;
    #region Alien Spawning
    /// <summary>
    /// Cap on eggs plus aliens in one room. It starts at InitialMaxAliensPerRoom, grows by
    /// IncreaseAliensPerMinute for every 60 of matchTime, is capped at MaxAliensPerRoom and then
    /// rounded. Example: initial 3, increase 0.5 and matchTime 300 give 5.5, which rounds to 6.
    /// </summary>
    int maxEggsAliensPerRoom
    {
        get
        {
            return Mathf.RoundToInt(Mathf.Min(GameValues.Instance.MaxAliensPerRoom, GameValues.Instance.InitialMaxAliensPerRoom + (Singleton<LoopManager>.Instance.matchTime / 60) * GameValues.Instance.IncreaseAliensPerMinute));
        }
    }
    /// <summary>
    /// Dirt-grid cells that hold an egg, across all rooms. GetBestCell skips these cells and scores
    /// their neighbours lower.
    /// </summary>
    private HashSet<Cell> eggs = new HashSet<Cell>();
    /// <summary>
    /// Enemies that hatched from eggs, added by EggDestroyed.
    /// </summary>
    private List<EnemyAI> enemies = new List<EnemyAI>();
    #endregion
    public List<EnemyAI> Enemies
    {
        get => enemies; set => enemies = value;
    }

    protected override void Awake()
    {
        base.Awake();

        // Both routines are wired to LoopManager events here, so the LoopManager instance must
        // exist before this Awake runs.
        Singleton<LoopManager>.Instance.OnGameStarted += StartRoutines;
        Singleton<LoopManager>.Instance.OnGameOver += StopRoutines;
    }

    private void StartRoutines()
    {
        StartCoroutine(UpdateWaves());
        StartCoroutine(UpdateRoomsSpawn());
    }

    private void Update()
    {
        // Unity's overloaded null check also matches enemies that have been destroyed, so they
        // drop out before the cockroach counts below.
        enemies.RemoveAll(e => e == null);

        //Transform roaches
        if (Singleton<LoopManager>.Instance.timeSlots10min > 0)
        {
            // The interval shrinks by 30 for each time slot and never goes below 15. Example:
            // interval 120 with 2 slots gives a wait of 60; with 4 slots it gives 120 - 120 = 0,
            // which is raised to 15.
            float percentImprovement = Singleton<LoopManager>.Instance.timeSlots10min * 30;
            if (transformNextAlienTimer < Mathf.Max(transformOneAlienInterval - percentImprovement, 15))
            {
                transformNextAlienTimer += Time.deltaTime;
            }
            else
            {
                // The timer is reset even when TransformOneAlien ends up evolving nothing.
                transformNextAlienTimer = 0;
                TransformOneAlien();
            }
        }
    }
    private void TransformOneAlien()
    {
        // Stops when flying cockroaches make up more than 66% of all enemies. Example: 7 flying
        // out of 10 is above 6.6, so nothing evolves. With no enemies, 0 > 0 is false and the
        // lists below are simply empty.
        if (enemies.FindAll(e => e is Cockroach && (e as Cockroach).flying).Count > enemies.Count * 0.66f)
        {
            return;
        }
        // Eligible cockroaches are active, not stunned and not being stored. GetComponent assumes
        // every cockroach carries a GrabObjectEnemy.
        List<EnemyAI> cockroaches = enemies.FindAll(e => e is Cockroach && e.gameObject.activeInHierarchy && !e.Vulnerable.isStunned && !e.GetComponent<GrabObjectEnemy>().IsBeingStored);
        EnemyAI cockroachFlying = cockroaches.Find(e => (e as Cockroach).flying);
        // If an eligible cockroach already flies, or none is eligible, a random non-flying,
        // unstunned and unstored cockroach is chosen instead, whether or not it is active.
        // Otherwise every eligible one is non-flying and one of them is picked at random.
        if (cockroachFlying || cockroaches.Count == 0)
        {
            List<EnemyAI> cockroachesNotFlying = enemies.FindAll(e => e is Cockroach && !(e as Cockroach).flying && !e.Vulnerable.isStunned && !e.GetComponent<GrabObjectEnemy>().IsBeingStored);
            if (cockroachesNotFlying.Count > 0)
                (cockroachesNotFlying[Random.Range(0, cockroachesNotFlying.Count)] as Cockroach).Evolve();
        }
        else
        {
            (cockroaches[Random.Range(0, cockroaches.Count)] as Cockroach).Evolve();
        }
    }

    private void StopRoutines()
    {
        // This also stops any SpawnEgg coroutines this component started.
        StopAllCoroutines();
    }

    IEnumerator UpdateWaves()
    {
        float initialTimer = GameValues.Instance.TimeForFirstWave;
        // The first-wave delay only runs down on the master client while unpaused; yield return 1
        // waits one frame.
        while (initialTimer > 0)
        {
            if (PhotonNetwork.IsMasterClient && !Singleton<LoopManager>.Instance.GamePaused)
            {
                initialTimer -= Time.deltaTime;
            }
            yield return 1;
        }
        Debug.Log("Start Waves!");
        AudioManager.SetMusicParameter("Progression", 2);
        // Example: start 3, increase per room 0.5 and 4 rooms give a first wave of 5 eggs.
        float currWaveSize = GameValues.Instance.WaveSizeStart + GameValues.Instance.WaveSizeIncreasePerRoom * Singleton<RoomManager>.Instance.RoomCount;
        float currWaveTime = GameValues.Instance.WaveTimeBetween;
        float baseWaveTime = currWaveTime;
        int waveNumber = 0;
        while (true)
        {
            if (PhotonNetwork.IsMasterClient && !Singleton<LoopManager>.Instance.GamePaused)
            {
                int eggsToSpawn = Mathf.RoundToInt(currWaveSize);
                waveNumber++;

                Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.waveArrivesTension);
                Debug.Log($"Wave {waveNumber} - Spawning {eggsToSpawn} eggs.");

                // Only successful placements count, so the wave keeps retrying at random 0.5 to
                // 1.2 second gaps until enough qualifying doors have been found.
                while (eggsToSpawn > 0)
                {
                    if (FindDoorAndSpawnEgg())
                    {
                        eggsToSpawn--;
                    }
                    yield return new WaitForSeconds(Random.Range(0.5f, 1.2f));
                }

                int roomOn = Singleton<RoomManager>.Instance.RoomOnCount;
                // The gap counts down every frame. If the number of rooms switched on rises, the
                // time left is multiplied by 0.7; if it falls, by 1.3. Example: 40 seconds left
                // and one more room on leaves 28.
                while (currWaveTime >= 0)
                {
                    currWaveTime -= Time.deltaTime;
                    if (roomOn < Singleton<RoomManager>.Instance.RoomOnCount)
                    {
                        currWaveTime *= 0.7f;
                    }
                    else if (roomOn > Singleton<RoomManager>.Instance.RoomOnCount)
                    {
                        currWaveTime *= 1.3f;
                    }

                    roomOn = Singleton<RoomManager>.Instance.RoomOnCount;
                    yield return 1;
                }
                // Each later wave is bigger by a fixed amount.
                currWaveSize += GameValues.Instance.WaveSizeIncreaseAmount;
                // Next gap adds the configured increase to the previous base gap, floored at
                // WaveMinimumTime.
                baseWaveTime = Mathf.Max(baseWaveTime + GameValues.Instance.WaveTimeBetweenIncrease, GameValues.Instance.WaveMinimumTime);
                currWaveTime = baseWaveTime;

                //Increase timer between waves per player that died.
                int playersDead = MultiplayerManager.instance.playerCharacters.FindAll(obj => obj.dead || obj.isSleeping || obj.isPassedOut).Count;
                // The extra time for dead, sleeping or passed-out players applies to this gap only
                // and is not kept in baseWaveTime. Example: base 60, increase 10 and 2 such
                // players give 80.
                currWaveTime += GameValues.Instance.WaveTimeIncreaseIfPlayerDied * playersDead;
            }
            yield return 1;
        }
    }

    bool FindDoorAndSpawnEgg()
    {
        List<ModuleDoor> doorsInsideDanger = new List<ModuleDoor>();
        foreach (ShipRoom room in Singleton<RoomManager>.Instance.Rooms)
        {
            bool shouldContinue = false;
            // A corridor qualifies when any of its doors joins two rooms that are both not
            // inactive. Any other room qualifies when its fog of war is off.
            if (room.styleType == RoomStyleType.Corridor)
            {
                foreach (ModuleDoor roomDoor in room.spaceshipDoors)
                {
                    //find unactive rooms before corridor an info if they are doors or parts of unactive rooms

                    if (!roomDoor.ConnectedRooms[1].inactive && !roomDoor.ConnectedRooms[0].inactive)
                    {
                        shouldContinue = true;
                        break;
                    }
                }
            }
            else
            {
                if (!room.fogofWar.fogofWarActive)
                {
                    shouldContinue = true;
                }
            }
            if (shouldContinue)
            {
                foreach (ModuleDoor roomDoor in room.spaceshipDoors)
                {
                    // A door qualifies when it is dirty, may spawn an egg, joins at least two
                    // rooms, and exactly one side is fogged while the revealed side is not full. A
                    // door that appears in the lists of two qualifying rooms is added twice, which
                    // doubles its chance in the random pick.
                    if (roomDoor.IsDirty && roomDoor.CanSpawnAnEgg() && roomDoor.ConnectedRooms.Length > 1 &&
                        ((!roomDoor.ConnectedRooms[1].isFullOfEnemies && !roomDoor.ConnectedRooms[1].fogofWar.fogofWarActive && roomDoor.ConnectedRooms[0].fogofWar.fogofWarActive) || 
                        (!roomDoor.ConnectedRooms[0].isFullOfEnemies && !roomDoor.ConnectedRooms[0].fogofWar.fogofWarActive && roomDoor.ConnectedRooms[1].fogofWar.fogofWarActive)))
                    {
                        doorsInsideDanger.Add(roomDoor);
                    }
                }
            }
        }

        //Choose a door and spawn an egg.
        if (doorsInsideDanger.Count > 0)
        {
            ModuleDoor doorChosen = doorsInsideDanger[Random.Range(0, doorsInsideDanger.Count)];
            //choose room on the opposite side that is not full of aliens, otherwise choose by distance from players.
            ShipRoom connectedRoomChosen = null;

            // A full side is avoided, so the egg faces the other room. When neither side is full,
            // the room closer to players is chosen; a tie goes to ConnectedRooms[1].
            if (doorChosen.ConnectedRooms[0].isFullOfEnemies)
                connectedRoomChosen = doorChosen.ConnectedRooms[1];
            else if (doorChosen.ConnectedRooms[1].isFullOfEnemies)
                connectedRoomChosen = doorChosen.ConnectedRooms[0];
            else
            {
                //distance of each room from any player alive
                Dictionary<ShipRoom, int> distanceFromAnyPlayer = Singleton<RoomManager>.Instance.DistanceFromAnyPlayer();
                if (distanceFromAnyPlayer[doorChosen.ConnectedRooms[1]] > distanceFromAnyPlayer[doorChosen.ConnectedRooms[0]])
                    connectedRoomChosen = doorChosen.ConnectedRooms[0];
                else
                    connectedRoomChosen = doorChosen.ConnectedRooms[1];
            }

            if (connectedRoomChosen != null)
            {
                // The side comes from the sign of the room centre's x in the door's local space.
                bool positivePosition = doorChosen.transform.InverseTransformPoint(connectedRoomChosen.centeredPosition).x > 0;
                // If that side cannot take an egg, false is returned and the wave loop tries
                // again.
                if (doorChosen.CanSpawnOnSide(positivePosition))
                {
                    SpawnEggOnDoor(doorChosen, connectedRoomChosen, positivePosition);
                    return true;
                }
            }
        }
        return false;
    }

    IEnumerator UpdateRoomsSpawn()
    {
        float initialTimer = GameValues.Instance.FirstSpawnCooldown;
        while (initialTimer > 0)
        {
            if (PhotonNetwork.IsMasterClient && !Singleton<LoopManager>.Instance.GamePaused)
            {
                initialTimer -= Time.deltaTime;
            }
            yield return 1;
        }
        Debug.Log("Start Eggs in Room!");

        while (true)
        {
            if (PhotonNetwork.IsMasterClient && !Singleton<LoopManager>.Instance.GamePaused)
            {
                foreach (ShipRoom room in Singleton<RoomManager>.Instance.Rooms)
                {
                    // Each room keeps its own countdown, lowered every frame.
                    room.SpawnTimer -= Time.deltaTime;
                    if (room.SpawnTimer <= 0)
                    {
                        // Random.value lies between 0 and 1, so this is a chance of tensionLevel +
                        // fixedTension. Example: 0.3 + 0.1 gives 40%, and a sum of 1 or more
                        // always spawns. The timer is reset whether or not an egg spawns.
                        if (room.IsDirty && Random.value <= Singleton<LoopManager>.Instance.tensionLevel + GameValues.Instance.fixedTension)
                        {
                            StartCoroutine(SpawnEgg(room));
                        }
                        room.SpawnTimer = GameValues.Instance.GetEggSpawnCooldown();
                    }
                }
            }
            yield return 1;
        }
    }

    /// <summary>
    /// Called from SpawnEgg on the main thread, so the eggs set and dirt grid are read consistently.
    /// </summary>
    void GetBestCell(out Cell bestCell, Dictionary<Cell, bool> dict)
    {
        int bestWeight = -1;
        int offset = 2;
        GameValue dirtThreshold = GameValues.Instance.DirtThreshold;
        // bestCell stays Vector2.zero when no cell reaches the threshold, and callers take that
        // value to mean "no cell".
        bestCell = Vector2.zero;
        foreach (KeyValuePair<Cell, bool> pair in dict)
        {
            Cell cell = pair.Key;
            bool value = pair.Value;

            //Check if Room might have space to spawn.
            GridState gridState = Singleton<ConstructionGrid>.Instance.GetGridState(ModuleTier.Middle, ConstructionGrid.WorldToGrid(PaintDirtManager.Instance.CellToWorldPosition(cell)));

            //Find best cell to spawn.
            if (value && gridState != GridState.Occupied && !eggs.Contains(cell))
            {
                //Evaluate weight.
                int weight = 0;
                // The loop bounds are exclusive on the upper side, so the window is 4x4 (x-2 to
                // x+1, y-2 to y+1) and includes the cell itself. Each egg in it counts -1 and each
                // dirty cell +1. Example: 12 dirty cells and 1 egg give 11.
                for (int i = cell.x - offset; i < cell.x + offset; i++)
                {
                    for (int j = cell.y - offset; j < cell.y + offset; j++)
                    {
                        Cell currCell = new Cell(i, j);

                        if (eggs.Contains(currCell))
                        {
                            weight--;
                        }
                        else if (dict.TryGetValue(currCell, out bool gridValue) && gridValue)
                        {
                            weight++;
                        }
                    }
                }

                // The score must beat the best so far and reach DirtThreshold; on a tie the cell
                // found first in dictionary order is kept.
                if (weight > bestWeight && weight >= dirtThreshold)
                {
                    bestWeight = weight;
                    bestCell = cell;
                }
            }
        }
    }

    void SpawnEggOnDoor(ModuleDoor door, ShipRoom room, bool positivePosition)
    {
        Cell bestCell = Vector2.zero;
        // The egg's grid cell is the door's own dirt cell, not a searched cell.
        bestCell = PaintDirtManager.Instance.WorldToDirtGridPos(door.transform.position);
        if (bestCell != Vector2.zero)
        {
            // The egg sits in an empty slot on the chosen side of the door, and the slot is linked
            // both ways through slotToEgg and slotOnDoor.
            Transform eggTransform = door.GetEmptyEggSlotPosition(positivePosition, true);
            Vector3 worldPosition = eggTransform.position;
            Quaternion rotation = eggTransform.rotation;

            GameObject newEgg = PhotonNetwork.InstantiateSceneObject("Egg", worldPosition, rotation);
            EggCockroachSpawn egg = newEgg.GetComponent<EggCockroachSpawn>();
            egg.door = door;
            egg.alienPrefabName = alienPrefab.name;
            egg.Initialize(GameValues.Instance.GetEggSpawnTimer(), bestCell);
            room.eggs.Add(egg.GridPosition);
            door.slotToEgg[eggTransform] = egg;
            egg.slotOnDoor = eggTransform;

            // door and slotOnDoor are set only on this instance, so the other clients receive
            // FindDoor, while every client receives the room by name.
            egg.photonView.RPC("SetRoom", RpcTarget.All, new object[] { room.gameObject.name });
            egg.photonView.RPC("FindDoor", RpcTarget.Others);
            egg.OnEggDestroyed += EggDestroyed;
            eggs.Add(bestCell);
        }
    }

    public IEnumerator SpawnEgg(ShipRoom room, bool force = false)
    {
        Cell bestCell = Vector2.zero;
        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        // force skips the per-room cap, which counts the room's enemies and eggs together.
        if (force || room.enemies.Count + room.eggs.Count < maxEggsAliensPerRoom)
        {
            // Short delay before the search, which runs on the main thread.
            yield return new WaitForSeconds(0.2f);
            GetBestCell(out bestCell, room.dirtGrid);
            position = PaintDirtManager.Instance.CellToWorldPosition(bestCell);

            // A zero cell means no cell passed the threshold, so no egg spawns.
            if (bestCell != Vector2.zero)
            {

                GameObject newEgg = PhotonNetwork.InstantiateSceneObject("Egg", position, rotation);
                EggCockroachSpawn egg = newEgg.GetComponent<EggCockroachSpawn>();
                egg.alienPrefabName = alienPrefab.name;
                egg.Initialize(GameValues.Instance.GetEggSpawnTimer(), bestCell);
                room.eggs.Add(egg.GridPosition);

                egg.photonView.RPC("SetRoom", RpcTarget.All, new object[] { room.gameObject.name });
                egg.OnEggDestroyed += EggDestroyed;
                eggs.Add(bestCell);
            }
        }

        yield return 1;
    }

    /// <summary>
    /// Called when an egg is destroyed. It clears the egg's cell from the shared set and from its
    /// room, and records the hatched enemy if there is one.
    /// </summary>
    void EggDestroyed(Egg egg, EnemyAI enemy)
    {
        eggs.Remove(egg.GridPosition);
        egg.GetRoom().eggs.Remove(egg.GridPosition);
        if (enemy)
        {
            enemies.Add(enemy);
        }
    }
}
