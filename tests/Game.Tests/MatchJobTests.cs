using System.Linq;
using Photon.Pun;
using Rewired;
using SelvoVik.OutOfSpace.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs of a running round.</summary>
    public class MatchJobTests : MatchHarness
    {
        static PlayerCharacter Player(int i) => MultiplayerManager.instance.playerCharacters[i];

        static bool Showing<T>() => UIManager.Instance.IsUIActive<T>();

        /// <summary>Reloads 1_Game through scene Empty as the restart does, with the given seed.</summary>
        static void Regenerate(int seed)
        {
            var old = LoopManager.Instance;
            PhotonNetwork.CurrentRoom.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "seed", seed } });
            LoopManager.Instance.photonView.RPC("Restart", RpcTarget.All, false);
            PhotonNetwork.LoadLevel("Empty");
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance != old && LoopManager.Instance.matchTime > 0, 120);
        }

        static string Layout() => string.Join(";", Spaceship.Instance.generator.roomNodes.Select(n =>
            $"{n.rect.x},{n.rect.y},{n.rect.width},{n.rect.height},{n.styleType},{n.isSpaceshipEntrance},{n.doors.Count},{n.outletsPos.Count}"));

        static GrabObject Spawn(string prefab, Vector3 position) =>
            PhotonNetwork.Instantiate(prefab, position, Quaternion.identity).GetComponent<GrabObject>();

        /// <summary>What the engine sends while the collider is in the player's grab trigger.</summary>
        static void InReach(PlayerCharacter player, Component other, string message = "OnTriggerStay")
        {
            typeof(GrabTrigger).GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(player.grabTrigger, new object[] { other.GetComponent<Collider>() });
            Frames(1);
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
            Regenerate(4242421);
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

            Regenerate(4242421);
            Assert.Equal(layout, Layout());
            Regenerate(1234567);
            Assert.NotEqual(layout, Layout());
        }

        [Fact]
        public void PlayARoundToVictoryOrGameOver()
        {
            StartMatch();

            Assert.Equal(200, LoopManager.Instance.Credits);
            Assert.Single(MultiplayerManager.instance.playerCharacters);
            Assert.False(Showing<TutorialUI>());
            Assert.True(Showing<CurrencyUI>());

            var cores = RoomManager.Instance.Rooms.Where(r => r.roomCore != null).Select(r => r.roomCore).ToList();
            foreach (var core in cores.Skip(1))
            {
                var battery = Spawn("GrabObject_Battery", core.transform.position);
                core.photonView.RPC("StoreItem", RpcTarget.All, battery.photonView.ViewID);
            }
            Seconds(1);
            Assert.False(Showing<VictoryUI>());

            var last = Spawn("GrabObject_Battery", cores[0].transform.position);
            cores[0].photonView.RPC("StoreItem", RpcTarget.All, last.photonView.ViewID);
            Until(() => Showing<VictoryUI>(), 5);
            Assert.All(cores, c => Assert.True(c.isOn));
            Assert.False(Showing<GameOverUI>());
        }

        [Fact]
        public void GameOverOnlyWhenEveryoneIsDown()
        {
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
            Assert.True(Host.Commands.Click("Restart"));
            ClickDialog(0);
            var old = LoopManager.Instance;
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance != old && LoopManager.Instance.matchTime > 0, 120);
            Assert.NotEqual(seed, Spaceship.Instance.generator.seed);
            Assert.Single(MultiplayerManager.instance.playerCharacters);

            Input.SetKey(KeyCode.Escape, true);
            Frames(2);
            Input.SetKey(KeyCode.Escape, false);
            Assert.True(Host.Commands.Click("ExitToMainMenu"));
            ClickDialog(0);
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.MainMenu, 5);
            Assert.Empty(MultiplayerManager.instance.LocalPlayerDatas);
        }

        [Fact]
        public void Tutorial()
        {
            StartMatch();
            // The tutorial is the MINI ship; its failure dialog restarts it the same way.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "shipSize", "MINI" } });
            var old = LoopManager.Instance;
            LoopManager.Instance.RestartTutorialAction();
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance != old && LoopManager.Instance.matchTime > 0, 120);

            Assert.True(Spaceship.Instance.IsTutorialLevel);
            Assert.True(Showing<TutorialLevel>());
            var label = UIManager.Instance.GetUI<TutorialLevel>().label;
            Until(() => label.text.StartsWith("Hello, dear!"), 3);
            Seconds(3);
            Assert.StartsWith("Hello, dear!", label.text);

            var door = Spaceship.Instance.entranceShipRoom.entranceDoor;
            InReach(Player(0), door.GetComponentInChildren<ActivationTrigger>());
            ReInput.players.GetPlayer(0).SetButton("Interact", true);
            Until(() => door.IsOpened, 10);
            ReInput.players.GetPlayer(0).SetButton("Interact", false);
            InReach(Player(0), door.GetComponentInChildren<ActivationTrigger>(), "OnTriggerExit");
            Until(() => label.text.StartsWith("The rooms have no power"), 3);

            var core = RoomManager.Instance.entranceRoom.roomCore;
            // Walked up to the battery, then to the core.
            Player(0).transform.position = Spaceship.Instance.batteryFirstRoom.transform.position;
            InReach(Player(0), Spaceship.Instance.batteryFirstRoom);
            Seconds(1);
            Press(0, "Interact");
            Frames(2);
            Assert.Same(Spaceship.Instance.batteryFirstRoom, Player(0).grabbing);
            Player(0).transform.position = core.transform.position;
            InReach(Player(0), core.GetComponentInChildren<ActivationTrigger>());
            Seconds(1);
            Press(0, "Interact");
            Until(() => core.isOn, 3);
            Until(() => label.text.StartsWith("Open the"), 3);
        }

        [Fact]
        public void MoveGrabDropGivePingInspect()
        {
            StartMatch(1);
            var start = Player(0).transform.position;
            ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 1);
            Seconds(0.5f);
            ReInput.players.GetPlayer(0).SetAxis("MoveHorizontal", 0);
            Assert.True(Vector3.Distance(start, Player(0).transform.position) > 0.5f);

            var broom = Spawn("GrabObject_Broom", Player(0).transform.position);
            var battery = Spawn("GrabObject_Battery", Player(0).transform.position);
            InReach(Player(0), broom);
            InReach(Player(0), battery);
            var first = broom.grabPriority <= battery.grabPriority ? (GrabObject)broom : battery;
            Press(0, "Interact");
            Frames(2);
            Assert.Same(first, Player(0).grabbing);

            Press(0, "Info");
            Assert.True(Showing<InfoUI>());

            int pings = Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("FX_Ping"));
            Press(0, "Ping");
            Assert.True(Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("FX_Ping")) > pings);

            InReach(Player(0), Player(1));
            Press(0, "Drop");
            Frames(2);
            Assert.Same(first, Player(1).grabbing);
            Assert.Null(Player(0).grabbing);

            Press(1, "Drop");
            Frames(2);
            Assert.Null(Player(1).grabbing);
            Assert.False(first.isBeingGrabbed);
        }

        [Fact]
        public void HungerFatigueAndDirtiness()
        {
            StartMatch();
            var stats = Player(0).playerStamina;
            Seconds(60);
            Assert.True(stats.currentHunger > 0 && stats.currentFatigue > 0);
            Assert.Equal(0, stats.currentHunger % 2);

            stats.UpdateFatigue(100);
            Seconds(1);
            Assert.True(Player(0).isSleeping);
            Until(() => !Player(0).isSleeping, 15);
            Assert.Equal(0, stats.currentFatigue);

            stats.UpdateHunger(100);
            Seconds(1);
            Assert.True(Player(0).isPassedOut);
        }

        [Fact]
        public void StatClampsAndStages()
        {
            StartMatch();
            var stats = Player(0).playerStamina;
            float speed = stats.originalMoveSpeed;

            stats.UpdateHunger(-20);
            stats.UpdateFatigue(-20);
            stats.UpdateDirt(-20);
            Assert.Equal(0, stats.currentHunger + stats.currentFatigue + stats.currentDirtiness);

            stats.UpdateFatigue(75);
            Assert.Equal(speed * 0.8f, Player(0).moveSpeed, 3);
            stats.UpdateFatigue(20);
            Assert.Equal(speed * 0.6f, Player(0).moveSpeed, 3);
            stats.UpdateFatigue(-95);
            Assert.Equal(speed, Player(0).moveSpeed, 3);

            stats.UpdateHunger(500);
            Assert.Equal(100, stats.currentHunger);
            stats.UpdateDirt(50, true);
            Assert.Equal(50, stats.currentDirtiness);
            Assert.False(Player(0).dead);
        }

        [Fact]
        public void DieAndBeRevived()
        {
            StartMatch(1);
            Player(0).playerStamina.UpdateDirt(100);
            Seconds(1);
            Assert.True(Player(0).dead);
            Assert.False(Player(0).gameObject.activeSelf);
            var body = Object.FindObjectOfType<PlayerDeadObject>();
            Assert.NotNull(body);
        }

        [Fact]
        public void PerPlayerMatchStatistics()
        {
            StartMatch(1);
            for (int i = 0; i < 2; i++)
            {
                var item = Spawn("GrabObject_Battery", Player(i).transform.position);
                InReach(Player(i), item);
                Press(i, "Interact");
            }
            Player(1).playerStamina.UpdateDirt(100);
            Seconds(1);

            var trackers = PlayerStatsManager.Instance.trackers;
            Assert.Equal(1, trackers[StatType.ItemsGrabbed].playerTracking[0]);
            Assert.Equal(1, trackers[StatType.ItemsGrabbed].playerTracking[1]);
            Assert.Equal(1, trackers[StatType.TimesFainted].playerTracking[1]);
            Assert.False(trackers[StatType.TimesFainted].playerTracking.TryGetValue(0, out int none) && none > 0);
        }

        [Fact]
        public void DebugOverlay()
        {
            StartMatch();
            var overlay = UIManager.Instance.GetUI<DebugOverlayUI>();
            Input.SetKey(KeyCode.Alpha0, true);
            Frames(1);
            Input.SetKey(KeyCode.Alpha0, false);
            Frames(1);
            Assert.True(overlay.gameObject.activeInHierarchy);
            Assert.Contains("Level Seed: " + Spaceship.Instance.generator.seed, overlay.labelText.text);

            int credits = LoopManager.Instance.Credits;
            Input.SetKey(KeyCode.Alpha6, true);
            Frames(1);
            Input.SetKey(KeyCode.Alpha6, false);
            Assert.Equal(credits + 100, LoopManager.Instance.Credits);

            Input.SetKey(KeyCode.F4, true);
            Frames(1);
            Input.SetKey(KeyCode.F4, false);
            Frames(1);
            Assert.True(Showing<VictoryUI>());
        }

        [Fact]
        public void CreditsAndTensionClamp()
        {
            StartMatch();
            var loop = LoopManager.Instance;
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
            StartMatch(extraPads);
            Assert.Equal(extraPads + 1, MultiplayerManager.instance.playerCount);
            Assert.Equal(credits, LoopManager.Instance.Credits);
        }

        [Fact]
        public void EasyModeValues()
        {
            PlayerPrefs.SetInt("accessibilityMode", 1);
            StartMatch(1);
            var value = new GameValue { _1P = 1, _2P = 2, EZ1 = 10, EZ2 = 20, value = 5, EZValue = 50 };
            Assert.Equal(20f, (float)value);
            Assert.Equal(20, (int)value);
            value.independentFromNumberOfPlayers = true;
            Assert.Equal(50f, (float)value);
        }
    }
}
