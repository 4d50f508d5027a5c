// Scene 0_MainMenu. A normal start (title screen -> player select -> offline match) with piped input:
//
//   click Start              StartScreenManager.StartGame: the main menu hides, PlayerSelect shows and the
//                            controlling player (Rewired player 0, the keyboard owner) joins at once
//   press 1 Submit           any button of pad 1 joins a second local player (LookForLocalPlayers; up to 4);
//                            "press 1 Cancel" makes it leave again
//   click StartMatch         PlayerSelectUI.StartMatch -> NetworkConnect.Connect(false): offline room, every
//                            local player is set ready; 1 s later the countdown starts (8 s; at 2 s left the
//                            warp plays, the room gets "seed"/"shipSize" and PhotonNetwork.LoadLevel("1_Game"))
//   wait 12                  (about 10 s of game time until the level loads)
//   status
//   quit
//
// Other buttons: Tutorial, Compendium, Community, Settings, Quit (main menu); Back, ShipSize arrows ("ShipSizeArrowLeft",
// "ShipSizeArrowRight"), WeeklyChallenge (shown once the WeeklyChallenge award is owned), StartMatchmaking,
// CancelMatchmaking, GoOffline, MakePrivate, MakePublic, InviteFriends, CancelCountdown (player select);
// FriendsBack (friend list); CompendiumBack, ShowCredits (compendium); CommunityBack, PatchNotes, LiveStreaming,
// Discord (community).
using System.Collections.Generic;
using Photon.Pun;
using Rewired.ComponentControls.Effects;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // Head groups of the player-select models, as MultiplayerManager.GetRandomHead names them.
        static readonly string[] HeadNames =
        {
            "BeaverGroup", "BirdGroup", "ChihuauaGroup", "WhaleGroup", "Head_Slug", "BucketGroup", "FoxGroup", "SharkGroup", "SlothGroup"
        };

        /// <summary>
        /// Creates the main menu's roots and its screens, wires the menu buttons to their handlers
        /// and registers the screens in Screens. Player select, credits, compendium and community
        /// are all built, then set inactive until a button shows them.
        /// </summary>
        static void BuildMainMenu()
        {
            // Roots are activated in this order by Finish(): the managers that others look up come first.
            var camera = Make<Camera>("Main Camera", null);
            // The MainCamera tag makes this camera the one Camera.main returns.
            camera.gameObject.tag = "MainCamera";

            var eventSystem = Make<EventSystem>("EventSystem", null);
            // The Rewired input module is kept in a variable because MainMenu.rewiredInputModule
            // receives it below.
            var inputModule = eventSystem.gameObject.AddComponent<RewiredStandaloneInputModule>();

            Make<Localization>("Localization", null);
            var achievements = Make<AchievementsManager>("AchievementsManager", null);
            // The AchievementsManager is made first and the PhotonView is added to it, the reverse
            // of the match scene's order. Either way both end up on one object.
            achievements.gameObject.AddComponent<PhotonView>();
            Make<ChallengeManager>("ChallengeManager", null);
            Make<FriendInviteListener>("FriendInviteListener", null);
            Make<InitializeInputSettings>("InitializeInputSettings", null);
            Make<NetworkConnect>("NetworkConnect", null);
            Make<MultiplayerManager>("MultiplayerManager", null);

            var fade = Make<ScreenFadeManager>("ScreenFadeManager", null);
            var fadeImage = Make<Image>("ScreenFade", fade.transform);
            fadeImage.material = new Material() { name = "MAT_ScreenFade" };
            fade.ScreenFadeObject = fadeImage.gameObject;
            fade.fadeInFromStart = true;

            // The backdrop here is a root of its own rather than a child of a camera manager.
            BuildBackdrop();

            // The start screen: main menu canvas, player select and the screens the menu opens.
            var start = Make<StartScreenManager>("StartScreenManager", null);
            start.videoController = Make<VideoController>("VideoController", start.transform);
            // The canvas holds only MainMenu and GameCredits. Player select, compendium and
            // community hang off the StartScreenManager beside it.
            var canvas = Make<Canvas>("MainMenuCanvas", start.transform).transform;

            var mainMenu = Make<MainMenu>("MainMenu", canvas);
            mainMenu.rewiredInputModule = inputModule;
            start.mainMenuUI = mainMenu.gameObject;

            var credits = Make<CreditsUI>("GameCredits", canvas);
            credits.scrollable = Make<RectTransform>("Scrollable", credits.transform);
            Label("Title", credits.scrollable, "Credits");
            // Credits start hidden, and MainMenu reaches them through gameCreditsUI.
            credits.gameObject.SetActive(false);
            mainMenu.gameCreditsUI = credits.gameObject;

            // The screen is handed to start.playerSelectUI before it is hidden.
            var playerSelect = BuildPlayerSelect(start.transform);
            start.playerSelectUI = playerSelect;
            playerSelect.gameObject.SetActive(false);

            var compendium = BuildCompendium(start.transform);
            var community = BuildCommunity(start.transform);

            // Start calls StartScreenManager.StartGame directly. The other buttons run lambdas
            // built here, which close over the local screens.
            MenuButton("Start", mainMenu.transform, start.StartGame);
            // The tutorial is an offline room without "shipSize", so 1_Game's generator makes its MINI ship;
            // the first player to press a button there joins (MultiplayerManager.LookForLocalPlayers).
            MenuButton("Tutorial", mainMenu.transform, () =>
            {
                // Connect(false) runs before LoadLevel, so the room is offline before the level is
                // requested.
                NetworkConnect.instance.Connect(false);
                PhotonNetwork.LoadLevel(Game);
            });
            MenuButton("Compendium", mainMenu.transform, () =>
            {
                // Hiding the canvas removes the main menu. The compendium stays visible because it
                // is not under the canvas.
                canvas.gameObject.SetActive(false);
                compendium.SetActive(true);
            });
            // Community opens over the menu without hiding the canvas. Its own Back button only
            // deactivates it again.
            MenuButton("Community", mainMenu.transform, () => community.SetActive(true));
            MenuButton("Settings", mainMenu.transform, () =>
            {
                // SettingsUI.Close turns the start screen back on and destroys the canvas.
                start.gameObject.SetActive(false);
                // Each click instantiates a new copy of the SettingsCanvas prefab and adds that
                // copy to Screens.
                var settings = Object.Instantiate(Resources.Load<GameObject>("UI/SettingsCanvas"));
                settings.SetActive(true);
                Screens.Add(settings);
            });
            // Application.Quit is passed directly as the click handler.
            MenuButton("Quit", mainMenu.transform, Application.Quit);

            // The friend invite window and the loading UI sit inside player select, but they are
            // registered as screens of their own.
            Screens.Add(mainMenu.gameObject);
            Screens.Add(playerSelect.gameObject);
            Screens.Add(playerSelect.friendInviteWindow.gameObject);
            Screens.Add(playerSelect.loadingUI.gameObject);
            Screens.Add(compendium);
            Screens.Add(credits.gameObject);
            Screens.Add(community);
        }

        /// <summary>The random space backdrop: background, planet, atmosphere, debris and clouds.</summary>
        static void BuildBackdrop()
        {
            // Builds the backdrop as a root, with the planet and atmosphere renderers, three
            // debris systems and a cloud system, all wired into the BackgroundColorManager.
            var bg = Make<BackgroundColorManager>("Background", null);
            bg.gameObject.AddComponent<MeshRenderer>();
            bg.planetGO = Make<MeshRenderer>("Planet", bg.transform).gameObject;
            bg.planetAtmosphereGO = Make<MeshRenderer>("PlanetAtmosphere", bg.transform).gameObject;
            var debris = new List<ParticleSystem>();
            foreach (string name in new[] { "Debri", "Debri2", "DebriShinny" })
            {
                var ps = Make<ParticleSystem>(name, bg.transform);
                ps.gameObject.AddComponent<ParticleSystemRenderer>();
                debris.Add(ps);
            }
            // particles follows the name order of the loop: Debri, Debri2, DebriShinny.
            bg.particles = debris.ToArray();
            bg.cloudParticle = Make<ParticleSystem>("Clouds", bg.transform);
        }

        /// <summary>
        /// Builds the player select screen: four player slots, the ship size carousel, the weekly
        /// challenge controls, the row of text buttons, the friend invite window and the loading
        /// screen. Each piece is stored in a PlayerSelectUI field, and the screen is returned.
        /// </summary>
        static PlayerSelectUI BuildPlayerSelect(Transform parent)
        {
            var ui = Make<PlayerSelectUI>("PlayerSelect", parent);
            var t = ui.transform;

            ui.continueText = Label("ContinueText", t);
            ui.offlineModeText = Label("OfflineModeText", t);
            ui.notificationText = Label("NotificationText", t);
            ui.notificationImage = Make<Image>("NotificationImage", t).rectTransform;
            ui.regionText = Label("RegionText", t);
            // PlayersInfo is the parent of the four Player slots made below.
            ui.playersInfo = Child("PlayersInfo", t);

            // The warp scenery behind the players.
            var vfx = Make<CharacterSelectionVFXManager>("Scenario", t);
            vfx.warpTubeAnim = Make<Animator>("WarpTube", vfx.transform);
            vfx.camAnim = Make<Animator>("Camera", vfx.transform);
            vfx.FTLAnim = Make<Animator>("Ship", vfx.transform);
            vfx.screenFadeAnim = Make<Animator>("ScreenFade", vfx.transform);
            vfx.cloudsParticle = Make<ParticleSystem>("Clouds", vfx.transform);
            vfx.starsParticle = Make<ParticleSystem>("Stars", vfx.transform);
            vfx.starShineParticle = Make<ParticleSystem>("StarShine", vfx.transform);
            vfx.rotateAroundAxis = new[] { Make<RotateAroundAxis>("Planet", vfx.transform) };
            ui.scenarioVFXManager = vfx;

            // Four player slots, each with its model, heads, labels and ready/host marks.
            ui.playerMaterials = new List<Material>();
            // i runs from 0 to 3 while the slots are named Player1 to Player4. Materials
            // MAT_Player1 to MAT_Player4 are added in the same order, so playerMaterials[i] and
            // playerUIs[i] both belong to slot i + 1.
            for (int i = 0; i < 4; i++)
            {
                ui.playerMaterials.Add(new Material() { name = "MAT_Player" + (i + 1) });
                var slot = Child("Player" + (i + 1), ui.playersInfo.transform);
                var model = Child("PlayerModel", slot.transform);
                var body = Make<SkinnedMeshRenderer>("Body", model.transform);
                var heads = Child("Heads", model.transform);
                Child("Character", heads.transform);
                // Every head group in HeadNames is created inactive under Heads. The Character
                // child beside them is left active.
                foreach (string head in HeadNames)
                    Child(head, heads.transform).SetActive(false);
                // The player model starts hidden, and so does the Kick button below.
                model.SetActive(false);
                var kick = MakeButton("Kick" + (i + 1), slot.transform, null);
                // i is copied into index so that each listener keeps its own slot number.
                // Capturing the loop variable directly would make all four buttons call
                // KickPlayer(4).
                int index = i;
                kick.onClick.AddListener(() => ui.KickPlayer(index));
                Label("Label", kick.transform, "Kick");
                kick.gameObject.SetActive(false);
                // Gathers the slot's objects into one PlayertUI. headsParent is set by name
                // through Set after construction, and the entry is appended to playerUIs in slot
                // order.
                var playerUI = new PlayerSelectUI.PlayertUI
                {
                    playerSelectUI = slot,
                    confirmLabel = Label("ConfirmLabel", slot.transform),
                    leftArrow = Child("LeftArrow", slot.transform),
                    rightArrow = Child("RightArrow", slot.transform),
                    kickIcon = kick.gameObject,
                    readyImage = Make<Image>("Ready", slot.transform),
                    managerImage = Make<Image>("Host", slot.transform),
                    playerModel = model,
                    playerRenderers = new List<Renderer> { body }
                };
                Set(playerUI, "headsParent", heads.transform);
                // The ready and host marks start hidden.
                playerUI.readyImage.gameObject.SetActive(false);
                playerUI.managerImage.gameObject.SetActive(false);
                ui.playerUIs.Add(playerUI);
            }

            // Ship size button with its carousel.
            var shipSize = MakeButton("ShipSize", t, null);
            Label("Label", shipSize.transform, "Ship size");
            var carousel = Make<CarouselUI>("[CTN] Carousel", shipSize.transform);
            carousel.label = Label("Value", carousel.transform);
            carousel.arrowLeft = MakeButton("ShipSizeArrowLeft", carousel.transform, carousel.OnClickArrowLeft);
            carousel.arrowRight = MakeButton("ShipSizeArrowRight", carousel.transform, carousel.OnClickArrowRight);
            // The carousel lists only SMALL, although the generator has room counts for five ship
            // sizes.
            carousel.values = new List<string> { "SMALL" };
            ui.buttonShipSize = shipSize.gameObject;
            ui.shipSizeCarousel = carousel;

            // Weekly challenge button, its toggle and the explanation balloon.
            var challenge = MakeButton("WeeklyChallenge", t, ui.ToggleWeeklyChallenge);
            Label("Label", challenge.transform, "Weekly challenge");
            ui.challengeToggle = Make<Toggle>("ChallengeToggle", challenge.transform);
            ui.buttonWeeklyChallenge = challenge.gameObject;
            ui.challengeBalloon = Child("ChallengeBalloon", t);
            ui.challengeBaloonTitle = Label("Title", ui.challengeBalloon.transform);
            ui.challengeBaloonText = Label("Text", ui.challengeBalloon.transform);
            ui.challengeButtonHighlightColor = new Color(1f, 0.8f, 0.2f, 1f);
            ui.challengeButtonBGColor = new Color(0.9f, 0.6f, 0.1f, 1f);
            ui.originalButtonColor = Color.white;

            // TextButton returns the button's GameObject, so these fields hold objects, not Button
            // components.
            ui.buttonStartMatchmaking = TextButton("StartMatchmaking", t, ui.StartMatchmaking);
            ui.buttonCancelMatchmaking = TextButton("CancelMatchmaking", t, ui.CancelMatchmaking);
            ui.buttonGoOffline = TextButton("GoOffline", t, ui.MakeOffline);
            ui.buttonMakePrivate = TextButton("MakePrivate", t, ui.MakePrivate);
            ui.buttonMakePublic = TextButton("MakePublic", t, ui.MakePublic);
            ui.buttonInviteFriends = TextButton("InviteFriends", t, ui.InviteFriend);
            ui.buttonStartMatch = TextButton("StartMatch", t, ui.StartMatch);
            // StartMatch is the only one of these buttons that also gets an Image.
            ui.buttonStartMatch.AddComponent<Image>();
            // The confirm button's icon, which follows the last used device.
            var glyph = Make<Image>("StartMatchGlyph", ui.buttonStartMatch.transform).gameObject.AddComponent<ControllerGlyph>();
            // The glyph shows the Submit action, and its key text lands in a Key label under it.
            glyph.actionName = "Submit";
            glyph.controllerToUse = ControllerGlyph.ControllerToUse.LastUsed;
            glyph.keyboardKeyText = Label("Key", glyph.transform);
            ui.buttonBackToMenu = TextButton("Back", t, ui.BackToMainMenuButton);
            ui.buttonBackToSelection = TextButton("BackToSelection", t, ui.CloseFriendList);
            // BackToSelection starts hidden. Both it and FriendsBack call CloseFriendList.
            ui.buttonBackToSelection.SetActive(false);
            ui.buttonCancelCountdown = TextButton("CancelCountdown", t, ui.CancelCountdown);

            // Friend list window (empty without Steam).
            var friends = Make<FriendInviteUI>("FriendInvite", t);
            friends.playerSelectUI = ui;
            friends.friendsContainerParent = Child("Friends", friends.transform);
            friends.friendPageCountText = Label("PageCount", friends.transform);
            friends.friendPagePreviousButton = TextButton("FriendsPrevious", friends.transform, friends.OnPreviousFriendTab);
            friends.friendPageNextButton = TextButton("FriendsNext", friends.transform, friends.OnNextFriendTab);
            friends.noFriendsText = Label("NoFriends", friends.transform, "No friends online").gameObject;
            TextButton("FriendsBack", friends.transform, ui.CloseFriendList);
            // Friend entries are copied from a template that sits under the inactive template
            // holder.
            friends.friendButtonPrefab = FriendButtonTemplate();
            friends.gameObject.SetActive(false);
            ui.friendInviteWindow = friends;

            // Loading screen shown while the level loads.
            var loading = Make<LoadingUI>("Loading", t);
            // The loading screen's two text fields and its scene name are set by name through Set.
            Set(loading, "titleText", Make<Text>("Title", loading.transform));
            Set(loading, "continueText", Make<Text>("ContinueText", loading.transform));
            Set(loading, "sceneName", "1_Game");
            loading.gameObject.SetActive(false);
            ui.loadingUI = loading;

            return ui;
        }

        /// <summary>
        /// Builds the compendium from the achievement item template and a bullet template.
        /// offsetAmountPerUIItem is -600, negative where the match's achievement list uses 400.
        /// </summary>
        static GameObject BuildCompendium(Transform parent)
        {
            var compendium = Make<CompendiumUI>("Compendium", parent);
            compendium.listParent = Make<RectTransform>("List", compendium.transform);
            compendium.bulletParent = Make<RectTransform>("Bullets", compendium.transform);
            compendium.initialPositionX = 0f;
            compendium.offsetAmountPerUIItem = -600f;
            compendium.uiItemPrefab = AchievementItemTemplate();
            // The bullet template is a Button with an Image, kept under the inactive holder like
            // the other templates.
            var bullet = Template<Button>("Bullet");
            bullet.gameObject.AddComponent<Image>();
            compendium.uiBulletPointPrefab = bullet.gameObject;
            compendium.creditsButton = TextButton("ShowCredits", compendium.transform, compendium.ShowCredits);
            TextButton("CompendiumBack", compendium.transform, compendium.CloseWindow);
            compendium.gameObject.SetActive(false);
            return compendium.gameObject;
        }

        /// <summary>
        /// Builds the community window: a patch-notes panel with three labels, version and live
        /// status labels, and four buttons. The window starts inactive.
        /// </summary>
        static GameObject BuildCommunity(Transform parent)
        {
            var community = Make<CommunityUI>("CommunityWindow", parent);
            var t = community.transform;
            community.patchNotesUI = Child("PatchNotes", t);
            community.updateTitle = Label("UpdateTitle", community.patchNotesUI.transform);
            community.updateText = Label("UpdateText", community.patchNotesUI.transform);
            community.updateNext = Label("UpdateNext", community.patchNotesUI.transform);
            community.versionText = Label("Version", t);
            community.liveStatusText = Label("LiveStatus", t);
            // No address outside this machine: news and stream status point at a local port (nothing answers by default).
            community.updatesUrl = "http://127.0.0.1:9/";
            community.streamStatusUrl = "http://127.0.0.1:9/stream";
            TextButton("PatchNotes", t, community.OpenPatchNotes);
            TextButton("LiveStreaming", t, community.OpenLiveStreaming);
            TextButton("Discord", t, community.OpenDiscordServer);
            // The Back button only deactivates the window; nothing else is torn down.
            TextButton("CommunityBack", t, () => community.gameObject.SetActive(false));
            community.gameObject.SetActive(false);
            return community.gameObject;
        }

        /// <summary>A button with a text label child, as the menu buttons are.</summary>
        static GameObject TextButton(string name, Transform parent, UnityEngine.Events.UnityAction action)
        {
            var button = MakeButton(name, parent, action);
            Label("Label", button.transform, name);
            return button.gameObject;
        }

        /// <summary>A main menu button whose label shows the text of "UI-MainMenu-" + name in the chosen language.</summary>
        static void MenuButton(string name, Transform parent, UnityEngine.Events.UnityAction action)
        {
            // The label first gets the name as its text and then a LocalizedText key. For Quit the
            // key is UI-MainMenu-Quit.
            var label = Label("Label", MakeButton(name, parent, action).transform, name);
            label.GetComponent<LocalizedText>().key = "UI-MainMenu-" + name;
        }

        // Prefab-like templates: kept under an inactive holder, so only their copies come alive.
        static Transform templates;

        /// <summary>
        /// Creates the holder on the first call and reuses it afterwards. The holder is made
        /// inactive before any template is parented to it, so no template's components wake up;
        /// only their copies do.
        /// </summary>
        static T Template<T>(string name) where T : Component
        {
            if (templates == null)
            {
                // The holder is a root GameObject of its own, outside every screen.
                var holder = new GameObject("[Templates]");
                holder.SetActive(false);
                templates = holder.transform;
            }
            return Make<T>(name, templates);
        }

        /// <summary>
        /// Builds the compendium item template. The progression label and bar sit under
        /// Progression, and the award frame image sits under AwardFrame, so hiding either parent
        /// hides its contents.
        /// </summary>
        static GameObject AchievementItemTemplate()
        {
            var item = Template<AchievementUIItem>("AchievementUIItem");
            var t = item.transform;
            item.gameObject.AddComponent<CanvasGroup>();
            item.title = Label("Title", t);
            item.description = Label("Description", t);
            item.icon = Make<Image>("Icon", t);
            item.progressionGO = Child("Progression", t);
            item.progressionLabel = Label("ProgressionLabel", item.progressionGO.transform);
            item.progressionBar = Make<Image>("ProgressionBar", item.progressionGO.transform);
            item.award = Make<Image>("Award", t);
            item.lockedImage = Child("Locked", t);
            item.awardFrame = Child("AwardFrame", t);
            item.awardFrameImage = Make<Image>("AwardFrameImage", item.awardFrame.transform);
            item.awardTitle = Label("AwardTitle", t);
            item.awardDescription = Label("AwardDescription", t);
            return item.gameObject;
        }

        static GameObject FriendButtonTemplate()
        {
            var friend = Template<FriendButton>("FriendButton");
            // The Button is added to the FriendButton's own object and stored in its button field.
            friend.button = friend.gameObject.AddComponent<Button>();
            friend.friendName = Label("Name", friend.transform);
            friend.friendState = Label("State", friend.transform);
            friend.friendAvatarImage = Make<Image>("Avatar", friend.transform);
            return friend.gameObject;
        }
    }
}
