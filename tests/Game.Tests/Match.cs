using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>A match started as a player starts it in the host: title, player select, offline start.</summary>
    public abstract class MatchHarness : Harness
    {
        /// <summary>Runs the menus until the round is on; extra pads 1..n join before the start.</summary>
        protected static void StartMatch(int extraPads = 0)
        {
            Load(Host.Scenes.MainMenu);
            Assert.True(Host.Commands.Click("Start"));
            Frames(1);
            for (int pad = 1; pad <= extraPads; pad++)
                Press(pad, "Submit");
            Assert.True(Host.Commands.Click("StartMatch"));
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance.matchTime > 0, 120);
        }

        /// <summary>
        /// The SpawnManager is switched off, as the tutorial does, for a match that runs past its first minute: from then on eggs
        /// hatch in dirty rooms, and an alien hiding in a module destroys what is stored there, such as a core's battery.
        /// </summary>
        protected static void NoAlienEggs() => SpawnManager.Instance.gameObject.SetActive(false);

        /// <summary>Presses a Rewired action for one frame, as a pad would.</summary>
        protected static void Press(int player, string action)
        {
            ReInput.players.GetPlayer(player).SetButton(action, true);
            Frames(1);
            ReInput.players.GetPlayer(player).SetButton(action, false);
            Frames(1);
        }

        protected static PlayerCharacter Player => MultiplayerManager.instance.playerCharacters[0];

        /// <summary>The item lies on the floor in front of the player, who presses Interact.</summary>
        protected static void Grab(GrabObject item)
        {
            item.transform.position = Player.transform.position + Player.transform.forward;
            Seconds(0.2f);
            Press(0, "Interact");
            Assert.Same(item, Player.grabbing);
        }

        /// <summary>The player steps up to the module, picks up the item there and puts it in with Interact.</summary>
        protected static void Store(GrabObject item, Module module)
        {
            Face(module, 1.5f);
            Grab(item);
            Seconds(0.5f);
            Press(0, "Interact");
            Frames(2);
        }

        /// <summary>The player carries the entrance's battery into its core.</summary>
        protected static void PowerEntrance()
        {
            // The core holds its wires dark for the first 2 s of the match.
            Seconds(2);
            var core = RoomManager.Instance.entranceRoom.roomCore;
            Store(Object.FindObjectOfType<Battery>(), core);
            Assert.True(core.isOn);
        }

        /// <summary>The player washes the core if it is dirty and stores a new battery in it.</summary>
        protected static void Power(ModuleEnergyCore core)
        {
            if (core.IsDirty)
                Wash(core);
            Store(Spawn("GrabObject_Battery", core.transform.position), core);
        }

        protected static GrabObject Spawn(string prefab, Vector3 position) =>
            PhotonNetwork.Instantiate(prefab, position, Quaternion.identity).GetComponent<GrabObject>();

        /// <summary>A bucket, filled as a faucet fills it, picked up by the player.</summary>
        protected static Bucket GrabFullBucket()
        {
            var bucket = PhotonNetwork.Instantiate("GrabObject_Bucket", Vector3.zero, Quaternion.identity).GetComponent<Bucket>();
            Frames(1);
            bucket.FillBucket(true);
            Grab(bucket);
            return bucket;
        }

        /// <summary>The player, facing the target with a bucket in hand, throws it from 2 m.</summary>
        protected static void Throw(Vector3 target)
        {
            Player.transform.position = target - Player.transform.forward * 2;
            Frames(30);
            Press(0, "UseItem");
            Seconds(1);
        }

        /// <summary>
        /// With the broom in hand the player holds Use and steps from stain to stain of the room, those nearest the cells first
        /// where cells are given, until none is left or it is done; each swing sweeps.
        /// </summary>
        protected static void Sweep(ShipRoom room, List<Cell> near = null, Func<bool> done = null)
        {
            ReInput.players.GetPlayer(0).SetButton("UseItem", true);
            Until(() =>
            {
                var dirt = room.DirtWorldPosition();
                if (near != null)
                    dirt = dirt.OrderBy(p => near.Min(c => Vector3.Distance(p, ConstructionGrid.GridToWorld(c)))).ToList();
                if (dirt.Count == 0 || done != null && done())
                    return true;
                Player.transform.position = dirt[0] - Player.transform.forward * 0.5f;
                return false;
            }, 120);
            ReInput.players.GetPlayer(0).SetButton("UseItem", false);
        }

        /// <summary>The player holds Use with the broom in hand, its head kept on the alien, until the condition holds.</summary>
        protected static void SwingAt(EnemyAI alien, Func<bool> done)
        {
            var broom = (Broom)Player.grabbing;
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() =>
            {
                Player.transform.position += alien.transform.position - broom.hitPosTransform.position;
                return done();
            }, 5);
            Player.rewiredPlayer.SetButton("UseItem", false);
        }

        /// <summary>The player throws a full bucket at the module, puts it down and steps back.</summary>
        protected static void Wash(Module module)
        {
            GrabFullBucket();
            Face(module, 2);
            Press(0, "UseItem");
            Seconds(1);
            Press(0, "Drop");
            Player.transform.position -= Player.transform.forward * 3;
        }

        /// <summary>
        /// The player stands at the distance from the module, facing it: in front of it, else at a side where no
        /// other module's trigger reaches the 1 m around the point 0.8 m ahead of the player, which it grabs from.
        /// </summary>
        protected static void Face(Module module, float distance)
        {
            var triggers = Object.FindObjectsOfType<ActivationTrigger>().Where(t => t.constructable != module)
                .Select(t => t.GetComponent<Collider>().bounds).ToList();
            bool Clear(Vector3 p) => triggers.All(b => b.min.x > p.x + 0.5f || b.max.x < p.x - 0.5f || b.min.z > p.z + 0.5f || b.max.z < p.z - 0.5f);
            var way = new[] { 0, 90, -90, 180 }.Select(angle => Quaternion.Euler(0, angle, 0) * module.transform.forward)
                .Where(w => Clear(module.transform.position + w * (distance - 0.8f))).DefaultIfEmpty(module.transform.forward).First();
            Player.transform.rotation = Quaternion.LookRotation(-way);
            Player.transform.position = module.transform.position + way * distance;
            Seconds(0.5f);
        }

        /// <summary>
        /// A workstation built from its box by the player in the room, by default the entrance, or where that has no space left for it
        /// off the outlets, the roomiest other room with no roomba, whose cleaning leaves trash bags about that the player would pick up.
        /// </summary>
        protected static T Build<T>(string workstation, ShipRoom room = null) where T : Constructable
        {
            var entrance = RoomManager.Instance.entranceRoom;
            ShipRoom elsewhere = null;
            if (room == null)
            {
                var roombaRooms = Object.FindObjectsOfType<Roomba>().Select(r => RoomManager.Instance.GetRoomThatContains(r.transform.position)).ToList();
                elsewhere = RoomManager.Instance.Rooms.Where(r => r != entrance && !roombaRooms.Contains(r)).OrderBy(r => r.floorCells.Count).Last();
            }
            var module = PlaceBox<T>(workstation, BuildCell(room ?? entrance, Resources.Load<GameObject>(workstation).GetComponent<Constructable>(), elsewhere));
            Assert.True(module.isConstructing);
            Until(() => !module.isConstructing, 30);
            return module;
        }

        /// <summary>
        /// A free cell of the room for the workstation, on an outlet only if it needs one, the other cells of a Medium or Large one
        /// off the outlets where the room leaves space, away from the items lying there.
        /// The grid builds on no dirty cell, so where each such cell is dirty the player first sweeps the stains by them with the broom;
        /// where items lie by each, such as the trash bags that sweeping leaves, it carries those by a free cell to the room's
        /// far end. It puts down what it holds meanwhile and takes it up again on that cell.
        /// </summary>
        protected static Cell BuildCell(ShipRoom room, Constructable prefab, ShipRoom elsewhere = null)
        {
            var cells = room.floorCells.Where(c => prefab.needPowerOutlet == room.outletsCells.Contains(c)).ToList();
            List<GrabObject> Near(Cell c) => Object.FindObjectsOfType<GrabObject>()
                .Where(i => !i.IsNotOnTheFloor && Vector3.Distance(i.transform.position, ConstructionGrid.GridToWorld(c)) <= 2.5f).ToList();
            bool onOutlets = false;
            bool Fits(Cell c) => Free(room, prefab, c, onOutlets) && Near(c).Count == 0;
            bool Open(Cell c) => ConstructionGrid.Instance.GetGridState(prefab.constructionTier, c) != GridState.Occupied;
            if (!cells.Any(Fits))
            {
                var held = Player.grabbing;
                if (held != null)
                    Press(0, "Drop");
                if (!cells.Any(c => Free(room, prefab, c)))
                {
                    // Only the stains by the cells are swept: over a stain the player gets dirty, and it faints before a soiled room is clean.
                    Grab(Object.FindObjectOfType<Broom>());
                    Sweep(room, cells.Where(Open).ToList(), () => cells.Any(c => Free(room, prefab, c)));
                }
                // Where no cell leaves the outlets spare, as in a small entrance after a few modules, the module goes elsewhere
                // if given, else takes an outlet.
                onOutlets = !cells.Any(c => Free(room, prefab, c));
                if (onOutlets && elsewhere != null)
                {
                    // The broom's last swing ends before it can be put down.
                    Seconds(0.5f);
                    if (Player.grabbing != null)
                        Press(0, "Drop");
                    Player.transform.position -= Player.transform.forward * 3;
                    if (held != null)
                        Grab(held);
                    return BuildCell(elsewhere, prefab);
                }
                var cell = cells.First(c => Free(room, prefab, c, onOutlets));
                // The farthest free cell, or where none lies out of reach, as in a small full room, the farthest cell.
                float Off(Cell c) => Vector3.Distance(ConstructionGrid.GridToWorld(c), ConstructionGrid.GridToWorld(cell));
                var far = ConstructionGrid.GridToWorld(room.floorCells.OrderBy(c => Open(c) && Off(c) > 3).ThenBy(Off).Last());
                for (int n = 0; n < 20 && (Player.grabbing != null || Near(cell).Any(i => i != held)); n++)
                {
                    if (Player.grabbing == null)
                    {
                        Player.transform.position = Near(cell).First(i => i != held).transform.position - Player.transform.forward;
                        Seconds(0.2f);
                        Press(0, "Interact");
                    }
                    Player.transform.position = far - Player.transform.forward;
                    Seconds(0.5f);
                    Press(0, "Drop");
                }
                Player.transform.position = ConstructionGrid.GridToWorld(cell);
                if (held != null)
                    Grab(held);
            }
            return cells.First(Fits);
        }

        /// <summary>The cell, and for a Medium or Large module a cell beside it (and for a Large one the two beyond), is clean and free, with floor before them to stand on.</summary>
        static bool Free(ShipRoom room, Constructable prefab, Cell cell, bool onOutlets = false)
        {
            return Clear(cell, prefab.constructionTier) && Sides(room, cell, prefab, onOutlets).Any();
        }

        static bool Clear(Cell cell, ModuleTier tier)
        {
            return ConstructionGrid.Instance.GetGridState(tier, cell) != GridState.Occupied && !PaintDirtManager.Instance.IsDirty(ConstructionGrid.GridToWorld(cell));
        }

        /// <summary>
        /// The ways to face the cell from floor cells of the room before it, each with the cell that a Medium or Large
        /// module also takes, the next one across that way, which must be clear, as must the two beyond them that a Large one takes.
        /// </summary>
        static IEnumerable<(Vector3 forward, Cell other)> Sides(ShipRoom room, Cell cell, Constructable module, bool onOutlets = false)
        {
            // The outlets are kept for the modules that need one, unless told otherwise.
            bool Spare(Cell c) => Clear(c, module.constructionTier) && (onOutlets || !room.outletsCells.Contains(c));
            bool large = module != null && module.constructionSize == ModuleSize.Large;
            bool medium = large || module != null && module.constructionSize == ModuleSize.Medium;
            foreach (var d in new[] { new Cell(0, 1), new Cell(1, 0), new Cell(0, -1), new Cell(-1, 0) })
            {
                var back = new Cell(-d.x, -d.y);
                var other = medium ? cell + new Cell(d.y, d.x) : cell;
                if (room.floorCells.Contains(cell + back) && (!medium || room.floorCells.Contains(other) && room.floorCells.Contains(other + back)
                    && Spare(other)) && (!large || new[] { cell + d, other + d }.All(c => room.floorCells.Contains(c) && Spare(c))))
                    yield return (new Vector3(d.x, 0, d.y), other);
            }
        }

        /// <summary>A construction box as the shop delivers it.</summary>
        protected static ConstructionBox Box(string workstation, Vector3 position)
        {
            var prefab = Resources.Load<GameObject>(workstation).GetComponent<Constructable>();
            var box = PhotonNetwork.InstantiateSceneObject("GrabObject_ConstructionBox_" + prefab.boxType, position, Quaternion.identity).GetComponent<ConstructionBox>();
            box.ObjectId = prefab.ObjectId;
            box.photonView.RPC("SetPrefabName", RpcTarget.All, workstation);
            Frames(2);
            return box;
        }

        /// <summary>The player picks up the workstation's box, as the shop delivers it, and places it on the cell with UseItem.</summary>
        protected static T PlaceBox<T>(string workstation, Cell cell) where T : Constructable
        {
            var box = Box(workstation, Player.transform.position);
            Grab(box);
            Aim(cell, box.constructable);
            Press(0, "UseItem");
            return (T)box.constructable;
        }

        /// <summary>
        /// Holds the box with the preview one step ahead on the cell, a Medium module's between the cell and a clear one beside it,
        /// a Large one's amid them and the two beyond.
        /// </summary>
        protected static void Aim(Cell cell, Constructable module = null)
        {
            var room = RoomManager.Instance.GetRoomFromConstructableCell(cell) ?? RoomManager.Instance.entranceRoom;
            var side = Sides(room, cell, module).Concat(Sides(room, cell, module, true)).DefaultIfEmpty((forward: Vector3.forward, other: cell)).First();
            bool large = module != null && module.constructionSize == ModuleSize.Large;
            Player.transform.rotation = Quaternion.LookRotation(side.forward);
            Player.transform.position = (ConstructionGrid.GridToWorld(cell) + ConstructionGrid.GridToWorld(side.other)) / 2
                + side.forward * ((large ? ConstructionGrid.cellsize / 2 : 0) - 1.2f);
            Seconds(0.5f);
        }

        /// <summary>A key pressed for one frame.</summary>
        protected static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>Steps frames until the condition holds; fails after the given game seconds.</summary>
        protected static void Until(Func<bool> condition, float seconds)
        {
            int frames = (int)(seconds / Host.Program.FrameStep);
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                    return;
                Frames(1);
            }
            Assert.True(condition(), "condition not met within " + seconds + " s");
        }
    }
}
