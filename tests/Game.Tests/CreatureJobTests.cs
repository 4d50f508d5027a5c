using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs of the ship's creatures: eggs, aliens, weapons, the dog and the robots.</summary>
    public class CreatureJobTests : MatchHarness
    {
        /// <summary>Every test plays the same seeded ship: door eggs need a dirty door next to fog, and the spit spot shifts with the flyer's sway.</summary>
        public CreatureJobTests()
        {
            UnityEngine.Random.InitState(1);
        }

        /// <summary>An alien made the way a hatching egg makes it, tracked by SpawnManager.</summary>
        static Cockroach SpawnAlien(Vector3 position)
        {
            var alien = PhotonNetwork.InstantiateSceneObject("Enemy_AlienCockroach", position, Quaternion.identity).GetComponent<Cockroach>();
            SpawnManager.Instance.Enemies.Add(alien);
            Frames(12);
            return alien;
        }

        /// <summary>The lit room the crew starts in.</summary>
        static ShipRoom StartRoom => ModuleManager.Instance.Modules.First(m => m is ModuleEnergyCore && !m.IsDirty).currentRoom;

        /// <summary>The player eats a meal from the hand, so a long wait does not end in hunger.</summary>
        static void Eat(string food)
        {
            var meal = PhotonNetwork.Instantiate(food, Vector3.zero, Quaternion.identity).GetComponent<Fruit>();
            Frames(1);
            Grab(meal);
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() => meal == null, 20);
            Player.rewiredPlayer.SetButton("UseItem", false);
        }

        [Fact]
        public void EggWavesRoomEggsAndVentShafts()
        {
            StartMatch();
            var shaft = Object.FindObjectOfType<ModuleVentilationShaft>();

            Until(() => Object.FindObjectOfType<EggCockroachSpawn>() != null, 90);
            Until(() => SpawnManager.Instance.Enemies.Count > 0, 40);
            Assert.IsType<Cockroach>(SpawnManager.Instance.Enemies[0]);
            Eat("GrabObject_Chicken");

            Until(() => shaft.IsDirty, 120);
            Assert.Equal(shaft.gooStages, shaft.currStage);
            var tube = shaft.transform.Find("Duct/MESH_Duct/MESH_DuctTube").GetComponent<MeshRenderer>().material;
            Until(() => tube.GetFloat("_Spit") > 0, 30);

            Until(() => Object.FindObjectsOfType<EggCockroachSpawn>().Any(e => e.door != null), 80);
            // A door egg's alien hatches on the floor of the room on the egg's side of the door (+x for the Pos slots) and walks.
            var egg = Object.FindObjectsOfType<EggCockroachSpawn>().First(e => e.door != null);
            var door = egg.door;
            float side = door.eggPositionPos.Contains(egg.slotOnDoor) ? 1 : -1;
            EnemyAI alien = null;
            egg.OnEggDestroyed += (e, enemy) => alien = enemy;
            Until(() => alien != null, 30);
            var hatched = alien.transform.position;
            Assert.Contains(RoomManager.Instance.GetRoomThatContains(hatched, 0), door.ConnectedRooms);
            Assert.True(side * door.transform.InverseTransformPoint(hatched).x > 0);
            Assert.InRange(hatched.y, 0f, 1f);
            Until(() => Vector3.Distance(alien.transform.position, hatched) > 1, 10);
        }

        [Fact]
        public void WaveGapsShortenByTheirIncrease()
        {
            StartMatch();
            var waves = new List<float>();
            Application.LogCallback log = (text, trace, type) => { if (text.StartsWith("Wave ")) waves.Add(Time.time); };
            Application.logMessageReceived += log;
            var eggs = new HashSet<EggCockroachSpawn>();
            float lastEgg = 0;
            var gaps = new List<float>();
            try
            {
                // A gap runs from a wave's last door egg to the next wave. The player is kept fed, rested and clean, since
                // a player down lengthens it, and the hatched aliens are killed, since a room full of them takes no eggs.
                while (waves.Count < 3)
                {
                    int seen = waves.Count;
                    Seconds(0.5f);
                    Player.playerStamina.UpdateHunger(-100);
                    Player.playerStamina.UpdateFatigue(-100);
                    Player.playerStamina.UpdateDirt(-100);
                    foreach (var alien in SpawnManager.Instance.Enemies.Where(e => e != null).ToList())
                        alien.Die();
                    if (waves.Count > seen && seen > 0)
                        gaps.Add(waves.Last() - lastEgg);
                    else if (Object.FindObjectsOfType<EggCockroachSpawn>().Count(e => e.door != null && eggs.Add(e)) > 0)
                        lastEgg = Time.time;
                    Assert.True(Time.time < 900, "no third wave");
                }
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            // After its last egg a wave waits 0.5 to 1.2 s, then the gap: WaveTimeBetween, then that plus the increase.
            float gap = GameValues.Instance.WaveTimeBetween;
            Assert.InRange(gaps[0], gap - 0.5f, gap + 1.5f);
            gap += GameValues.Instance.WaveTimeBetweenIncrease;
            Assert.InRange(gaps[1], gap - 0.5f, gap + 1.5f);
        }

        [Fact]
        public void AlienBehaviour()
        {
            StartMatch();
            ShipRoom room = StartRoom;
            var table = Build<ModuleTable>("Workstation_Table", room);
            var fruit = PhotonNetwork.InstantiateSceneObject("GrabObject_Fruit", Player.transform.position, Quaternion.identity).GetComponent<Fruit>();
            Store(fruit, table);
            var alien = SpawnAlien(room.centeredPosition);
            Assert.NotNull(alien.TargetModule);
            var module = alien.TargetModule;

            // It walks to its target module, hides there and infests it; then it hides in the table, which loses its fruit.
            Until(() => module.IsDirty, 60);
            Assert.True(Vector3.Distance(alien.transform.position, module.transform.position) < 1.5f);
            Until(() => table.IsDirty, 60);
            Assert.True(fruit == null);

            // Its room opening sends it out; with every door shut the escape keeps its old destination, which may lie off the
            // ship ((0, 0, 0) for an alien that has found no module yet), here 40 m beyond the room's far wall: it walks to the
            // navmesh point nearest that and stops in a room.
            Assert.DoesNotContain(alien.lastRoom.spaceshipDoors, door => door.IsOpened);
            alien.TargetModulePosition = room.centeredPosition + Vector3.forward * 40;
            Until(() => { RoomManager.Instance.RoomOpened(alien.lastRoom); return alien.Agent.speed == 4; }, 1);
            Until(() => alien.Agent.speed != 4 || alien.Agent.remainingDistance <= alien.Agent.stoppingDistance, 60);
            Assert.True(OnFloor() && RoomManager.Instance.GetRoomThatContains(alien.transform.position, 0) != null, alien.transform.position.ToString());

            // A player with a broom close by scares it away at flee speed.
            Grab(Object.FindObjectOfType<Broom>());
            Player.transform.position = alien.transform.position + (room.centeredPosition - alien.transform.position).normalized * 2;
            Until(() => alien.scared == 1, 0.5f);
            Until(() => Vector3.Distance(alien.transform.position, Player.transform.position) > 3, 5);
            Assert.Equal(alien.alienFleeSpeed, alien.Agent.speed);
            // It flees over the ship's floor, never through a wall.
            bool OnFloor() => Physics.RaycastAll(new Ray(alien.transform.position + Vector3.up, Vector3.down), 2).Any(hit => hit.collider.name.StartsWith("Floor"));
            Until(() => !OnFloor() || alien.Agent.remainingDistance <= alien.Agent.stoppingDistance, 3);
            Assert.True(OnFloor(), alien.transform.position.ToString());

            // The player catches up and swings the broom at it until it is stunned.
            SwingAt(alien, () => alien.Vulnerable.isStunned);
            Frames(1);
            Press(0, "Drop");
            Until(() => !alien.Vulnerable.isStunned, 3 * GameValues.Instance.StunTimer + 1);

            // SpawnManager mutates a crawler into a flyer through its egg.
            alien.Evolve();
            Seconds(0.5f);
            Assert.True(alien.insideEgg);
            Assert.False(alien.gameObject.activeSelf);
            Until(() => alien.flying && alien.gameObject.activeSelf, 20);

            // The flyer chases the player and spits goo on the floor ahead of it.
            Player.transform.position = alien.lastRoom.centeredPosition;
            var spit = alien.spitObj.GetComponent<ParticleSystem>();
            Until(() => spit.isPlaying, 10);
            Cell spot = PaintDirtManager.Instance.WorldToDirtGridPos(alien.transform.position + alien.transform.forward);
            Seconds(0.5f);
            Assert.True(alien.lastRoom.dirtGrid[spot]);

            // A full bucket thrown at it stuns it, so that it can be picked up.
            var bucket = GrabFullBucket();
            // The player steps back to face it from 1.5 m.
            Player.transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
            Player.transform.position = new Vector3(alien.transform.position.x - 1.5f, 0, alien.transform.position.z);
            Press(0, "UseItem");
            Until(() => alien.Vulnerable.isStunned, 2);
            Assert.False(bucket.IsFull);
            Assert.True(alien.GetComponent<GrabObjectEnemy>().enabled);
        }

        [Fact]
        public void Weapons()
        {
            StartMatch();
            // The shop sells the weaponry workstation; built on a powered outlet, it makes a blaster of a battery.
            Assert.Contains(ShopManager.Instance.UnlockedShopData, d => d.Item.name == "Workstation_Weaponry");
            var weaponry = PlaceBox<ModuleWeaponry>("Workstation_Weaponry", StartRoom.outlets[0].gridPos);
            Until(() => !weaponry.isConstructing, 30);
            var core = ModuleManager.Instance.Modules.First(m => m is ModuleEnergyCore && m.currentRoom == StartRoom);
            foreach (Module module in new[] { core, weaponry })
            {
                var battery = PhotonNetwork.InstantiateSceneObject("GrabObject_Battery", module.transform.position, Quaternion.identity);
                Frames(1);
                Store(battery.GetComponent<GrabObject>(), module);
            }
            RangedWeapon blaster = null;
            Until(() => (blaster = Object.FindObjectOfType<RangedWeapon>()) != null, 15);
            Grab(blaster);
            // An alien in the open, walking from the far side of the room to the core: the player backs away 2.5 m ahead
            // of it, facing it; three shots kill it.
            Vector3 far = StartRoom.floorCells.Select(ConstructionGrid.GridToWorld).OrderBy(p => Vector3.Distance(p, core.transform.position)).Last();
            Vector3 way = (core.transform.position - far).normalized;
            var alien = SpawnAlien(far);
            Player.transform.rotation = Quaternion.LookRotation(-way);
            void Retreat() => Player.transform.position = alien.transform.position + way * 2.5f;
            Retreat();
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() => { if (alien != null) Retreat(); return alien == null; }, 3 / blaster.fireRate);
            Player.rewiredPlayer.SetButton("UseItem", false);

            // Another hides by the core, 1 m short of it, behind the core's activation trigger from the player 3 m to the
            // side of that spot, facing it: the shots kill it there before it takes the battery.
            alien = SpawnAlien(far);
            Assert.Same(core, alien.TargetModule);
            Vector3 side = Vector3.Cross(Vector3.up, way);
            if (Vector3.Dot(side, StartRoom.centeredPosition - core.transform.position) < 0)
                side = -side;
            Player.transform.rotation = Quaternion.LookRotation(-side);
            Player.transform.position = core.transform.position - way + side * 3;
            Until(() => Vector3.Distance(alien.transform.position, core.transform.position) < 1.5f, 10);
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() => alien == null, 3 / blaster.fireRate);
            Player.rewiredPlayer.SetButton("UseItem", false);
            Frames(2);

            // The bomb thrown by the player facing another one 3 m ahead: its explosion reaches the alien where it has walked.
            var bomb = PhotonNetwork.Instantiate("GrabObject_Bomb", Vector3.zero, Quaternion.identity).GetComponent<ThrowWeapon>();
            Press(0, "Drop");
            alien = SpawnAlien(far);
            Player.transform.rotation = Quaternion.LookRotation(-way);
            Player.transform.position = far + way * 3;
            Grab(bomb);
            Press(0, "UseItem");
            Assert.Null(Player.grabbing);
            Until(() => bomb == null, bomb.explodeIn + 0.2f);
            Assert.True(alien == null);
        }

        [Fact]
        public void PetDog()
        {
            StartMatch();
            NoAlienEggs();
            ConstructionBoxPet box = null;
            Until(() => (box = Object.FindObjectOfType<ConstructionBoxPet>()) != null && box.constructable != null, 40);
            Grab(box);
            Aim(BuildCell(StartRoom, box.constructable), box.constructable);
            Press(0, "UseItem");
            Vector3 spot = box.constructable.transform.position;
            Dog dog = null;
            Until(() => (dog = Object.FindObjectOfType<Dog>()) != null, 5);
            Assert.Same(box.constructable, dog.homeBase);

            Player.transform.position = spot + new Vector3(3, 0, 0);
            Seconds(3);
            Assert.True(Vector3.Distance(dog.transform.position, Player.transform.position) <= GameValues.Instance.dogMaxDistanceFromPlayer + 0.5f);

            var alien = SpawnAlien(Vector3.MoveTowards(dog.transform.position, spot, 1));
            Until(() => alien.Vulnerable.isStunned, 20);

            // Spent energy sends the dog to its bed to rest.
            Until(() => dog.isResting, 120);
            Assert.True(Vector3.Distance(dog.transform.position, dog.bed.position) < 0.5f);
            int tired = dog.CurrentEnergy;
            Seconds(3);
            Assert.True(dog.CurrentEnergy > tired);
            Until(() => !dog.isResting, 60);
            Assert.True(dog.CurrentEnergy >= dog.MaxEnergy * 0.5f);

            // A fruit put in its bowl brings it there to eat it.
            var meal = PhotonNetwork.Instantiate("GrabObject_Fruit", Vector3.zero, Quaternion.identity).GetComponent<Fruit>();
            Frames(1);
            Store(meal, dog.homeBase);
            Assert.Same(meal, dog.homeBase.StoredItem);
            Until(() => dog.isEating, 10);
            Assert.True(Vector3.Distance(dog.transform.position, dog.homeBase.storeTransform.position) <= 0.7f);
            int peckish = dog.CurrentEnergy;
            Until(() => meal == null, 10);
            Assert.True(dog.CurrentEnergy > peckish);

            // Below 80 % it leaves the bed for a fruit on the floor near by and eats it up.
            Vector3 floor = Vector3.MoveTowards(dog.transform.position, Player.transform.position, 1.5f);
            var fruit = PhotonNetwork.Instantiate("GrabObject_Fruit", new Vector3(floor.x, 0, floor.z), Quaternion.identity).GetComponent<Fruit>();
            Until(() => dog.isEating, 10);
            int hungry = dog.CurrentEnergy;
            Until(() => fruit == null, 10);
            Assert.True(dog.CurrentEnergy > hungry);

            // Below 50 % it drinks a full bucket until it is empty.
            var bucket = PhotonNetwork.Instantiate("GrabObject_Bucket", new Vector3(floor.x, 0, floor.z), Quaternion.identity).GetComponent<Bucket>();
            Frames(1);
            bucket.FillBucket(true); // as a faucet fills it
            Until(() => dog.isDrinking, 30);
            int thirsty = dog.CurrentEnergy;
            Until(() => !bucket.isFull, 20);
            Assert.True(dog.CurrentEnergy > thirsty);

            // Done drinking, it follows the player again, once it has barked at the alien that woke up.
            Player.transform.position = dog.transform.position + new Vector3(6, 0, 0);
            Until(() => Vector3.Distance(dog.transform.position, Player.transform.position) <= GameValues.Instance.dogMaxDistanceFromPlayer + 0.5f, 10);
        }

        [Fact]
        public void CleaningRobots()
        {
            StartMatch();
            NoAlienEggs();
            // A battery in the start room's core powers the outlets the stations are built on.
            var core = ModuleManager.Instance.Modules.First(m => m is ModuleEnergyCore && m.currentRoom == StartRoom);
            var battery = PhotonNetwork.InstantiateSceneObject("GrabObject_Battery", core.transform.position, Quaternion.identity);
            Frames(1);
            Store(battery.GetComponent<GrabObject>(), core);
            Seconds(1);
            // Built on an outlet of the start room, as the grid hologram allows it.
            var robotics = PlaceBox<ModuleRobotics>("Workstation_Robotics", StartRoom.outlets[0].gridPos);
            Until(() => robotics.roomba != null, 10);
            var roomba = robotics.roomba;

            // Alien stains in its room: the robot drives over them and cleans them.
            StartRoom.RandomizeDirt(2);
            Frames(1);
            Assert.NotEmpty(StartRoom.DirtWorldPosition());
            Until(() => StartRoom.DirtWorldPosition().Count == 0, 30);

            // Out of energy far from its station, it drives back to it; docked there, it recharges, and it stays until
            // it is full though stains wait in its room.
            StartRoom.RandomizeDirt(2);
            roomba.navMeshAgent.Warp(StartRoom.floorPos.OrderBy(p => Vector3.Distance(p, robotics.transform.position)).Last());
            roomba.CurrentEnergy = 0;
            Until(() => roomba.CurrentEnergy == roomba.MaxEnergy || roomba.CurrentEnergy > 0 && !roomba.IsRecharging, 40);
            Assert.Equal(roomba.MaxEnergy, roomba.CurrentEnergy);
            Assert.True(Vector3.Distance(roomba.transform.position, robotics.transform.position) < 0.5f);

            // A Floomba built next to a horta with a grown fruit harvests it.
            var horta = Build<ModuleHorta>("Workstation_Horta", StartRoom);
            Until(() => horta.StoredItem is Fruit, GameValues.Instance.HortaProcessTime * 2);
            var fruit = horta.StoredItem;
            PlaceBox<ModuleFlobotics>("Workstation_Flobotics", StartRoom.outlets[1].gridPos);
            Floomba floomba = null;
            Until(() => (floomba = Object.FindObjectOfType<Floomba>()) != null, 5);
            Until(() => floomba.grabbing != null, 20);
            Assert.Same(fruit, floomba.grabbing);
            // With no table or fridge to store it in, it takes the fruit home.
            Until(() => floomba.IsRecharging, 20);
            Assert.Same(fruit, floomba.grabbing);
            // Given a table, it stores the fruit there; once the horta needs water it waters it with the bucket filled at
            // the faucet and lets go of the bucket.
            var table = Build<ModuleTable>("Workstation_Table", StartRoom);
            Until(() => fruit.whatIsStoring == table, 60);
            Until(() => horta.NeedsWater, 90);
            Until(() => floomba.grabbing is Bucket, 60);
            var bucket = (Bucket)floomba.grabbing;
            Until(() => !horta.NeedsWater, 60);
            Until(() => !bucket.isBeingGrabbed, 5);
            Assert.False(bucket.IsFull);
        }

        [Fact]
        public void EggGrowsThroughItsStagesThenHatchesAfterTheBurst()
        {
            StartMatch();
            var egg = PhotonNetwork.InstantiateSceneObject("Egg", StartRoom.centeredPosition, Quaternion.identity).GetComponent<EggCockroachSpawn>();
            egg.photonView.RPC("SetRoom", RpcTarget.All, StartRoom.name);
            EnemyAI hatched = null;
            egg.OnEggDestroyed += (e, enemy) => hatched = enemy;
            var stages = egg.GetComponentInChildren<Animator>();
            egg.Initialize(6f, new Cell(1, 1));

            Seconds(2.2f);
            Assert.Equal(1, stages.GetInteger("Stages"));
            Seconds(3.6f);
            Assert.Equal(2, stages.GetInteger("Stages"));
            Seconds(1.2f);
            Assert.Equal(3, stages.GetInteger("Stages"));
            Assert.Null(hatched);
            Seconds(0.5f);
            Assert.IsType<Cockroach>(hatched);
            Frames(1);
            Assert.True(egg == null);
        }

        [Fact]
        public void StunStagesStackAndWearOff()
        {
            StartMatch();
            var alien = SpawnAlien(StartRoom.centeredPosition);
            var v = alien.Vulnerable;
            float stunTimer = GameValues.Instance.StunTimer;

            // Broom swings stack stages up to the maximum, then they wear off one per StunTimer.
            Grab(Object.FindObjectOfType<Broom>());
            var broom = (Broom)Player.grabbing;
            int swingsAtMax = 0;
            Vector3? firstHit = null;
            Player.rewiredPlayer.SetButton("UseItem", true);
            Until(() =>
            {
                if (v.stunStage > 0)
                    firstHit ??= alien.transform.position;
                var gap = alien.transform.position - broom.hitPosTransform.position;
                Player.transform.position += new Vector3(gap.x, 0, gap.z);
                return v.stunStage == 3 && ++swingsAtMax > 2 / Time.deltaTime;
            }, 15);
            Player.rewiredPlayer.SetButton("UseItem", false);
            Assert.Equal(3, v.stunStage);
            Assert.Equal(3, alien.animator.GetInteger("StunStages"));
            Seconds(stunTimer + 0.1f);
            Assert.Equal(2, v.stunStage);

            // The knockbacks leave it on the floor of its room, a few metres from where it was first hit.
            Assert.Same(StartRoom, RoomManager.Instance.GetRoomThatContains(alien.transform.position));
            Assert.True(Mathf.Abs(alien.transform.position.y) < 0.1f);
            Assert.True(Vector3.Distance(alien.transform.position, firstHit.Value) < 5);

            // A stunned alien can be picked up, an awake one can't. The player drops the broom, steps up to the alien,
            // and carries it away from the broom.
            Press(0, "Drop");
            Player.transform.position = alien.transform.position - Player.transform.forward;
            Seconds(0.2f);
            Press(0, "Interact");
            Assert.Same(alien.GetComponent<GrabObjectEnemy>(), Player.grabbing);
            Player.transform.position -= Player.transform.forward * 3;
            Press(0, "Drop");
            Seconds(2 * stunTimer + 0.6f);
            Assert.False(v.isStunned);
            Assert.True(v.activeTime >= 0.5f);
            Player.transform.position = alien.transform.position - Player.transform.forward;
            Seconds(0.2f);
            Press(0, "Interact");
            Assert.Null(Player.grabbing);
        }

        [Fact]
        public void RoomEggsStopAtTheRoomCapacityUnlessForced()
        {
            StartMatch();
            var room = RoomManager.Instance.Rooms.OrderByDescending(r => r.DirtWorldPosition().Count).First();
            int EggsIn() => Object.FindObjectsOfType<EggCockroachSpawn>().Count(e => e.room == room);

            // At the start a room holds InitialMaxAliensPerRoom (1) eggs and aliens.
            SpawnManager.Instance.StartCoroutine(SpawnManager.Instance.SpawnEgg(room));
            Seconds(0.5f);
            Assert.Equal(1, EggsIn());
            SpawnManager.Instance.StartCoroutine(SpawnManager.Instance.SpawnEgg(room));
            Seconds(0.5f);
            Assert.Equal(1, EggsIn());
            SpawnManager.Instance.StartCoroutine(SpawnManager.Instance.SpawnEgg(room, true));
            Seconds(0.5f);
            Assert.Equal(2, EggsIn());
            Assert.Equal(2, room.eggs.Count);
        }
    }
}
