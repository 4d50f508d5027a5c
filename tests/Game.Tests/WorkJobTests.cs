using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs of the ship's work: cleaning, shopping, building, power, workstations, food and rest.</summary>
    public class WorkJobTests : MatchHarness
    {
        static ShipRoom Entrance => Object.FindObjectsOfType<ShipRoom>().First(r => r.isSpaceshipEntrance);

        /// <summary>The player steps up to the module, facing it.</summary>
        static void Reach(Constructable module)
        {
            Player.transform.position = module.transform.position - Player.transform.forward * 1.5f;
            Seconds(0.5f);
        }

        /// <summary>A free, clean floor cell of the room for the given tier.</summary>
        static Cell FreeCell(ShipRoom room, ModuleTier tier, GridState state = GridState.Empty)
        {
            return room.floorCells.First(c => ConstructionGrid.Instance.GetGridState(tier, c) == state
                && !PaintDirtManager.Instance.IsDirty(ConstructionGrid.GridToWorld(c)));
        }

        /// <summary>Waits for the horta's next fruit and picks it up.</summary>
        static Fruit Harvest(ModuleHorta horta)
        {
            Until(() => horta.StoredItem is Fruit, GameValues.Instance.HortaProcessTime * 2);
            var fruit = (Fruit)horta.StoredItem;
            Face(horta, 1.5f);
            Press(0, "Interact");
            Assert.Same(fruit, Player.grabbing);
            Assert.True(horta.IsProcessing);
            return fruit;
        }

        [Fact]
        public void CleanDirtWithTheBroom()
        {
            StartMatch();
            var room = Entrance;
            Grab(Object.FindObjectOfType<Broom>());
            // Alien stains as a sleeping room gets them, enough for a trash bag.
            room.RandomizeDirt(3);
            Seconds(0.6f);
            Assert.True(room.IsDirty);

            Sweep(room);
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
            Throw(core.transform.position);
            Assert.False(bucket.IsFull);
            Assert.False(core.IsDirty);

            Reach(faucet);
            Press(0, "Interact");
            Assert.Same(bucket, faucet.StoredItem);
            Assert.True(bucket.IsFull);

            // Floor dirt 2 m ahead of a player facing down (MoveVertical -1) is washed off too. The ship stains the entrance only
            // by its door, where the stains may fall past the door or the core's wash take them, so the floor is stained as a room is.
            var room = Entrance;
            room.RandomizeDirt(room.floorCells.Count);
            GrabFullBucket();
            Player.transform.rotation = Quaternion.Euler(0, 225, 0);
            var dirt = room.DirtWorldPosition().First(d => RoomManager.Instance.GetRoomThatContains(d - Player.transform.forward * 2, 0) == room);
            Throw(dirt);
            Assert.DoesNotContain(dirt, room.DirtWorldPosition());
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
            Press(0, "Shop");

            // A box lies where the portal opens; the broom falls past it to the floor, where the player picks it up
            // (the match's own broom, which would come first, put behind the player).
            Until(() => purchase.instantiatePos != Vector3.zero, purchase.time + 2);
            Box("Workstation_Recycler", purchase.instantiatePos);
            Seconds(6);
            var delivered = Object.FindObjectsOfType<Broom>().Except(before).Single();
            Assert.True(Vector3.Distance(delivered.transform.position, ShopManager.Instance.deliveryTransform.position) < 2);
            var spot = delivered.transform.position - Player.transform.forward * 0.8f;
            Player.transform.position = new Vector3(spot.x, Player.transform.position.y, spot.z);
            before.OfType<Broom>().Single().transform.position = Player.transform.position - Player.transform.forward * 2;
            Seconds(0.2f);
            Press(0, "Interact");
            Assert.Same(delivered, Player.grabbing);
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

        [Fact]
        public void BuildAndDeconstructAModule()
        {
            StartMatch();
            var room = Entrance;
            var cell = FreeCell(room, ModuleTier.Middle);
            var box = Box("Workstation_Bike", Player.transform.position);
            Grab(box);
            Aim(cell);
            var bike = (ModuleBike)box.constructable;
            Assert.True(bike.gameObject.activeSelf);
            Assert.True(Object.FindObjectOfType<GridHUD>().canBuild);

            Press(0, "UseItem");
            Assert.True(bike.isConstructing);
            Until(() => !bike.isConstructing, 30);
            Seconds(3);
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
            var empty = FreeCell(room, ModuleTier.Middle);
            var outlet = FreeCell(room, ModuleTier.Middle, GridState.Outlet);

            // A lamp needs an outlet: refused on a plain floor cell, allowed on an outlet.
            Aim(empty);
            var hud = Object.FindObjectsOfType<GridHUD>().Single(h => h.constructable == lamp.constructable);
            Assert.False(hud.canBuild);
            Press(0, "UseItem");
            Assert.False(lamp.constructable.isConstructing);
            Aim(outlet);
            Assert.True(hud.canBuild);
            Assert.Same(room.GetOutlet(outlet), lamp.constructable.powerOutlet);

            // An occupied cell (the room's core) and a cell outside every room are refused.
            Aim(ConstructionGrid.WorldToGrid(room.roomCore.transform.position));
            Assert.False(hud.canBuild);
            Aim(ConstructionGrid.WorldToGrid(ShopManager.Instance.deliveryTransform.position));
            Assert.False(hud.canBuild);
        }

        [Fact]
        public void PowerARoom()
        {
            StartMatch();
            var room = Entrance;
            var core = room.roomCore;
            Assert.False(core.isOn);
            PowerEntrance();
            Assert.Equal(RoomStatus.Safe, room.Status);
            Assert.NotEmpty(room.outlets);
            Assert.All(room.outlets, outlet => Assert.True(outlet.isPowered));
            Assert.All(core.powerWires, wire => Assert.Equal(GameValues.Instance.lightStripOnColor, wire.powerWires[0].material.GetColor("_EmissionColor")));

            Seconds(1);
            Press(0, "Interact");
            Frames(2);
            Assert.IsType<Battery>(Player.grabbing);
            Assert.False(core.isOn);
            Assert.Equal(RoomStatus.Disabled, room.Status);
            Assert.All(room.outlets, outlet => Assert.False(outlet.isPowered));
        }

        [Fact]
        public void DoorsRoomSleepAndFog()
        {
            StartMatch();
            // From the porch, Info at the closed entrance door shows its name, not its key.
            Player.transform.rotation = Quaternion.LookRotation(-PlayerSpawner.Instance.transform.forward);
            Reach(Entrance.entranceDoor);
            Press(0, "Info");
            Assert.Contains(Object.FindObjectsOfType<InfoUIItem>(), item => item.title.text == "Door");

            // A door into a room with a core, other than the entrance, with no other module beside it, the entrance's where it has
            // one. The other side may be a corridor: some ships join their rooms only through one.
            var modules = Object.FindObjectsOfType<Constructable>().Where(m => !(m is ModuleDoor)).ToList();
            var door = Object.FindObjectsOfType<ModuleDoor>().Where(d => d.ConnectedRooms.Length == 2 && d.ConnectedRooms.Any(r => r != Entrance && r.roomCore != null)
                    && modules.All(m => Vector3.Distance(m.transform.position, d.transform.position) > 3))
                .OrderBy(d => !d.ConnectedRooms.Contains(Entrance)).First();
            var room = door.ConnectedRooms.Last(r => r != Entrance && r.roomCore != null);
            Until(() => room.fogofWar.fogofWarActive, 5);
            Until(() => room.inactive, GameValues.Instance.RoomDeactivateTime + 5);

            // The player faces the door from the other side and throws a full bucket at it: washing the goo
            // and eggs off the door wakes the room.
            var side = RoomManager.Instance.GetRoomThatContains(door.transform.position + door.transform.right * 2) == room ? 1f : -1f;
            Player.transform.rotation = Quaternion.LookRotation(door.transform.right * side);
            var bucket = GrabFullBucket();
            Throw(door.transform.position);
            Assert.Empty(door.eggs);
            Assert.False(room.inactive);
            Press(0, "Drop");
            Reach(door);
            // Held for less than the door's hold time (a longer hold closes it again), it stays open.
            ReInput.players.GetPlayer(0).SetButton("Interact", true);
            Seconds(0.4f);
            ReInput.players.GetPlayer(0).SetButton("Interact", false);
            Seconds(1);
            Assert.True(door.IsOpened);
            Until(() => !room.fogofWar.fogofWarActive, 2);

            // The door closes on its own; with nobody inside, the fog comes back.
            Until(() => !door.IsOpened, 30);
            Until(() => room.fogofWar.fogofWarActive, 5);

            // Carried to the closed door, the bucket drops at the player's feet as the door opens, and is picked up again.
            Player.transform.rotation = Quaternion.LookRotation(door.transform.right * side);
            Grab(bucket);
            Reach(door);
            Press(0, "Interact");
            Assert.True(door.IsOpened);
            Assert.True(Vector3.Distance(bucket.transform.position, Player.transform.position) < 1);
            Seconds(1);
            Press(0, "Interact");
            Assert.Same(bucket, Player.grabbing);
        }

        [Fact]
        public void EarnCreditsRecyclerAndBike()
        {
            StartMatch();
            var recycler = Build<ModuleRecycler>("Workstation_Recycler");
            int credits = LoopManager.Instance.Credits;
            Grab(PhotonNetwork.InstantiateSceneObject("GrabObject_Trash", Player.transform.position, Quaternion.identity).GetComponent<GrabObject>());
            Reach(recycler);
            Press(0, "Interact");
            Assert.True(recycler.IsProcessing);
            Seconds(4);
            Assert.Equal(credits + 10, LoopManager.Instance.Credits);

            var bike = Build<ModuleBike>("Workstation_Bike");
            Reach(bike);
            Press(0, "Interact");
            Assert.Same(Player, bike.WhoIsUsing);
            Until(() => LoopManager.Instance.Credits == credits + 10 + 2 * (int)GameValues.Instance.BikeCreditsTick, 3 * GameValues.Instance.BikeTickRate);
        }

        [Fact]
        public void TVSales()
        {
            StartMatch();
            PowerEntrance();
            // The TV hangs on a wall. Where the entrance's outlets all lie off its walls (the generator's second pass, 2 in 300 ships),
            // it goes to a room with an outlet by a wall, whose core also gets a battery.
            var room = RoomManager.Instance.Rooms.OrderBy(r => r != Entrance)
                .First(r => r.outletsCells.Any(c => ConstructionGrid.Instance.GetGridState(ModuleTier.Wall, c) != GridState.Occupied));
            if (room != Entrance)
            {
                Power(room.roomCore);
                Assert.True(room.roomCore.isOn);
            }
            Assert.Empty(ShopManager.Instance.itemsInSale);
            // Built on an outlet already powered, it runs without a recipe and logs nothing.
            var errors = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += onLog;
            var tv = Build<ModuleTV>("Workstation_TV", room);
            Frames(2);
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
            Assert.True(tv.isPowered);
            var sale = Assert.Single(ShopManager.Instance.itemsInSale);

            // The shop lists the item at the discounted price.
            Press(0, "Shop");
            SelvoVik.OutOfSpace.UI.ItemButton button = null;
            for (int i = 0; i < 100 && button == null; i++)
            {
                button = Object.FindObjectsOfType<SelvoVik.OutOfSpace.UI.ItemButton>().FirstOrDefault(b => b.ItemData != null && b.ItemData.ItemID == sale);
                if (button == null)
                    Press(0, i % 20 == 19 ? "CategoryRight" : "NavigateRight");
            }
            Assert.NotNull(button);
            Assert.Equal(Mathf.RoundToInt(button.ItemData.Cost * (float)GameValues.Instance.TVDiscount), button.Cost);
            Assert.True(button.Cost < button.ItemData.Cost);
        }

        [Fact]
        public void WorkstationRecipes()
        {
            StartMatch();
            PowerEntrance();
            var heater = Build<ModuleHeater>("Workstation_Heater");
            var fruit = PhotonNetwork.InstantiateSceneObject("GrabObject_Fruit", Player.transform.position, Quaternion.identity).GetComponent<Fruit>();
            Grab(fruit);
            Reach(heater);
            Press(0, "Interact");
            Assert.Same(fruit, heater.StoredItem);
            Assert.True(heater.IsProcessing);
            Seconds(9);
            Assert.Null(Object.FindObjectsOfType<Fruit>().FirstOrDefault(f => f.name.StartsWith("GrabObject_Salad")));
            Seconds(2);
            Assert.True(fruit == null);
            Assert.NotNull(Object.FindObjectsOfType<Fruit>().FirstOrDefault(f => f.name.StartsWith("GrabObject_Salad")));
        }

        [Fact]
        public void GrowCookBlendStoreAndEatFood()
        {
            StartMatch();
            NoAlienEggs();
            var floorFruit = Object.FindObjectOfType<Fruit>();
            PowerEntrance();
            var fridge = Build<ModuleRefrigerator>("Workstation_Refrigerator");
            var horta = Build<ModuleHorta>("Workstation_Horta");

            // Eating a grown fruit lowers hunger.
            var fruit = Harvest(horta);
            Player.playerStamina.UpdateHunger(50);
            int hunger = Player.playerStamina.currentHunger;
            Seconds(0.5f);
            Press(0, "UseItem");
            Seconds(GameValues.Instance.FruitEatTime + 0.5f);
            Assert.True(fruit == null);
            // Hunger may also have risen by one stats tick meanwhile.
            int eaten = hunger - 3 - GameValues.Instance.FruitHungerRecovery;
            Assert.InRange(Player.playerStamina.currentHunger, eaten, eaten + 2 * (int)GameValues.Instance.HungerIncreasePerCheck);
            // The hunger added is taken back, so the player does not pass out before the end.
            Player.playerStamina.UpdateHunger(-50);

            // The bonus that doubles the next food doubles one bite of a chicken, not the bites after it.
            Grab(Spawn("GrabObject_Chicken", Player.transform.position));
            Player.doubleNextFood = true;
            foreach (int times in new[] { 2, 1, 1 })
            {
                Player.playerStamina.UpdateHunger(90, true);
                Press(0, "UseItem");
                Seconds(GameValues.Instance.FruitEatTime + 0.5f);
                int left = 90 - 3 - times * (int)GameValues.Instance.ChickenHungerRecovery;
                Assert.InRange(Player.playerStamina.currentHunger, left, left + 2 * (int)GameValues.Instance.HungerIncreasePerCheck);
            }
            Assert.Null(Player.grabbing);
            Player.playerStamina.UpdateHunger(0, true);

            // The mixer blends three fruits into a battery.
            var mixer = Build<ModuleMixer>("Workstation_Mixer");
            for (int i = 0; i < GameValues.Instance.MixerFruitsNeeded; i++)
            {
                Grab(PhotonNetwork.InstantiateSceneObject("GrabObject_Fruit", Player.transform.position, Quaternion.identity).GetComponent<Fruit>());
                Face(mixer, 1.5f);
                Press(0, "Interact");
                Assert.Null(Player.grabbing);
            }
            Until(() => mixer.StoredItem is Battery, 30);

            // The fridge takes two foods and gives them back: storing leaves its window open on one, and Interact
            // takes that one, else opens the window first. The table holds both.
            var table = Build<ModuleTable>("Workstation_Table");
            var kept = Harvest(horta);
            Face(fridge, 1.5f);
            Press(0, "Interact");
            var second = PhotonNetwork.InstantiateSceneObject("GrabObject_Fruit", Player.transform.position, Quaternion.identity).GetComponent<Fruit>();
            Store(second, fridge);
            Assert.Equal(new GrabObject[] { kept, second }, fridge.storedItems);
            for (int i = 0; i < 2; i++)
            {
                Face(fridge, 1.5f);
                if (!fridge.IsHUDActive)
                {
                    Press(0, "Interact");
                    Seconds(0.5f);
                }
                Press(0, "Interact");
                Assert.Contains(Player.grabbing, new GrabObject[] { kept, second });
                Face(table, 1.5f);
                Press(0, "Interact");
                Seconds(0.5f);
            }
            Assert.Empty(fridge.storedItems);
            Assert.All(new GrabObject[] { kept, second }, food => Assert.Same(table, food.whatIsStoring));

            // The fridge keeps food fresh while food left on the floor spoils into trash.
            var fresh = PhotonNetwork.InstantiateSceneObject("GrabObject_Fruit", Player.transform.position, Quaternion.identity).GetComponent<Fruit>();
            Store(fresh, fridge);
            Assert.Same(fridge, fresh.whatIsStoring);
            Until(() => floorFruit == null, floorFruit.shelfLife);
            Assert.Contains(Object.FindObjectsOfType<GrabObject>(), g => g.name.StartsWith("GrabObject_Trash"));
            Assert.True(fresh != null);

            // It holds RefrigeratorCapacity foods and refuses one more.
            for (int i = fridge.storedItems.Count; i <= GameValues.Instance.RefrigeratorCapacity; i++)
                Store(PhotonNetwork.InstantiateSceneObject("GrabObject_Fruit", Player.transform.position, Quaternion.identity).GetComponent<Fruit>(), fridge);
            Assert.Equal((int)GameValues.Instance.RefrigeratorCapacity, fridge.storedItems.Count);
            Assert.Null(((Fruit)Player.grabbing).whatIsStoring);
        }

        [Fact]
        public void RestShowerAndPassiveFurniture()
        {
            StartMatch();
            PowerEntrance();
            var stats = Player.playerStamina;

            // Lying or sitting on the furniture rests the player, until Interact gets it up.
            void Rest(Module module)
            {
                stats.UpdateFatigue(60);
                int fatigue = stats.currentFatigue;
                Reach(module);
                Press(0, "Interact");
                Assert.Same(Player, module.WhoIsUsing);
                Seconds(3);
                Assert.True(stats.currentFatigue < fatigue);
                Press(0, "Interact");
                Seconds(1);
                Assert.Null(module.WhoIsUsing);
            }

            // A bed rests the player lying on it, who gets up onto the floor and picks up what lies ahead.
            float floor = Player.transform.position.y;
            Rest(Build<ModuleBed>("Workstation_Bed"));
            Assert.Equal(floor, Player.transform.position.y, 2);
            Grab(Object.FindObjectOfType<Broom>());
            Press(0, "Drop");
            Player.transform.position -= Player.transform.forward * 3;

            // A couch raises the fatigue cap and rests the player sitting on it.
            int bonus = LoopManager.Instance.bonusMaxFatigue;
            var couch = Build<ModuleCouch>("Workstation_Couch");
            Assert.True(LoopManager.Instance.bonusMaxFatigue > bonus);
            Rest(couch);

            // The shower washes the dirt off until the player is clean.
            var cleaner = Build<ModuleCleaner>("Workstation_Cleaner");
            stats.UpdateDirt(30);
            Reach(cleaner);
            Press(0, "Interact");
            Assert.Same(Player, cleaner.WhoIsUsing);
            Until(() => stats.currentDirtiness == 0 && !cleaner.IsProcessing, 20);

            // A plant rests everyone in its room.
            var plant = Build<ModulePlant>("Workstation_Plant");
            Player.transform.position = plant.transform.position;
            stats.UpdateFatigue(40);
            Seconds(1.5f);
            Assert.NotNull(Player.transform.Find("FX_Passive_RestRegen_Player(Clone)"));
        }
    }
}
