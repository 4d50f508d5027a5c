using System.Linq;
using Photon.Pun;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs of the ship's work: cleaning, shopping, building, power, workstations, food and rest.</summary>
    public class WorkJobTests : MatchHarness
    {
        readonly ITestOutputHelper o;
        public WorkJobTests(ITestOutputHelper o) { this.o = o; }

        static PlayerCharacter Player => MultiplayerManager.instance.playerCharacters[0];

        static ShipRoom Entrance => Object.FindObjectsOfType<ShipRoom>().First(r => r.isSpaceshipEntrance);

        /// <summary>The engine reports the item in the grab trigger; the pad presses Interact.</summary>
        static void Grab(GrabObject item)
        {
            item.transform.position = Player.transform.position + Player.transform.forward;
            Player.grabTrigger.SendMessage("OnTriggerStay", item.GetComponent<Collider>());
            Frames(1);
            Press(0, "Interact");
            Assert.Same(item, Player.grabbing);
        }

        /// <summary>The engine reports the module's activation trigger in the grab trigger.</summary>
        static void Reach(Constructable module)
        {
            Player.transform.position = module.transform.position - Player.transform.forward * 1.5f;
            Player.grabTrigger.SendMessage("OnTriggerStay", module.GetComponentInChildren<ActivationTrigger>().GetComponent<Collider>());
            Seconds(0.5f);
        }

        [Fact]
        public void CleanDirtWithTheBroom()
        {
            StartMatch();
            var room = Entrance;
            Grab(Object.FindObjectOfType<Broom>());
            // Alien stains as a sleeping room gets them, enough for a trash bag.
            room.RandomizeDirt(3);
            Frames(2);
            int dirty = room.DirtPositions().Count;
            o.WriteLine("dirty " + dirty);

            var dummy = Player.charAnimator.gameObject;
            for (int sweep = 0; sweep < 200 && room.DirtPositions().Count > 0; sweep++)
            {
                Player.transform.position = room.DirtWorldPosition()[0] - Player.transform.forward * 0.5f;
                dummy.SendMessage("OnAnimationAttack");
                Frames(2);
            }
            Assert.Empty(room.DirtPositions());
            Assert.Contains(Object.FindObjectsOfType<GrabObject>(), g => g.name.StartsWith("GrabObject_Trash"));
            Seconds(1.5f);
            Assert.False(room.IsDirty);
            Assert.True(room.floorParent.GetComponent<MeshRenderer>().material.GetFloat("_ShineProgress") > 0);
        }
    
        [Fact]
        public void FillAndThrowABucket()
        {
            StartMatch();
            var faucet = Object.FindObjectOfType<ModuleFaucet>();
            var bucket = (Bucket)faucet.StoredItem;
            Assert.True(bucket.IsFull);
            Until(() => !faucet.IsProcessing, 10);
            Reach(faucet);
            Press(0, "Interact");
            Assert.Same(bucket, Player.grabbing);

            var core = Entrance.roomCore;
            core.photonView.RPC("CleanRPC", RpcTarget.All, false);
            Assert.True(core.IsDirty);
            Player.transform.position = core.transform.position - Player.transform.forward * 2;
            Frames(30);
            Press(0, "UseItem");
            Player.charAnimator.gameObject.SendMessage("OnBucketUse");
            Seconds(0.5f);
            Assert.False(bucket.IsFull);
            Assert.False(core.IsDirty);

            Reach(faucet);
            Press(0, "Interact");
            Assert.Same(bucket, faucet.StoredItem);
            Assert.True(bucket.IsFull);
        }
    
        [Fact]
        public void QuarantineWithTheSpray()
        {
            StartMatch();
            var spray = PhotonNetwork.InstantiateSceneObject("GrabObject_Spray", Player.transform.position, Quaternion.identity).GetComponent<Spray>();
            Frames(2);
            Grab(spray);
            var core = Entrance.roomCore;
            Player.transform.position = core.transform.position - Player.transform.forward * 1.5f;
            spray.triggerTransform.SendMessage("OnTriggerStay", core.GetComponent<Collider>());

            ReInput.players.GetPlayer(0).SetButton("UseItem", true);
            Seconds(1.5f);
            Assert.False(core.InQuarantine);
            Seconds(1.5f);
            ReInput.players.GetPlayer(0).SetButton("UseItem", false);
            Frames(2);
            Assert.True(core.InQuarantine);
            Assert.True(spray == null);
            Assert.Null(Player.grabbing);
        }
    
        [Fact]
        public void ShopPurchaseAndDelivery()
        {
            StartMatch();
            int credits = LoopManager.Instance.Credits;
            var before = Object.FindObjectsOfType<GrabObject>().ToList();
            Press(0, "Shop");
            Assert.True(ShopManager.Instance.beingUsed);
            Press(0, "Interact");
            var purchase = ShopManager.Instance.shopPurchases.Last();
            Assert.Equal("Object-Broom", purchase.itemID);
            Assert.Equal(credits - purchase.pricePaid, LoopManager.Instance.Credits);
            o.WriteLine(purchase.prefab.name + " " + purchase.pricePaid + " " + purchase.time);

            Seconds(purchase.time + 3);
            var delivered = Object.FindObjectsOfType<Broom>().Except(before).Single();
            o.WriteLine(delivered.name);
            Assert.True(Vector3.Distance(delivered.transform.position, ShopManager.Instance.deliveryTransform.position) < 2);
        }

        [Fact]
        public void ShopRefusesWithoutCredits()
        {
            StartMatch();
            LoopManager.Instance.Credits = 5;
            int purchases = ShopManager.Instance.shopPurchases.Count;
            Press(0, "Shop");
            Press(0, "Interact");
            Assert.Equal(5, LoopManager.Instance.Credits);
            Assert.Equal(purchases, ShopManager.Instance.shopPurchases.Count);
        }
    
        /// <summary>A free, clean floor cell of the room for the given tier.</summary>
        static Cell FreeCell(ShipRoom room, ModuleTier tier, GridState state = GridState.Empty)
        {
            return room.floorCells.First(c => ConstructionGrid.Instance.GetGridState(tier, c) == state
                && !PaintDirtManager.Instance.IsDirty(ConstructionGrid.GridToWorld(c)));
        }

        /// <summary>A construction box as the shop delivers it.</summary>
        static ConstructionBox Box(string workstation, Vector3 position)
        {
            var prefab = Resources.Load<GameObject>(workstation).GetComponent<Constructable>();
            var box = PhotonNetwork.InstantiateSceneObject("GrabObject_ConstructionBox_" + prefab.boxType, position, Quaternion.identity).GetComponent<ConstructionBox>();
            box.ObjectId = prefab.ObjectId;
            box.photonView.RPC("SetPrefabName", RpcTarget.All, workstation);
            Frames(2);
            return box;
        }

        /// <summary>Holds the box with the preview one step ahead on the cell.</summary>
        static void Aim(ConstructionBox box, Cell cell)
        {
            Player.transform.rotation = Quaternion.identity;
            Player.transform.position = ConstructionGrid.GridToWorld(cell) - Vector3.forward * 1.2f;
            Seconds(0.5f);
        }

        [Fact]
        public void BuildAndDeconstructAModule()
        {
            StartMatch();
            var room = Entrance;
            var cell = FreeCell(room, ModuleTier.Middle);
            var box = Box("Workstation_Bike", Player.transform.position);
            Grab(box);
            Aim(box, cell);
            var bike = (ModuleBike)box.constructable;
            Assert.True(bike.gameObject.activeSelf);
            Assert.True(Object.FindObjectOfType<GridHUD>().canBuild);

            Press(0, "UseItem");
            Assert.True(bike.isConstructing);
            Until(() => !bike.isConstructing, 30);
            Seconds(3);
            Assert.False(bike.isConstructing);
            Assert.True(box == null);
            Assert.Equal(GridState.Occupied, ConstructionGrid.Instance.GetGridState(ModuleTier.Middle, cell));
            Assert.Contains(bike, room.constructablesInRoom);

            Reach(bike);
            ReInput.players.GetPlayer(0).SetButton("Drop", true);
            Seconds(GameValues.Instance.DefaultDeconstructionTime + 1);
            ReInput.players.GetPlayer(0).SetButton("Drop", false);
            Assert.False(bike.gameObject.activeSelf);
            Assert.Equal(GridState.Empty, ConstructionGrid.Instance.GetGridState(ModuleTier.Middle, cell));
            Assert.Contains(Object.FindObjectsOfType<ConstructionBox>(), b => b.constructable == bike);
        }

        [Fact]
        public void BuildRulesOnTheGrid()
        {
            StartMatch();
            var room = Entrance;
            var lamp = Box("Workstation_Lamp", Player.transform.position);
            Grab(lamp);
            var hud = Object.FindObjectsOfType<GridHUD>().Single(h => h.constructable == lamp.constructable);
            var empty = FreeCell(room, ModuleTier.Middle);
            var outlet = FreeCell(room, ModuleTier.Middle, GridState.Outlet);

            // A lamp needs an outlet: refused on a plain floor cell, allowed on an outlet.
            Aim(lamp, empty);
            Assert.False(hud.canBuild);
            Press(0, "UseItem");
            Assert.False(lamp.constructable.isConstructing);
            Aim(lamp, outlet);
            Assert.True(hud.canBuild);
            Assert.Same(room.GetOutlet(outlet), lamp.constructable.powerOutlet);

            // An occupied cell (the room's core) and a cell outside every room are refused.
            Aim(lamp, ConstructionGrid.WorldToGrid(room.roomCore.transform.position));
            Assert.False(hud.canBuild);
            Aim(lamp, ConstructionGrid.WorldToGrid(ShopManager.Instance.deliveryTransform.position));
            Assert.False(hud.canBuild);
        }

        [Fact]
        public void PowerARoom()
        {
            StartMatch();
            var room = Entrance;
            var core = room.roomCore;
            Seconds(2);
            Assert.False(core.isOn);
            Grab(Object.FindObjectOfType<Battery>());
            Reach(core);
            Press(0, "Interact");
            Frames(2);
            Assert.True(core.isOn);
            Assert.Equal(RoomStatus.Safe, room.Status);
            Assert.NotEmpty(room.outlets);
            Assert.All(room.outlets, outlet => Assert.True(outlet.isPowered));
            Assert.All(core.powerWires, wire => Assert.Equal(GameValues.Instance.lightStripOnColor, wire.powerWires[0].material.GetColor("_EmissionColor")));

            Seconds(1);
            Press(0, "Interact");
            Frames(2);
            Assert.IsType<Battery>(Player.grabbing);
            Assert.False(core.isOn);
            Assert.All(room.outlets, outlet => Assert.False(outlet.isPowered));
        }

        [Fact]
        public void DoorsRoomSleepAndFog()
        {
            StartMatch();
            var door = Entrance.spaceshipDoors.First(d => !d.IsDirty && d.ConnectedRooms.Length == 2);
            var room = door.ConnectedRooms.Single(r => r != Entrance);
            Until(() => room.fogofWar.fogofWarActive, 5);
            Until(() => room.inactive, GameValues.Instance.RoomDeactivateTime + 5);

            Reach(door);
            ReInput.players.GetPlayer(0).SetButton("Interact", true);
            Seconds(1);
            ReInput.players.GetPlayer(0).SetButton("Interact", false);
            Assert.True(door.IsOpened);
            Until(() => !room.fogofWar.fogofWarActive && !room.inactive, 2);

            Until(() => !door.IsOpened, 30);
            Until(() => room.fogofWar.fogofWarActive, 5);
        }

        [Fact]
        public void Dbg()
        {
            StartMatch();
            foreach (var d in Object.FindObjectsOfType<ModuleDoor>())
                o.WriteLine(d.name + " dirty " + d.IsDirty + " rooms " + string.Join(",", d.ConnectedRooms.Select(r => r.name)) + " entr " + Entrance.name);
        }
    }
}
