/*
 * Drives whole rounds through the MatchHarness base: each test starts a match or loads the main
 * menu, moves players by setting their transforms, presses pad buttons and keys, lets time pass
 * with Until, Seconds and Frames, and then asserts on the game's singleton managers and UI. The
 * private helpers are the steps the tests combine, and most of them act on the players and objects
 * of a running round. NextRound and Reload wait for a new LoopManager, so anything read from the
 * previous round has to be fetched again after them. StartMatch(n) adds n pads to the first, as
 * GameValuesFollowPlayerCount checks.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using Rewired;
using SelvoVik.OutOfSpace.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs of a running round.</summary>
    public class MatchJobTests : MatchHarness
    {
        /// <summary>
        /// Hides the harness's own Player member. The index is the character's place in
        /// MultiplayerManager's playerCharacters, and the tests pass the same number to Press as
        /// the pad, so Player(1) is the character pad 1 drives.
        /// </summary>
        static new PlayerCharacter Player(int i) => MultiplayerManager.instance.playerCharacters[i];

        /// <summary>
        /// Reads UIManager's view of whether the UI of type T is active. Checks such as
        /// Showing&lt;VictoryUI&gt;() are how the tests see a round end.
        /// </summary>
        static bool Showing<T>() => UIManager.Instance.IsUIActive<T>();

        /// <summary>Runs what reloads 1_Game and waits until the next round is on.</summary>
        static void NextRound(System.Action reload)
        {
            // The previous LoopManager is kept so the wait can tell the reloaded round's instance
            // from it. The round counts as on only once SingletonInScene is set again, the
            // Instance has changed and matchTime has gone above 0, with a bound of 120.
            var old = LoopManager.Instance;
            reload();
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance != old && LoopManager.Instance.matchTime > 0, 120);
        }

        /// <summary>Sets a room property and reloads 1_Game through scene Empty, as the restarts do.</summary>
        static void Reload(string property, object value) => NextRound(() =>
        {
            // The property goes to the Photon room before the restart so the reloaded round can
            // read it. GenerateTheSpaceship relies on this to get the same layout from the same
            // seed.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { property, value } });
            LoopManager.Instance.RestartTutorialAction();
        });

        /// <summary>
        /// Each room node becomes one comma-separated entry and the entries are joined with
        /// semicolons. Two layouts then compare as plain strings, in roomNodes order, down to
        /// rectangle, style, entrance flag, door count and outlet count.
        /// </summary>
        static string Layout() => string.Join(";", Spaceship.Instance.generator.roomNodes.Select(n =>
            $"{n.rect.x},{n.rect.y},{n.rect.width},{n.rect.height},{n.styleType},{n.isSpaceshipEntrance},{n.doors.Count},{n.outletsPos.Count}"));

        /// <summary>Walks up to the module, facing it.</summary>
        static void Reach(int pad, Module module)
        {
            // The player is put 1.5 back from the module along its own facing, so the module lies
            // straight ahead. The second that follows gives the game time to register the module
            // in reach before the next press.
            Player(pad).transform.position = module.transform.position - Player(pad).transform.forward * 1.5f;
            Seconds(1);
        }

        /// <summary>Walks up to the item and picks it up.</summary>
        static void Grab(int pad, GrabObject item)
        {
            // One unit back along its facing puts the item in front of the player. The assert
            // after the press fails at once if something else, such as an object of higher
            // priority nearby, was picked up instead.
            Player(pad).transform.position = item.transform.position - Player(pad).transform.forward;
            Seconds(0.2f);
            Press(pad, "Interact");
            Frames(2);
            Assert.Same(item, Player(pad).grabbing);
        }

        /// <summary>
        /// Player 1, 1.6 m ahead of player 0, is in its reach and walks on; player 0 picks up the item lying on the floor
        /// ahead of it, puts it down and steps back.
        /// </summary>
        static void ReachesAhead(GrabObject item)
        {
            // Player 1 and the item are both set at player 1's height, so they stand on the floor
            // whatever y player 0 is at.
            float floor = Player(1).transform.position.y;
            Vector3 forward = Player(0).transform.forward, ahead = Player(0).transform.position + forward * 1.6f;
            Player(1).transform.position = new Vector3(ahead.x, floor, ahead.z);
            Seconds(0.2f);
            Assert.Same(Player(1), Player(0).characterInReach);
            // Player 1 is sent 3 further along, out of the way of the item, which goes 1 ahead of
            // player 0 for the pick-up.
            Player(1).transform.position += forward * 3;
            ahead = Player(0).transform.position + forward;
            item.transform.position = new Vector3(ahead.x, floor, ahead.z);
            Seconds(0.2f);
            Press(0, "Interact");
            Assert.Same(item, Player(0).grabbing);
            Press(0, "Drop");
            Player(0).transform.position -= forward * 2;
        }

        /// <summary>The broom, first in reach of all, is left at the entrance's core, out of the way.</summary>
        static void LeaveBroom()
        {
            Seconds(1);
            Reach(0, RoomManager.Instance.entranceRoom.roomCore);
            Press(0, "Drop");
        }

        static void ClickDialog(int button)
        {
            Object.FindObjectOfType<DialogWindow>().buttonParent.GetChild(button).GetComponent<Button>().OnPointerClick(null);
            Frames(1);
        }

        [Fact]
        public void GenerateTheSpaceship()
        {
            StartMatch();
            // Reloading with a fixed seed right away means the layout captured below comes from a
            // known seed, not from whatever seed the first round was given.
            Reload("seed", 4242421);
            string layout = Layout();
            var rooms = RoomManager.Instance.Rooms;

            Assert.True(rooms.Count > 3);
            Assert.Single(Spaceship.Instance.generator.roomNodes, n => n.isSpaceshipEntrance);
            Assert.Equal(Spaceship.Instance.entranceShipRoom, RoomManager.Instance.entranceRoom);
            Assert.Equal(rooms.Count(r => r.roomCore != null), Object.FindObjectsOfType<ModuleEnergyCore>().Length);
            Assert.True(Object.FindObjectsOfType<ModuleDoor>().Length >= rooms.Count);
            Assert.NotEmpty(Object.FindObjectsOfType<PowerOutlet>());
            Assert.NotEmpty(Object.FindObjectsOfType<ModuleVentilationShaft>());
            Assert.NotNull(Spaceship.Instance.batteryFirstRoom);
            Assert.True(Spaceship.Instance.generator.roomNodes.Select(n => n.styleType).Distinct().Count() > 1);

            // The same seed must rebuild exactly the same layout string, and another seed must
            // change it, so generation follows the seed.
            Reload("seed", 4242421);
            Assert.Equal(layout, Layout());
            Reload("seed", 1234567);
            Assert.NotEqual(layout, Layout());
        }

        [Fact]
        public void PlayARoundToVictoryOrGameOver()
        {
            StartMatch();

            // 200 is the one-player credit value. GameValuesFollowPlayerCount expects 50 more per
            // extra pad, for example 300 with three players.
            Assert.Equal(200, LoopManager.Instance.Credits);
            Assert.Single(MultiplayerManager.instance.playerCharacters);
            Assert.False(Showing<TutorialUI>());
            Assert.True(Showing<CurrencyUI>());

            var cores = RoomManager.Instance.Rooms.Where(r => r.roomCore != null).Select(r => r.roomCore).ToList();
            // The player washes each core that is dirty and stores a battery in it; the last one wins the round.
            foreach (var core in cores)
            {
                Assert.False(Showing<VictoryUI>());
                Power(core);
            }
            // After the last core, VictoryUI must show within the bound of 5, and no core may have
            // switched off on the way.
            Until(() => Showing<VictoryUI>(), 5);
            Assert.All(cores, c => Assert.True(c.isOn));
            Assert.False(Showing<GameOverUI>());
        }

        [Fact]
        public void GameOverOnlyWhenEveryoneIsDown()
        {
            // One extra pad makes two players. Player 0 goes down from dirt but player 1 is still
            // up, so three seconds pass without GameOverUI. Once hunger takes player 1 down too,
            // the game over follows.
            StartMatch(1);

            Player(0).playerStamina.UpdateDirt(1000);
            Seconds(3);
            Assert.False(Showing<GameOverUI>());

            Player(1).playerStamina.UpdateHunger(1000);
            Until(() => Showing<GameOverUI>(), 5);
            Assert.False(Showing<VictoryUI>());
        }

        [Fact]
        public void PauseResumeRestartQuit()
        {
            StartMatch();
            // The seed is kept to show that Restart generates a new ship rather than replaying the
            // same one.
            int seed = Spaceship.Instance.generator.seed;

            Press(0, "Start");
            Assert.True(LoopManager.Instance.GamePaused);
            Assert.True(Showing<PauseUI>());
            Assert.True(Host.Commands.Click("Resume"));
            Frames(1);
            Assert.False(Showing<PauseUI>());
            Assert.False(LoopManager.Instance.GamePaused);

            Press(0, "Start");
            Assert.True(Showing<PauseUI>());
            // Restart asks for confirmation. NextRound clicks the dialog's first button and waits
            // for the new round, which must have a new seed and still only the one local player.
            Assert.True(Host.Commands.Click("Restart"));
            NextRound(() => ClickDialog(0));
            Assert.NotEqual(seed, Spaceship.Instance.generator.seed);
            Assert.Single(MultiplayerManager.instance.playerCharacters);

            // Escape, instead of the pad's Start, opens the menu whose ExitToMainMenu entry is
            // clicked. Its dialog is confirmed the same way, and leaving empties the local player
            // data.
            Key(KeyCode.Escape);
            Assert.True(Host.Commands.Click("ExitToMainMenu"));
            ClickDialog(0);
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.MainMenu, 5);
            Assert.Empty(MultiplayerManager.instance.LocalPlayerDatas);
        }

        [Fact]
        public void Tutorial()
        {
            // The main menu's Tutorial entry opens the MINI ship; the phone rings until a player presses a button to join.
            Load(Host.Scenes.MainMenu);
            Assert.True(Host.Commands.Click("Tutorial"));
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance.matchTime > 0, 60);
            Assert.True(Spaceship.Instance.IsTutorialLevel);
            Assert.True(Showing<TutorialLevel>());
            var label = UIManager.Instance.GetUI<TutorialLevel>().label;
            // Each step's text shows, as it is read (without its colour tags), once the objective before it is met.
            void Next(string text, float seconds = 3) => Until(() => Regex.Replace(label.text, "<.*?>", "").StartsWith(text), seconds);
            Next("Ring, ring!");
            Press(0, "Submit");
            Next("Hello, dear!");
            // Three more seconds leave the greeting in place, so the step waits for the next
            // objective, not for time.
            Seconds(3);
            Assert.StartsWith("Hello, dear!", label.text);

            var door = Spaceship.Instance.entranceShipRoom.entranceDoor;
            Reach(0, door);
            // The door opens under a held Interact: the button is set down, the wait runs until
            // IsOpened with a bound of 10, and only then is it released.
            ReInput.players.GetPlayer(0).SetButton("Interact", true);
            Until(() => door.IsOpened, 10);
            ReInput.players.GetPlayer(0).SetButton("Interact", false);
            Next("The rooms have no power");

            var rooms = RoomManager.Instance.Rooms;
            Seconds(1);
            // The first room's battery goes into rooms[0]'s core. The wait of up to 3 for isOn
            // shows it was stored and switched the room on.
            Grab(0, Spaceship.Instance.batteryFirstRoom);
            Reach(0, rooms[0].roomCore);
            Press(0, "Interact");
            Until(() => rooms[0].roomCore.isOn, 3);
            Next("Open the recycler box");

            // The recycler box is cast to ConstructionBox to reach its constructable. BuildCell
            // picks that constructable's cell in rooms[0], Aim points at it, and UseItem builds
            // it.
            var box = (ConstructionBox)Spaceship.Instance.recyclerBoxFirstRoom;
            Grab(0, box);
            Aim(BuildCell(rooms[0], box.constructable), box.constructable);
            Press(0, "UseItem");
            Next("That door is filthy!");

            // The faucet's bucket is thrown at the door and goes back into the faucet, which fills it.
            var faucet = Object.FindObjectOfType<ModuleFaucet>();
            Reach(0, faucet);
            Press(0, "Interact");
            // Find takes the first door of rooms[0] that is not its entrance door, and the throw
            // aims at that door's position.
            Throw(rooms[0].spaceshipDoors.Find(d => d != rooms[0].entranceDoor).transform.position);
            Next("Grab the broom");
            Reach(0, faucet);
            Press(0, "Interact");

            var broom = Spaceship.Instance.broomInTutorial;
            Grab(0, broom);
            Sweep(rooms[1]);
            LeaveBroom();
            // The second room's battery step has no text of its own.
            Grab(0, Spaceship.Instance.batterySecondRoom);
            Reach(0, rooms[1].roomCore);
            Press(0, "Interact");
            Next("That old couch");

            var couch = Spaceship.Instance.tutorialSofa;
            Reach(0, couch);
            // Drop is held at the couch to pack it. The wait for the next text allows
            // DefaultDeconstructionTime plus 3, and Drop is released only after.
            ReInput.players.GetPlayer(0).SetButton("Drop", true);
            Next("Build the garden", GameValues.Instance.DefaultDeconstructionTime + 3);
            ReInput.players.GetPlayer(0).SetButton("Drop", false);

            box = (ConstructionBox)Spaceship.Instance.hortaBoxSecondRoom;
            Grab(0, box);
            Aim(BuildCell(rooms[1], box.constructable), box.constructable);
            Press(0, "UseItem");
            Next("Hungry?");

            var horta = (ModuleHorta)box.constructable;
            // The garden's StoredItem must become a Fruit within twice HortaProcessTime. Interact
            // takes the fruit and UseItem, half a second later, eats it, so the next text may take
            // FruitEatTime plus 3.
            Until(() => horta.StoredItem is Fruit, GameValues.Instance.HortaProcessTime * 2);
            Reach(0, horta);
            Press(0, "Interact");
            Seconds(0.5f);
            Press(0, "UseItem");
            Next("Another dirty door!", GameValues.Instance.FruitEatTime + 3);

            Reach(0, faucet);
            Press(0, "Interact");
            // This time the bucket goes at the first door of rooms[2].
            Throw(rooms[2].spaceshipDoors[0].transform.position);
            Next("An alien!");
            Reach(0, faucet);
            Press(0, "Interact");

            // The broom swings at the alien until it is stunned for the longest.
            var alien = Object.FindObjectOfType<Cockroach>();
            Grab(0, broom);
            SwingAt(alien, () => alien.Vulnerable.stunStage == alien.Vulnerable.maxStunStages);
            Next("Put the stunned alien");

            LeaveBroom();
            // The stunned alien is picked up through its GrabObject component and put into the
            // recycler with Interact.
            Grab(0, alien.GetComponent<GrabObject>());
            Reach(0, Object.FindObjectOfType<ModuleRecycler>());
            Press(0, "Interact");
            Next("Now clean up the last room");

            Grab(0, broom);
            Sweep(rooms[2]);
            LeaveBroom();
            Next("Tired?");

            // The couch, packed before, is built again from its box to rest on; Drop gets up.
            box = Object.FindObjectsOfType<ConstructionBox>().Single(b => b.constructable == couch);
            Grab(0, box);
            Aim(BuildCell(rooms[1], couch), couch);
            Press(0, "UseItem");
            // The player sits only once isConstructing has gone false, within 30. Drop after the
            // shop text gets it up again.
            Until(() => !couch.isConstructing, 30);
            Reach(0, couch);
            Press(0, "Interact");
            Next("Press [B] at the shop");
            Press(0, "Drop");

            Press(0, "Shop");
            Next("Buy a battery");
            // The battery is the fourth of the shop's objects; Drop closes the shop.
            for (int i = 0; i < 3; i++)
                Press(0, "NavigateRight");
            Press(0, "Interact");
            Next("Your order arrives");
            Press(0, "Drop");
            // Exactly one purchase is expected, of "Object-Battery", and the next text is allowed
            // its delivery time plus 3.
            var purchase = ShopManager.Instance.shopPurchases.Single();
            Assert.Equal("Object-Battery", purchase.itemID);
            Next("Power every room's", purchase.time + 3);

            // The delivered battery powers the last room: the tutorial is won and closes.
            Seconds(2);
            // The delivered battery is the only one not stored, because the two placed before sit
            // in cores.
            Grab(0, Object.FindObjectsOfType<Battery>().Single(b => !b.IsBeingStored));
            Reach(0, rooms[2].roomCore);
            Press(0, "Interact");
            Until(() => !Showing<TutorialLevel>(), 3);
            Until(() => Showing<VictoryUI>(), 3);
            // Any key continues, through the achievements that progressed, back to the main menu.
            for (int i = 0; i < 10 && SceneManager.GetActiveScene().name != Host.Scenes.MainMenu; i++)
            {
                // Up to ten Return presses, 1.5 seconds apart, step through the victory and
                // achievement screens. The loop stops early once the main menu is active, and the
                // Until after it fails the test if it never is.
                Seconds(1.5f);
                Key(KeyCode.Return);
            }
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.MainMenu, 10);

            // Saved as achieved: a new session's compendium shows the "Moving in" card with its award.
            EngineLoop.Reset();
            // After the reset the data path is set back to DataPath, so the menu loaded next reads
            // the save the tutorial just wrote.
            Application.SetPersistentDataPath(DataPath);
            Load(Host.Scenes.MainMenu);
            Assert.True(Host.Commands.Click("Compendium"));
            Frames(1);
            // Single fails unless exactly one card is titled "Moving in". Its active awardFrame
            // shows the achievement was stored.
            Assert.True(Object.FindObjectsOfType<AchievementUIItem>().Single(c => c.title.text == "Moving in").awardFrame.activeSelf);
        }

        [Fact]
        public void TutorialFailed()
        {
            // The tutorial's one player answers the phone and passes out: everyone is down.
            Load(Host.Scenes.MainMenu);
            Assert.True(Host.Commands.Click("Tutorial"));
            // The wait ends once the tutorial label starts with "Ring", that is, when the phone
            // step is showing.
            Until(() => LoopManager.SingletonInScene != null && UIManager.Instance.GetUI<TutorialLevel>().label.text.StartsWith("Ring"), 60);
            Press(0, "Submit");
            bool over = false;
            // The flag is hooked to OnGameOver before hunger is raised, so the event cannot be
            // missed. 1000 hunger takes the only player down.
            LoopManager.Instance.OnGameOver += () => over = true;
            Player(0).playerStamina.UpdateHunger(1000);

            // The failure dialog opens during the match with its first button (Yes) selected, and the game-over handlers run.
            Until(() => over, 5);
            var yes = Object.FindObjectOfType<DialogWindow>().buttonParent.GetChild(0).gameObject;
            Assert.Same(yes, EventSystem.current.currentSelectedGameObject);
        }

        [Fact]
        public void MoveGrabDropGivePingInspect()
        {
            StartMatch(1);
            // On the porch: Info at a workstation's box lying in reach names the workstation.
            Vector3 ahead = Player(0).transform.position + Player(0).transform.forward;
            Box("Workstation_Portraits", ahead);
            Press(0, "Info");
            // An InfoUIItem titled Portraits must be among those on screen, whatever else Info
            // listed.
            Assert.Contains(Object.FindObjectsOfType<InfoUIItem>(), item => item.title.text == "Portraits");

            // The broom comes first by priority, though the battery and the box were in reach first.
            var battery = Spawn("GrabObject_Battery", ahead);
            Seconds(0.2f);
            var broom = Spawn("GrabObject_Broom", ahead);
            Seconds(0.2f);
            Press(0, "Interact");
            Frames(2);
            Assert.Same(broom, Player(0).grabbing);

            Press(0, "Info");
            Assert.True(Showing<InfoUI>());

            // Pings are counted by FX_Ping transforms before and after the press, so ones left
            // over from earlier do not count.
            int pings = Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("FX_Ping"));
            Press(0, "Ping");
            Assert.True(Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("FX_Ping")) > pings);

            // Player 1 steps in front of player 0, facing the same way.
            Player(1).transform.position = ahead + Player(0).transform.forward * 0.2f;
            Player(1).transform.rotation = Player(0).transform.rotation;
            Seconds(0.2f);
            Press(0, "Drop");
            Frames(2);
            Assert.Same(broom, Player(1).grabbing);
            Assert.Null(Player(0).grabbing);

            // With nobody in front, player 1's Drop puts the broom down, so it is no longer
            // isBeingGrabbed.
            Press(1, "Drop");
            Frames(2);
            Assert.Null(Player(1).grabbing);
            Assert.False(broom.isBeingGrabbed);

            var start = Player(0).transform.position;
            // Holding MoveHorizontal at 1 for half a second must carry player 0 more than 0.5 from
            // where it stood. The axis is then set back to 0 so it stops.
            ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 1);
            Seconds(0.5f);
            ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 0);
            Assert.True(Vector3.Distance(start, Player(0).transform.position) > 0.5f);
        }

        [Fact]
        public void HungerFatigueAndDirtiness()
        {
            StartMatch();
            var stats = Player(0).playerStamina;
            // Goo an alien leaves in the entrance splashes the dirt cell next to it, where the player stands:
            // one hit of dirt, and the spot is wiped.
            Player(0).transform.position = ConstructionGrid.GridToWorld(RoomManager.Instance.entranceRoom.floorCells[0]);
            Vector3 goo = Player(0).transform.position + Vector3.right * PaintDirtManager.cellSize;
            PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.All, DirtType.GooBlue, goo, 0f);
            Seconds(60);
            Assert.True(stats.currentHunger > 0 && stats.currentFatigue > 0);
            // Hunger is expected to grow in steps of 2, so after the minute its value is even.
            // Dirtiness must be exactly 10 from the single splash.
            Assert.Equal(0, stats.currentHunger % 2);
            Assert.Equal(10, stats.currentDirtiness);

            // Fatigue 100 puts the player to sleep within a second, and waking, within 15, brings
            // fatigue back to 0.
            stats.UpdateFatigue(100);
            Seconds(1);
            Assert.True(Player(0).isSleeping);
            Until(() => !Player(0).isSleeping, 15);
            Assert.Equal(0, stats.currentFatigue);
            // A wash once awake leaves fatigue alone.
            stats.UpdateFatigue(60);
            stats.Clean(true);
            Assert.Equal(60, stats.currentFatigue);

            // Passed out, the player rests as in a fatigue sleep.
            stats.UpdateHunger(100);
            Seconds(1);
            Assert.True(Player(0).isPassedOut);
            Assert.True(stats.currentFatigue < 60);
        }

        [Fact]
        public void StatClampsAndStages()
        {
            StartMatch();
            var stats = Player(0).playerStamina;
            var flies = Player(0).GetComponentInChildren<GooDirtyManager>().gooFliesParticle;
            float speed = stats.originalMoveSpeed;

            // Negative changes stop at 0, so all three stats starting from 0 still add up to 0.
            stats.UpdateHunger(-20);
            stats.UpdateFatigue(-20);
            stats.UpdateDirt(-20);
            Assert.Equal(0, stats.currentHunger + stats.currentFatigue + stats.currentDirtiness);

            // The hunger meter fills by the fraction; from Critical its balloon stays up.
            stats.UpdateHunger(50);
            Frames(1);
            // 50 hunger gives a fill of 0.5, to 3 decimal places. 45 more makes 95, and three
            // seconds later the hunger balloon's alpha is still 1.
            Assert.Equal(0.5f, Player(0).transform.Find("StatsUI/Hunger/Fill").GetComponent<Image>().fillAmount, 3);
            stats.UpdateHunger(45);
            Seconds(3);
            Assert.Equal(1f, stats.hungerCanvasGroup.alpha);

            // Fatigue 75 slows the player to 0.8 of originalMoveSpeed and 95 slows it to 0.6.
            // Taking 95 off again restores full speed.
            stats.UpdateFatigue(75);
            Assert.Equal(speed * 0.8f, Player(0).moveSpeed, 3);
            stats.UpdateFatigue(20);
            Assert.Equal(speed * 0.6f, Player(0).moveSpeed, 3);
            stats.UpdateFatigue(-95);
            Assert.Equal(speed, Player(0).moveSpeed, 3);

            // A light stain has no flies; they come from the High stage.
            stats.UpdateDirt(35, true);
            // Dirt 35, passed with true, gives no flies two frames later. 30 more, 65 in all,
            // starts them.
            Frames(2);
            Assert.False(flies.isPlaying);
            stats.UpdateDirt(30);
            Frames(2);
            Assert.True(flies.isPlaying);

            // 500 hunger on top of 95 is capped at 100, and the player is not dead right after.
            stats.UpdateHunger(500);
            Assert.Equal(100, stats.currentHunger);
            Assert.False(Player(0).dead);
        }

        [Fact]
        public void DieAndBeRevived()
        {
            StartMatch(1);
            // The entrance is powered and a recycler and a cleaner are built. The battery only
            // serves ReachesAhead, which is repeated after each revival to check that player 0 can
            // still reach player 1 and can pick up and drop.
            PowerEntrance();
            var recycler = Build<ModuleRecycler>("Workstation_Recycler");
            var cleaner = Build<ModuleCleaner>("Workstation_Cleaner");
            var battery = Spawn("GrabObject_Battery", Vector3.zero);
            ReachesAhead(battery);

            // ReachesAhead may leave player 0 off the floor's edge, where its body would fall; it goes down on a free cell.
            var plant = Resources.Load<GameObject>("Workstation_Plant").GetComponent<Constructable>();
            void Die()
            {
                Player(0).transform.position = ConstructionGrid.GridToWorld(BuildCell(RoomManager.Instance.entranceRoom, plant));
                // 100 dirt takes player 0 down. A second later its character is inactive and a
                // PlayerDeadObject stands for it.
                Player(0).playerStamina.UpdateDirt(100);
            }
            Die();
            Seconds(1);
            Assert.True(Player(0).dead);
            Assert.False(Player(0).gameObject.activeSelf);
            var body = Object.FindObjectOfType<PlayerDeadObject>();
            Assert.NotNull(body);
            Assert.Same(body, Player(0).playerDeadObject);

            // Player 1 carries the body into the recycler. Within 60, player 0 is up and active
            // again with dirtiness 10.
            Grab(1, body);
            Reach(1, recycler);
            Press(1, "Interact");
            Until(() => !Player(0).dead, 60);
            Assert.True(Player(0).gameObject.activeSelf);
            Assert.Equal(10, Player(0).playerStamina.currentDirtiness);
            Frames(2);
            // The body is compared with ==, the Unity way of seeing a destroyed object as null.
            Assert.True(body == null);
            Until(() => recycler.WhoIsUsing == null, 10);
            ReachesAhead(battery);

            // Dead again, the shower washes the body until the player comes back.
            Die();
            Seconds(1);
            body = Player(0).playerDeadObject;
            Grab(1, body);
            Reach(1, cleaner);
            Press(1, "Interact");
            // The wait needs both the revival and the end of the cleaner's processing.
            Until(() => !Player(0).dead && !cleaner.IsProcessing, 60);
            Assert.True(body == null);
            ReachesAhead(battery);
        }

        [Fact]
        public void PerPlayerMatchStatistics()
        {
            StartMatch(1);
            // Each of the two players grabs a battery spawned where it stands, and then player 1
            // faints from 100 dirt.
            for (int i = 0; i < 2; i++)
                Grab(i, Spawn("GrabObject_Battery", Player(i).transform.position));
            Player(1).playerStamina.UpdateDirt(100);
            Seconds(1);

            var trackers = PlayerStatsManager.Instance.trackers;
            Assert.Equal(1, trackers[StatType.ItemsGrabbed].playerTracking[0]);
            Assert.Equal(1, trackers[StatType.ItemsGrabbed].playerTracking[1]);
            Assert.Equal(1, trackers[StatType.TimesFainted].playerTracking[1]);
            // Player 0 may have no TimesFainted entry or one of 0. TryGetValue lets the test pass
            // whether or not the key exists.
            Assert.False(trackers[StatType.TimesFainted].playerTracking.TryGetValue(0, out int none) && none > 0);
        }

        [Fact]
        public void DebugOverlay()
        {
            StartMatch();
            var overlay = UIManager.Instance.GetUI<DebugOverlayUI>();
            Assert.False(overlay.gameObject.activeInHierarchy);
            Key(KeyCode.Alpha0);
            Assert.True(overlay.gameObject.activeInHierarchy);
            Assert.Contains("Level Seed: " + Spaceship.Instance.generator.seed, overlay.labelText.text);
            Assert.Contains("Room Count: " + RoomManager.Instance.RoomCount, overlay.labelText.text);
            // The trailing newline makes the count whole, so "Local Players: 1" cannot match the
            // start of "Local Players: 12".
            Assert.Contains("Local Players: 1\n", overlay.labelText.text);
            Assert.Contains("Online Players: 0\n", overlay.labelText.text);

            int credits = LoopManager.Instance.Credits;
            // These are the debug keys the test relies on: Alpha6 adds 100 credits, Alpha3 sets
            // hunger to 50, Alpha2 sets it to 0, Alpha1 clears dirtiness, and F4 shows VictoryUI
            // at once.
            Key(KeyCode.Alpha6);
            Assert.Equal(credits + 100, LoopManager.Instance.Credits);

            var stats = Player(0).playerStamina;
            Key(KeyCode.Alpha3);
            Assert.Equal(50, stats.currentHunger);
            Key(KeyCode.Alpha2);
            Assert.Equal(0, stats.currentHunger);
            stats.UpdateDirt(40);
            Key(KeyCode.Alpha1);
            Assert.Equal(0, stats.currentDirtiness);

            Key(KeyCode.F4);
            Assert.True(Showing<VictoryUI>());
        }

        [Fact]
        public void CreditsAndTensionClamp()
        {
            StartMatch();
            var loop = LoopManager.Instance;
            // Credits are kept between 0 and 9999, so 12000 reads back as 9999 and -5 as 0.
            // Tension stays between 0 and 1, so +5 gives 1 and then -7 gives 0.
            loop.Credits = 12000;
            Assert.Equal(9999, loop.Credits);
            loop.Credits = -5;
            Assert.Equal(0, loop.Credits);

            loop.AddTensionLevel(5f);
            Assert.Equal(1f, loop.tensionLevel);
            loop.AddTensionLevel(-7f);
            Assert.Equal(0f, loop.tensionLevel);
        }

        [Theory]
        [InlineData(0, 200)]
        [InlineData(1, 250)]
        [InlineData(2, 300)]
        [InlineData(3, 350)]
        public void GameValuesFollowPlayerCount(int extraPads, int credits)
        {
            // StartMatch adds extraPads pads to the first, so playerCount is extraPads + 1.
            // Credits grow by 50 per player: 200, 250, 300, 350.
            StartMatch(extraPads);
            Assert.Equal(extraPads + 1, MultiplayerManager.instance.playerCount);
            Assert.Equal(credits, LoopManager.Instance.Credits);
        }

        [Fact]
        public void GameValuesInEasyMode()
        {
            // The setting is put into PlayerPrefs before StartMatch so the match starts with it.
            PlayerPrefs.SetInt("accessibilityMode", 1);
            StartMatch(1);
            // With accessibilityMode 1 and two players, the float and int casts are expected to
            // give EZ2's 20. With independentFromNumberOfPlayers set, they give EZValue's 50.
            var value = new GameValue { _1P = 1, _2P = 2, EZ1 = 10, EZ2 = 20, value = 5, EZValue = 50 };
            Assert.Equal(20f, (float)value);
            Assert.Equal(20, (int)value);
            value.independentFromNumberOfPlayers = true;
            Assert.Equal(50f, (float)value);
        }
    }
}
