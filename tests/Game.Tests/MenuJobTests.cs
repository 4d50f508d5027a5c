/*
 * Drives the game's menus and screens end to end through the harness helpers (Load, Frames,
 * Seconds, Until, Press, Key, StartMatch) and asserts on the state the UI singletons, Photon room
 * properties, PlayerPrefs and the save file expose afterwards. Each test starts from a loaded main
 * menu or a started match and acts through named clicks, pad presses or keys. It then steps frames
 * or game seconds before checking, because most screens react on a later frame. Screens that talk
 * HTTP are pointed at the nested Receiver, a loopback server, and are polled with UntilAnswered,
 * which waits in real time because the replies come from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Photon.Pun;
using Rewired;
using SelvoVik.OutOfSpace.UI;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs of the menus and screens around a match.</summary>
    public class MenuJobTests : MatchHarness
    {
        /// <summary>
        /// The result is always wrapped in Assert.True, so a click the host reports as not done
        /// fails the test at that point instead of letting later assertions run on the wrong
        /// screen.
        /// </summary>
        static bool Click(string name) => Host.Commands.Click(name);

        /// <summary>
        /// Always starts from a fresh main-menu load. One frame is stepped after Start so the
        /// switch to player select has happened before the singleton's panel is returned.
        /// </summary>
        static PlayerSelectUI OpenPlayerSelect()
        {
            Load(Host.Scenes.MainMenu);
            Assert.True(Click("Start"));
            Frames(1);
            return StartScreenManager.Instance.playerSelectUI;
        }

        /// <summary>
        /// Escape opens the pause menu. The call polls until a PauseUI exists and gives up at the
        /// limit of 2, so the settings and bug-report tests can click its buttons straight away.
        /// </summary>
        static void Pause()
        {
            Key(KeyCode.Escape);
            Until(() => UnityEngine.Object.FindObjectOfType<PauseUI>() != null, 2);
        }

        /// <summary>Steps frames until the condition holds, waiting in wall time for the local HTTP answers.</summary>
        static void UntilAnswered(Func<bool> condition, double seconds)
        {
            // The deadline is in wall-clock time, not game time. The receiver answers on a
            // thread-pool thread, so a frame budget alone could run out before any reply arrives.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                Frames(1);
                // The short real sleep gives the HTTP thread time to run. Without it the loop
                // could step hundreds of frames in a few milliseconds.
                System.Threading.Thread.Sleep(2);
            }
            // The condition is checked again after the loop, so a success on the last pass still
            // counts. The failure message names the limit.
            Assert.True(condition(), "no answer within " + seconds + " s");
        }

        /// <summary>
        /// CurrentRoom is read on every access, so this is only valid while a room exists, in
        /// online or offline mode.
        /// </summary>
        static Hashtable Room => PhotonNetwork.CurrentRoom.CustomProperties;

        /// <summary>A local HTTP receiver on 127.0.0.1: answers each path with its text, keeps the request bodies.</summary>
        sealed class Receiver : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// The base address ends in "/", as HttpListener prefixes require. Callers append a
            /// path to it, for example Url + "bugreport".
            /// </summary>
            public readonly string Url;
            /// <summary>
            /// The serving task and the test both touch this list, so every read and write locks
            /// it.
            /// </summary>
            public readonly List<string> Bodies = new List<string>();

            public Receiver(Dictionary<string, string> answers)
            {
                // Port 0 lets the system pick a free loopback port. The probe is stopped at once
                // so HttpListener can bind that same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Requests are served one at a time on a background task until Dispose closes the
                // listener.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once the listener is closed, and that ends the loop
                        // without an error.
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        // The whole request body is read and stored before the reply is written,
                        // so a test that sees the reply also finds the body in Bodies.
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            lock (Bodies) Bodies.Add(reader.ReadToEnd());
                        string text;
                        // The path is looked up without its leading slash. For example, a request
                        // to Url + "update_title.txt" finds the key "update_title.txt" and gets
                        // "Patch 2". An unknown path leaves text null.
                        answers.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out text);
                        // Paths with no entry get "ok", which is all the bug-report endpoint
                        // receives.
                        byte[] bytes = Encoding.UTF8.GetBytes(text ?? "ok");
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Closing the listener makes a pending GetContext throw, which stops the serving task.
            /// </summary>
            public void Dispose() => listener.Close();
        }

        [Fact]
        public void TitleScreenGatherLocalPlayers()
        {
            var select = OpenPlayerSelect();

            // Opening player select hides the main menu, and the player who pressed Start is
            // already joined as the single entry.
            Assert.False(MainMenu.Instance.gameObject.activeSelf);
            Assert.True(select.gameObject.activeSelf);
            Assert.Single(select.players);
            // Pads 1 to 3 each press Submit to join, so together with the first player there are
            // four.
            for (int pad = 1; pad <= 3; pad++)
                Press(pad, "Submit");
            Assert.Equal(4, select.players.Count);
            Assert.All(select.playerUIs, ui => Assert.True(ui.playerModel.activeSelf));
            // Heads gated by awards are not offered on a new profile.
            foreach (var ui in select.playerUIs)
                Assert.DoesNotContain(new[] { "Fox", "Shark", "Slug", "Bucket", "Sloth" }, locked => ui.headId.Contains(locked));

            // Cancel on pad 3 removes only the player on controller 3, leaving three.
            Press(3, "Cancel");
            Assert.Equal(3, select.players.Count);
            Assert.DoesNotContain(select.players, p => p.ControllerId == 3);

            // The last one leaving goes back to the title, offline, without matchmaking.
            var errors = new System.Collections.Generic.List<string>();
            // Only errors are collected. The handler is removed before the assertion so logs from
            // later steps never reach the list.
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += onLog;
            // The remaining pads leave in the order 2, 1, 0. When the last one leaves, the screen
            // returns to the title.
            for (int pad = 2; pad >= 0; pad--)
                Press(pad, "Cancel");
            // 1.5 s of game time lets the return to the title finish before the menu and network
            // state are checked.
            Seconds(1.5f);
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
            Assert.True(MainMenu.Instance.gameObject.activeSelf);
            Assert.Equal(NetworkStatus.Disconnected, select.networkStatus);

            // A second visit: the joined player's slot keeps the name the screen gives it.
            Assert.True(Click("Start"));
            Frames(1);
            // After the second visit there is exactly one player, so Single cannot throw here
            // unless the list kept stale entries.
            Assert.Equal(select.players.Single().Nickname, select.playerUIs[0].confirmLabel.text);
        }

        [Fact]
        public void StartAMatchOfflineOrOnline()
        {
            var select = OpenPlayerSelect();

            // Online: no room to join on a new server, so one is created; alone, the start waits for a second player.
            Assert.True(Click("StartMatchmaking"));
            // JoinedRoom is reached only after the room is created, because the server has none to
            // join.
            Until(() => select.networkStatus == NetworkStatus.JoinedRoom, 3);
            Assert.False(PhotonNetwork.OfflineMode);
            Assert.True(PhotonNetwork.InRoom);
            // An empty FixedRegion means no region is pinned in the settings.
            Assert.Equal(string.Empty, PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion);
            Frames(2);
            // Two frames after joining, the start button is not interactable while the player is
            // alone.
            Assert.False(select.buttonStartMatch.GetComponent<Button>().interactable);

            // Offline: back to local play, everyone ready, countdown, the level loads with the room properties.
            Assert.True(Click("GoOffline"));
            Frames(2);
            Assert.Equal(NetworkStatus.Disconnected, select.networkStatus);
            Assert.True(Click("StartMatch"));
            // The cancel-countdown button only shows once the countdown runs. By then player 0 is
            // marked ready.
            Until(() => select.buttonCancelCountdown.activeSelf, 3);
            Assert.True(select.playerUIs[0].isReady);
            // Timing starts when the countdown appears. The game scene is expected 6 to 12 game
            // seconds later, which covers the countdown and the load.
            float countdownStart = Time.time;
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.Game, 15);
            Assert.InRange(Time.time - countdownStart, 6f, 12f);
            Assert.True(PhotonNetwork.OfflineMode);
            // The offline match still carries room properties: the ship size stays at its starting
            // value and the seed has seven digits.
            Assert.Equal("SMALL", Room["shipSize"]);
            Assert.InRange((int)Room["seed"], 1000000, 9999999);
        }

        [Fact]
        public void InviteASteamFriendAndAcceptAnInvite()
        {
            // Steam started as the host's `steam Ann Bob Cleo` does.
            LocalSteam.Start("Ann", new[] { "Bob", "Cleo" });
            var select = OpenPlayerSelect();

            Assert.True(Click("InviteFriends"));
            Frames(1);
            var friends = select.friendInviteWindow;
            // The "no friends" text stays hidden because friends exist, and the buttons list them
            // in order.
            Assert.False(friends.noFriendsText.activeSelf);
            Assert.Equal(new[] { "Bob", "Cleo" }, friends.friendsContainerParent.GetComponentsInChildren<FriendButton>().Select(b => b.friendName.text));
            // From local play the invite opens a private room first, then sends room|region|version|hash.
            Assert.True(Click("Cleo"));
            // The confirm button is found by its localized caption, so the click works whatever
            // the current language.
            Assert.True(Click(Localization.Instance.Get("UI-Dialog-FriendInviteOKButton")));
            Until(() => LocalSteam.Invites.Count == 1, 3);
            Assert.Equal("Cleo", LocalSteam.Invites[0].Key);
            // The invite text has four '|' fields: the room just opened, the current cloud region,
            // then the version and hash values the test expects.
            Assert.Equal(new[] { PhotonNetwork.CurrentRoom.Name, PhotonNetwork.CloudRegion, "1.0", "1" }, LocalSteam.Invites[0].Value.Split('|'));
            Assert.True(Click(Localization.Instance.Get("UI-Dialog-OKButton")));
            Frames(1);

            // A friend's join request: the receiver goes to player select and joins that room in that region.
            Callback<GameRichPresenceJoinRequested_t>.Deliver(new GameRichPresenceJoinRequested_t { m_steamIDFriend = LocalSteam.Friend("Bob"), m_rgchConnect = "room42|eu|1.0|2" });
            // A switch to the region named in the connect string shows the request was parsed and
            // acted on.
            Until(() => PhotonNetwork.CloudRegion == "eu", 3);
            Assert.True(select.gameObject.activeSelf);
            // The stand-in server has no room "room42": the join fails and the player is told so.
            string failTitle = Localization.Instance.Get("UI-Dialog-JoinRoomFailTitle");
            // The failure dialog is recognized by its localized title among all open dialog
            // windows.
            Until(() => UnityEngine.Object.FindObjectsOfType<DialogWindow>().Any(d => d.title.text == failTitle), 3);
            // The stored connect string is emptied after the failed join, and no room is held.
            Assert.Equal(string.Empty, FriendInviteListener.Instance.connectionParam);
            Assert.False(PhotonNetwork.InRoom);
        }

        [Fact]
        public void InviteReceivedInAMatchReturnsToPlayerSelect()
        {
            // Receiving the same callback during a match leaves the match. The game returns to the
            // main menu, opens player select and switches to the region from the connect string.
            StartMatch();
            Callback<GameRichPresenceJoinRequested_t>.Deliver(new GameRichPresenceJoinRequested_t { m_rgchConnect = "room42|eu|1.0|123" });
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.MainMenu, 3);
            Until(() => StartScreenManager.Instance.playerSelectUI.gameObject.activeSelf, 3);
            Until(() => PhotonNetwork.CloudRegion == "eu", 3);
        }

        [Fact]
        public void EndOfMatchAndAchievementProgressScreens()
        {
            StartMatch();
            var manager = AchievementsManager.Instance;
            // The tutorial achievement is reported before the match ends, so the progress screen
            // has more than one updated achievement to show.
            manager.ReportAchievement("CompleteTutorial");

            // Setting the dead flag on player 0 is enough to bring up the game-over screen within
            // the limit of 5.
            MultiplayerManager.instance.playerCharacters[0].dead = true;
            Until(() => UnityEngine.Object.FindObjectOfType<GameOverUI>() != null, 5);
            var few = manager.achievements.Find(a => a.id == "PlayFewMatches");
            // Ending the match counts once toward PlayFewMatches.
            Assert.Equal(1, few.currValue);
            // Return is pressed only after 1.1 s of game time have passed on the game-over screen.
            // That press replaces it with the progress screen.
            Seconds(1.1f);
            Key(KeyCode.Return);
            Assert.Null(UnityEngine.Object.FindObjectOfType<GameOverUI>());
            var progress = UnityEngine.Object.FindObjectOfType<AchievementsUpdateUI>();
            Assert.NotNull(progress);
            // The progress list has one card per award of each updated achievement.
            Assert.Equal(manager.GetUpdatedAchievements().Sum(a => a.awards.Count), progress.listParent.childCount);

            // Each card animates in turn; an achieved one waits for a confirm.
            Until(() => few.shownAfterUpdated || progress.pressStartLabel.activeSelf, 10);
            // At most 10 confirms are sent, and the loop stops early once the main menu is back,
            // so a screen that never finishes ends in the final Until instead of looping forever.
            for (int i = 0; i < 10 && SceneManager.GetActiveScene().name != Host.Scenes.MainMenu; i++)
            {
                Until(() => progress.pressStartLabel.activeSelf || SceneManager.GetActiveScene().name == Host.Scenes.MainMenu, 10);
                Key(KeyCode.Return);
                Seconds(1);
            }
            // After its card has animated, lastValue catches up with currValue, 1.
            Assert.Equal(1, few.lastValue);
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.MainMenu, 10);
        }

        [Fact]
        public void AchievementsAndAwardsSaved()
        {
            Load(Host.Scenes.MainMenu);
            var manager = AchievementsManager.Instance;

            // The tutorial is reported twice but stays at 1, so repeated reports do not add up.
            manager.ReportAchievement("CompleteTutorial");
            manager.ReportAchievement("CompleteTutorial");
            // Adding 10 stops at 3, the assertion below shows: 0 + 10 gives 3, marks the
            // achievement achieved and grants HeadFox.
            manager.AddValueAchievement("PlayFewMatches", 10);
            // Saving writes the progression file under DataPath, which the second session reads
            // back.
            manager.SaveJsonFile();

            var tutorial = manager.achievements.Find(a => a.id == "CompleteTutorial");
            var few = manager.achievements.Find(a => a.id == "PlayFewMatches");
            Assert.Equal(1, tutorial.currValue);
            Assert.Equal(3, few.currValue);
            Assert.True(few.achieved);
            Assert.Contains(AwardType.HeadFox, manager.awards);
            Assert.True(File.Exists(Path.Combine(DataPath, "progression-data.oos")));

            // A new session derives the awards from the saved file.
            EngineLoop.Reset();
            Application.SetPersistentDataPath(DataPath);
            Load(Host.Scenes.MainMenu);
            // SizeSmall was never given directly in this test, so finding it shows the awards are
            // rebuilt from the saved achievements.
            Assert.Contains(AwardType.SizeSmall, AchievementsManager.Instance.awards);
            Assert.Contains(AwardType.HeadFox, AchievementsManager.Instance.awards);
        }

        [Fact]
        public void LockedAchievementStopsShortOfItsMaximum()
        {
            Load(Host.Scenes.MainMenu);
            var manager = AchievementsManager.Instance;

            // WinMediumShip is still locked, so adding to it changes nothing: the value stays 0
            // and SizeLarge is not granted.
            manager.AddValueAchievement("WinMediumShip", 1);

            var medium = manager.achievements.Find(a => a.id == "WinMediumShip");
            Assert.False(medium.unlocked);
            Assert.False(medium.achieved);
            Assert.Equal(0, medium.currValue);
            Assert.DoesNotContain(AwardType.SizeLarge, manager.awards);
            // The id is unknown. The test only requires that the call returns without throwing.
            manager.AddValueAchievement("NoSuchAchievement", 1);
        }

        [Fact]
        public void CompendiumAndCredits()
        {
            Load(Host.Scenes.MainMenu);
            var manager = AchievementsManager.Instance;

            Assert.True(Click("Compendium"));
            Frames(1);
            var compendium = UnityEngine.Object.FindObjectOfType<CompendiumUI>();
            var items = compendium.listParent.GetComponentsInChildren<AchievementUIItem>();
            // Each shown card is one award. An achievement counts if it is not hidden or is
            // already achieved, so a hidden, unachieved achievement with two awards adds nothing.
            Assert.Equal(manager.achievements.Where(a => !a.hidden || a.achieved).Sum(a => a.awards.Count), items.Length);
            // Locked images appear exactly for the awards of visible achievements that are not
            // unlocked.
            Assert.Equal(manager.achievements.Where(a => !a.unlocked && !a.hidden).Sum(a => a.awards.Count), items.Count(i => i.lockedImage.activeSelf));
            // Credits stay closed until every achievement is done.
            Assert.False(compendium.creditsButton.activeSelf);
            // Calling ShowCredits directly while the button is hidden still leaves the credits
            // closed.
            compendium.ShowCredits();
            Assert.False(MainMenu.Instance.gameCreditsUI.activeSelf);
            Assert.True(Click("CompendiumBack"));

            // After every achievement is unlocked, reopening the compendium shows the credits
            // button.
            manager.UnlocksAllAchievement();
            Assert.True(Click("Compendium"));
            Frames(1);
            Assert.True(compendium.creditsButton.activeSelf);
            Assert.True(Click("ShowCredits"));
            Frames(1);
            Assert.True(MainMenu.Instance.gameCreditsUI.activeSelf);
            Assert.False(compendium.gameObject.activeSelf);
            // Viewing the credits records a 1 under ViewedGameCredits.
            Assert.Equal(1, PlayerPrefs.GetInt("ViewedGameCredits"));
        }

        [Fact]
        public void SettingsSaved()
        {
            StartMatch();
            Pause();

            float master = AudioManager.GetVolume(string.Empty);
            Assert.True(Click("Settings"));
            Frames(1);
            // The left arrow takes effect at once, lowering the volume by 0.1. Values are compared
            // to 3 decimal places.
            Assert.True(Click("MasterVolumeArrowLeft"));
            Assert.Equal(master - 0.1f, AudioManager.GetVolume(string.Empty), 3);
            // Cancel restores the volume as it was before the screen opened and goes back to the
            // pause menu.
            Assert.True(Click("Cancel"));
            Frames(1);
            Assert.Equal(master, AudioManager.GetVolume(string.Empty), 3);
            Assert.Null(UnityEngine.Object.FindObjectOfType<SettingsUI>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PauseUI>());

            float music = AudioManager.GetVolume("Music");
            Assert.True(Click("Settings"));
            Frames(1);
            Assert.True(Click("MusicVolumeArrowLeft"));
            Assert.True(Click("Rumble"));
            Assert.True(Click("Save"));
            Frames(1);
            // Save writes the lowered music volume to PlayerPrefs, and the rumble toggle is stored
            // as 0.
            Assert.Equal(music - 0.1f, PlayerPrefs.GetFloat("AudioVolume-Music"), 3);
            Assert.Equal(0, PlayerPrefs.GetInt("rumble"));
            // Save writes every listed setting key, including those the test never touched.
            foreach (string key in new[] { "CurrentResolution", "vSync", "targetFrameRate", "keyboardPlayer", "photonRegion", "language" })
                Assert.True(PlayerPrefs.HasKey(key), key);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PauseUI>());
        }

        [Fact]
        public void SendABugReport()
        {
            StartMatch();
            Pause();
            Assert.True(Click("BugReport"));
            Frames(1);
            var report = UnityEngine.Object.FindObjectOfType<BugReportUI>();
            // The send button starts disabled while both fields are empty.
            Assert.False(report.sendButton.interactable);

            // No answers are configured, so the report endpoint is answered with "ok".
            using (var receiver = new Receiver(new Dictionary<string, string>()))
            {
                report.reportUrl = receiver.Url + "bugreport";
                Assert.True(Host.Commands.Type("Email", "player@example.com"));
                Assert.True(Host.Commands.Type("BugDescription", "The door stays shut."));
                Frames(1);
                Assert.True(Click("Send"));
                // UntilAnswered is used because the confirmation depends on a reply from the
                // receiver thread.
                UntilAnswered(() => report.sentContainer.activeSelf, 10);
                // The lock matches the server thread's writes. Single also requires that exactly
                // one request was sent.
                lock (receiver.Bodies)
                {
                    Assert.Contains("player@example.com", receiver.Bodies.Single());
                    Assert.Contains("The door stays shut.", receiver.Bodies.Single());
                }
            }
            // Closing the report returns to the pause menu, which stayed open underneath.
            Assert.True(Click("Close"));
            Frames(1);
            Assert.Null(UnityEngine.Object.FindObjectOfType<BugReportUI>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PauseUI>());
        }

        [Fact]
        public void BugReportSendRule()
        {
            StartMatch();
            Pause();
            Assert.True(Click("BugReport"));
            Frames(1);
            var report = UnityEngine.Object.FindObjectOfType<BugReportUI>();
            // The description field starts with non-empty text, which the send rule must not count
            // as a description.
            string placeholder = report.bugDescriptionInput.text;
            Assert.NotEqual(string.Empty, placeholder);

            // Email filled, description left at its starting text, blank, then filled; then the email emptied.
            report.emailInput.text = "player@example.com";
            Frames(1);
            // With the starting text still in place, the email alone does not enable sending.
            Assert.False(report.sendButton.interactable);
            report.bugDescriptionInput.text = "   ";
            Frames(1);
            // A whitespace-only description still keeps the button disabled.
            Assert.False(report.sendButton.interactable);
            report.bugDescriptionInput.text = "Crash";
            Frames(1);
            // Sending is enabled only when both a real description and an email are present.
            Assert.True(report.sendButton.interactable);
            report.emailInput.text = string.Empty;
            Frames(1);
            // Emptying the email disables sending again, so the rule is checked on every frame,
            // not latched.
            Assert.False(report.sendButton.interactable);
            report.emailInput.text = "player@example.com";
            Frames(1);

            // Nobody answers at the address: the error panel shows the transport error.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            report.reportUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/bugreport";
            probe.Stop();
            Assert.True(Click("Send"));
            // The limit is longer here, 20 s, because a refused connection may take longer to
            // report than a reply.
            UntilAnswered(() => report.errorContainer.activeSelf, 20);
            Assert.False(report.sentContainer.activeSelf);
            // The error panel shows a non-empty message and the success panel stays hidden.
            Assert.False(string.IsNullOrEmpty(report.errorLabel.text));
        }

        [Fact]
        public void CommunityNewsAndLinks()
        {
            Load(Host.Scenes.MainMenu);
            // The community window is taken from the scene's screen list by name.
            var community = Host.Scenes.Screens.First(s => s.name == "CommunityWindow").GetComponent<CommunityUI>();
            // The keys are request paths. Three text files hang off the base URL, and the stream
            // path returns JSON with a stream object.
            var answers = new Dictionary<string, string>
            {
                { "update_title.txt", "Patch 2" }, { "update_text.txt", "Faster doors" }, { "update_next.txt", "Pets" },
                { "stream", "{\"stream\": {\"id\": 1}}" }
            };
            var opened = new List<string>();
            // Opened links are detected by log messages that start with "Application.OpenURL".
            Application.LogCallback log = (message, trace, type) => { if (message.StartsWith("Application.OpenURL")) opened.Add(message); };
            using (var receiver = new Receiver(answers))
            {
                // The updates URL is the receiver's base, so the window must request the three
                // file names under it.
                community.updatesUrl = receiver.Url;
                community.streamStatusUrl = receiver.Url + "stream";
                Assert.True(Click("Community"));
                // All four fields must match, including the localized "live" status caused by the
                // stream object in the JSON.
                UntilAnswered(() => community.updateTitle.text == "Patch 2" && community.updateText.text == "Faster doors" && community.updateNext.text == "Pets" && community.liveStatusText.text == Localization.Instance.Get("UI-CommunityWindow-StreamIsLive"), 10);
            }
            // The version label is "Version " followed by the BuildVersion resource's version.
            Assert.Equal("Version " + Resources.Load<BuildVersion>("BuildVersion").GetVersion(), community.versionText.text);

            // The handler is attached only around the link clicks and removed in finally even if a
            // click assertion fails.
            Application.logMessageReceived += log;
            try
            {
                Assert.True(Click("PatchNotes"));
                Assert.True(Click("LiveStreaming"));
                Assert.True(Click("Discord"));
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            // Each of the three link buttons produces exactly one OpenURL log line.
            Assert.Equal(3, opened.Count);
        }

        [Fact]
        public void WeeklyChallenge()
        {
            Load(Host.Scenes.MainMenu);
            // The challenge award comes after the large-ship one, as a profile earns them.
            AchievementsManager.Instance.GiveAward(AwardType.SizeLarge);
            AchievementsManager.Instance.GiveAward(AwardType.WeeklyChallenge);
            Assert.True(Click("Start"));
            Frames(1);
            var select = StartScreenManager.Instance.playerSelectUI;

            // Choosing the weekly challenge turns on its toggle, forces the LARGE ship size and
            // locks the size button.
            Assert.True(Click("WeeklyChallenge"));
            Frames(1);
            Assert.True(select.challengeToggle.isOn);
            Assert.Equal("LARGE", select.shipSizeCarousel.GetCurrentValue());
            Assert.False(select.buttonShipSize.GetComponent<Button>().interactable);
            Assert.NotEqual(string.Empty, select.challengeBaloonTitle.text);

            Assert.True(Click("StartMatch"));
            // The wait allows up to 120 for the level to load and the match clock to start.
            Until(() => LoopManager.SingletonInScene != null && LoopManager.Instance.matchTime > 0, 120);
            var challenges = ChallengeManager.Instance;
            Assert.True(challenges.isOn);
            Assert.Equal("LARGE", Room["shipSize"]);
            // The room carries the challenge's seed and ship size, so every player gets the same
            // ship.
            Assert.Equal(challenges.challengeSeed, Room["seed"]);
            Assert.Equal(2, challenges.challenges.Count);
            Assert.NotNull(challenges.ObjectMorph);
            // One spawn of a morphed object gives one object, however many morph challenges list it.
            var morph = (ChallengeObjectMorph)challenges.GetAllActiveChallengesOfType(ChallengeType.ObjectMorph)[0];
            int spawned = UnityEngine.Object.FindObjectsOfType<PhotonView>().Length;
            // The morph delegate is called directly, with null as its first argument. The
            // PhotonView count must rise by exactly one.
            challenges.ObjectMorph(null, morph.objectsToMorph[0].name, Vector3.zero, Quaternion.identity);
            Assert.Equal(spawned + 1, UnityEngine.Object.FindObjectsOfType<PhotonView>().Length);

            // A win stores the week's seed.
            foreach (var room in RoomManager.Instance.Rooms)
                if (room.roomCore != null)
                    room.roomCore.isOn = true;
            // Switching on every room core that exists leads to the victory screen within the
            // limit of 5.
            Until(() => UnityEngine.Object.FindObjectOfType<VictoryUI>() != null, 5);
            // The completed seed is saved as its decimal text under challengesCompleted.
            Assert.Equal(challenges.challengeSeed.ToString(), PlayerPrefs.GetString("challengesCompleted"));
        }

        [Fact]
        public void AudioAndVolumes()
        {
            StartMatch();
            var player = MultiplayerManager.instance.playerCharacters[0];
            var trigger = UnityEngine.Object.FindObjectOfType<MusicStartTrigger>();
            Assert.NotNull(trigger);

            // The player steps in through the entrance, onto the porch's trigger.
            player.transform.position = trigger.transform.position;
            Until(() => trigger == null, 1);
            // Entering sets the Progression music parameter to 0 while the tension level is 0.
            Assert.Equal(0f, AudioManager.MusicParameters["Progression"]);
            Assert.Equal(0f, LoopManager.Instance.tensionLevel);

            // SetVolume stores the value at once under the same PlayerPrefs key that Save writes
            // for music.
            AudioManager.SetVolume(AudioManager.MusicBusPath, 0.4f);
            Assert.Equal(0.4f, AudioManager.GetVolume(AudioManager.MusicBusPath), 3);
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("AudioVolume-Music"), 3);
        }

        [Fact]
        public void InputDevicesGlyphsAndAFK()
        {
            Load(Host.Scenes.MainMenu);
            var settings = UnityEngine.Object.FindObjectOfType<InitializeInputSettings>();
            // A pad plugged into player 1, as the host's `pad 1 Xbox` does; player 0 owns the keyboard.
            var xbox = new Guid("a0000000-0000-4000-8000-000000000001");
            var owner = ReInput.players.GetPlayer(1);
            // The same identifier is used for both pads below. Each pad is tied to the player it
            // is connected with.
            var pad = ReInput.controllers.ConnectJoystick("Xbox gamepad", xbox, owner);

            Assert.True(Click("Start"));
            var icon = UnityEngine.Object.FindObjectOfType<ControllerGlyph>();
            Press(1, "Submit");
            // The press on player 1 makes that pad the last controller seen by the input settings.
            Assert.Same(pad, settings.lastController);
            var padGlyph = icon.GetComponent<Image>().sprite;
            // The shown sprite is the one GetGlyph returns for that player, pad and action. For a
            // pad the keyboard key text stays empty.
            Assert.Same(settings.GetGlyph(owner, pad, "Submit"), padGlyph);
            Assert.StartsWith("XboxOne_", padGlyph.name);
            Assert.Equal("", icon.keyboardKeyText.text);

            Press(0, "Submit");
            Assert.Equal(ControllerType.Keyboard, settings.lastController.type);
            Assert.NotSame(padGlyph, icon.GetComponent<Image>().sprite);
            // Switching to the keyboard replaces the sprite and shows the key's short label
            // instead.
            Assert.Equal("Ent", icon.keyboardKeyText.text);

            // Player 0 plugs in a pad too: its presses now come from that pad, its last active controller.
            var ownPad = ReInput.controllers.ConnectJoystick("Xbox gamepad", xbox, ReInput.players.GetPlayer(0));
            Press(0, "Submit");
            // Player 0's last active controller is now its own pad, and the input settings follow
            // it.
            Assert.Same(ownPad, ReInput.players.GetPlayer(0).controllers.GetLastActiveController());
            Assert.Same(ownPad, settings.lastController);

            // Idle online in player select: a warning after 150 s, back to offline after 180 s.
            Assert.True(Click("StartMatchmaking"));
            var select = StartScreenManager.Instance.playerSelectUI;
            Until(() => select.networkStatus == NetworkStatus.JoinedRoom, 3);
            // 152 s of game time passes the 150 s warning, so the inactivity dialog is up.
            Seconds(152);
            Assert.Equal(Localization.Instance.Get("UI-Dialog-InactivityTimer"), UnityEngine.Object.FindObjectOfType<DialogWindow>().title.text);
            // 30 more seconds bring the total to 182, past 180, so the screen has gone offline and
            // left the room.
            Seconds(30);
            Assert.Equal(NetworkStatus.Disconnected, select.networkStatus);
            Assert.False(PhotonNetwork.InRoom);
        }

        [Fact]
        public void Language()
        {
            Load(Host.Scenes.MainMenu);
            var loc = Localization.Instance;
            // The label is found by its child path under the main menu.
            var startLabel = MainMenu.Instance.transform.Find("Start/Label").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("Start", startLabel.text);
            // A missing key is returned unchanged.
            Assert.Equal("No-Such-Key", loc.Get("No-Such-Key"));

            // The settings' carousel offers the table's languages; after Save the labels show the chosen one.
            Assert.True(Click("Settings"));
            Frames(1);
            // One step right in the language carousel selects Russian.
            Assert.True(Click("LanguageArrowRight"));
            Assert.True(Click("Save"));
            Frames(1);
            Assert.Equal("Russian", loc.CurrentLanguage);
            // Both the menu labels and the SimpleLocalization lookup switch to Russian after Save.
            Assert.Equal("Начать", startLabel.text);
            Assert.Equal("Да", Assets.SimpleLocalization.LocalizationManager.Localize("UI-Dialog-YesButton"));
            Assert.True(Click("Start"));
            Frames(1);
            var select = StartScreenManager.Instance.playerSelectUI;
            // Screens opened after the change show the new language too.
            Assert.Equal("Приготовиться", select.buttonStartMatch.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

            // A saved language the table lacks falls back to the first column.
            PlayerPrefs.SetString("language", "Klingon");
            // The reset reloads with the unknown saved name, and the language falls back to
            // English.
            EngineLoop.Reset();
            Load(Host.Scenes.MainMenu);
            Assert.Equal("English", Localization.Instance.CurrentLanguage);
        }

        [Fact]
        public void CameraFadesAndBackdrop()
        {
            Load(Host.Scenes.MainMenu);
            var backdrop = UnityEngine.Object.FindObjectOfType<BackgroundColorManager>();
            // The backdrop material's first colour is set to a non-default value once the menu
            // loads.
            Assert.NotEqual(default(Color), backdrop.GetComponent<MeshRenderer>().material.GetColor("_BGColor1"));

            StartMatch();
            var cameras = CameraManager.Instance;
            // In a match the background is on and only the first virtual camera is active.
            Assert.True(cameras.background.activeSelf);
            Assert.True(cameras.virtualCameras[0].gameObject.activeSelf);
            Assert.False(cameras.virtualCameras[1].gameObject.activeSelf);

            var fade = UnityEngine.Object.FindObjectOfType<ScreenFadeManager>();
            var mask = fade.ScreenFadeObject.GetComponent<Image>().material;
            // The fade mask starts at 0 and reaches 1 within 1.2 s of fading out, compared to 3
            // decimal places.
            Assert.Equal(0f, mask.GetFloat("_Mask"), 3);
            fade.AnimateFadeOut();
            Seconds(1.2f);
            Assert.Equal(1f, mask.GetFloat("_Mask"), 3);

            // Holiday skins by date, on the boxes the shop delivers.
            var box = PhotonNetwork.InstantiateSceneObject("GrabObject_ConstructionBox_Common", Vector3.zero, Quaternion.identity);
            Frames(1);
            var skin = box.GetComponentInChildren<AutoHolidayMaterial>();
            // The year comes from the clock, so the result depends only on the day and month. A
            // holiday date gives the Christmas material, and a date outside the holiday does not.
            skin.SetHolidayMaterial(new DateTime(DateTime.Now.Year, 12, 24));
            Assert.StartsWith("Box-Christmas", skin.materialRenderer.material.name);
            skin.SetHolidayMaterial(new DateTime(DateTime.Now.Year, 6, 1));
            Assert.DoesNotContain("Christmas", skin.materialRenderer.material.name);
        }
    }
}
