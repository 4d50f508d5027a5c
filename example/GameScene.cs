/*
 * Builds the match scene in code: root objects come from Make, their fields are wired either by
 * direct assignment or by name through Set, and prefabs, textures and materials are loaded from
 * Resources by path. BuildGame sets the order of creation: the loop and support managers, the
 * camera rig, two event systems, the gameplay managers, paint and fade, the UI canvas, the shop
 * manager and last the ship generator with its Spaceship. Finish runs only after every root
 * exists. The second event system is threaded through BuildUI into PauseUI and is deactivated only
 * after Finish. BuildUI registers each direct child of the canvas in Screens.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Es.InkPainter;
using EZCameraShake;
using Photon.Pun;
using SelvoVik.OutOfSpace.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Scene 1_Game: the match. The ship generator with its Spaceship (structure prefabs from
    /// Resources/Ship and the networked door, core, shaft, faucet and delivery prefabs), the
    /// managers the match scripts look up, the camera rig and the UIManager with its screens.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Creates every root of the match. Finish is called only after BuildShip, so it sees every
        /// root. The pause event system is switched off only after Finish.
        /// </summary>
        static void BuildGame()
        {
            // LoopManager first: SpawnManager.Awake looks it up among the active objects.
            var loop = Make<LoopManager>("LoopManager", null);
            // The PhotonView is added by hand and told to observe the LoopManager, so the loop's
            // state is what this view serializes. The loop also keeps the view in its photonView
            // field.
            var loopView = loop.gameObject.AddComponent<PhotonView>();
            loopView.ObservedComponents.Add(loop);
            loop.photonView = loopView;

            Make<Localization>("Localization", null);
            // Make creates the PhotonView first, and the AchievementsManager is added to that same
            // GameObject, so the manager and its view share one object.
            Make<PhotonView>("AchievementsManager", null).gameObject.AddComponent<AchievementsManager>();
            Make<InitializeInputSettings>("InitializeInputSettings", null);

            BuildCamera();

            // The match's event system stays on: the game opens dialogs outside the pause screen too.
            Make<EventSystem>("EventSystem", null).gameObject.AddComponent<StandaloneInputModule>();
            // A second event system, separate from the one above. It is passed to BuildUI and on
            // to PauseUI.eventSystemObject.
            var eventSystem = Make<EventSystem>("PauseEventSystem", null);
            eventSystem.gameObject.AddComponent<StandaloneInputModule>();

            // These four managers get no field values here, so they keep whatever defaults their
            // components carry.
            Make<RoomManager>("RoomManager", null);
            Make<ConstructionGrid>("ConstructionGrid", null);
            Make<ModuleManager>("ModuleManager", null);
            Make<PlayerStatsManager>("PlayerStatsManager", null);

            var spawn = Make<SpawnManager>("SpawnManager", null);
            // The alien prefab sits at the Resources root. Set writes the field by its name, as it
            // does for the other fields written through Set in this file.
            Set(spawn, "alienPrefab", Resources.Load<GameObject>("Enemy_AlienCockroach"));
            // Seconds between two roaches evolving into flyers after the first ten minutes (the
            // example value of SpawnManager's comment); each ten-minute slot takes 30 s off.
            spawn.transformOneAlienInterval = 120;

            // The PaintDirtManager joins the PhotonView that Make created, and GetComponent points
            // its photonView field at that view.
            var paint = Make<PhotonView>("PaintDirtManager", null).gameObject.AddComponent<PaintDirtManager>();
            paint.photonView = paint.GetComponent<PhotonView>();
            // Dirt brushes are white, cleaning brushes are black (Paint tells them apart by red < 1).
            paint.brushes = new Dictionary<DirtType, Brush>
            {
                { DirtType.Alien, new Brush(Resources.Load<Texture>("Textures/Brush_Alien"), 0.05f, Color.white) },
                { DirtType.Grenade, new Brush(Resources.Load<Texture>("Textures/Brush_Grenade"), 0.15f, Color.white) },
                { DirtType.GooBlue, new Brush(Resources.Load<Texture>("Textures/Brush_GooBlue"), 0.05f, Color.white) },
                { DirtType.Broom, new Brush(Resources.Load<Texture>("Textures/Brush_Broom"), 0.06f, Color.black) },
                { DirtType.Roomba, new Brush(Resources.Load<Texture>("Textures/Brush_Roomba"), 0.05f, Color.black) },
                { DirtType.Water, new Brush(Resources.Load<Texture>("Textures/Brush_Water"), 0.05f, Color.black) },
            };

            var fade = Make<ScreenFadeManager>("ScreenFadeManager", null);
            // The fade overlay is an Image child of the manager, and its GameObject is handed over
            // as ScreenFadeObject.
            var fadeImage = Make<Image>("ScreenFade", fade.transform);
            fadeImage.material = Resources.Load<Material>("Materials/ScreenFade");
            fade.ScreenFadeObject = fadeImage.gameObject;
            fade.fadeInFromStart = true;

            // The UI is built before the ShopManager because the shop finds its ShopUI under the
            // returned canvas. BuildUI receives the pause event system so it can pass it on to
            // PauseUI.
            var ui = BuildUI(eventSystem.gameObject);

            var shop = Make<PhotonView>("ShopManager", null).gameObject.AddComponent<ShopManager>();
            // Passing true makes GetComponentInChildren search inactive children as well, so the
            // ShopUI is found even if its screen is hidden.
            shop.shopUI = ui.GetComponentInChildren<ShopUI>(true);
            // Unity's serializer gives the scene object an empty sale list.
            shop.itemsInSale = new List<string>();

            // The ship is the last root created before Finish.
            BuildShip();

            Finish();
            // The pause screen's event system is switched on only while the game is paused.
            eventSystem.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the CameraManager root with the backdrop, the main camera, a Cinemachine target
        /// group and two virtual cameras, and stores each of them in the manager's fields.
        /// </summary>
        static void BuildCamera()
        {
            var cameras = Make<CameraManager>("CameraManager", null);
            // The backdrop behind the ship: sky, planet, atmosphere and debris, coloured at random.
            var background = Child("Background", cameras.transform);
            // The backdrop starts inactive, but its children are still created and wired under it,
            // and the manager keeps it in cameras.background.
            background.SetActive(false);
            background.AddComponent<MeshRenderer>();
            var backdrop = background.AddComponent<BackgroundColorManager>();
            backdrop.planetGO = Make<MeshRenderer>("Planet", background.transform).gameObject;
            backdrop.planetAtmosphereGO = Make<MeshRenderer>("Atmosphere", background.transform).gameObject;
            // The two debris systems fill the particles array. The cloud system is kept apart in
            // cloudParticle.
            backdrop.particles = new[] { Make<ParticleSystem>("Debris1", background.transform), Make<ParticleSystem>("Debris2", background.transform) };
            backdrop.cloudParticle = Make<ParticleSystem>("Clouds", background.transform);
            cameras.background = background;

            var camera = Make<Camera>("Main Camera", cameras.transform);
            // The MainCamera tag makes this camera the one Camera.main returns.
            camera.gameObject.tag = "MainCamera";
            camera.gameObject.AddComponent<CameraShaker>();
            // The scanner effect sits on the real camera next to the CameraShaker, and its
            // material is loaded from Resources.
            var scanner = camera.gameObject.AddComponent<ScannerEffectSystem>();
            scanner.EffectMaterial = Resources.Load<Material>("Materials/ScannerEffect");
            // The camera starts 30 units up and 20 units back from the origin, pitched 55 degrees
            // down.
            camera.transform.position = new Vector3(0f, 30f, -20f);
            camera.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
            cameras.camera = camera;

            cameras.targetGroup = Make<CinemachineTargetGroup>("TargetGroup", cameras.transform);
            var follow = Make<CinemachineVirtualCamera>("CM FollowGroup", cameras.transform);
            follow.Follow = cameras.targetGroup.transform;
            follow.gameObject.AddComponent<CinemachineFramingTransposer>();
            // Both virtual cameras copy the real camera's rotation, so switching between them
            // keeps the same viewing angle. Only the follow camera has a Follow target, the target
            // group, and a framing transposer.
            follow.transform.rotation = camera.transform.rotation;
            var overview = Make<CinemachineVirtualCamera>("CM Overview", cameras.transform);
            overview.transform.rotation = camera.transform.rotation;
            // virtualCamera holds only the follow camera. virtualCameras lists both, with follow
            // first and overview second.
            cameras.virtualCamera = follow;
            cameras.virtualCameras = new List<CinemachineVirtualCamera> { follow, overview };
        }

        // The generator on the root, the Spaceship under it (Spaceship.generator is its parent's).
        static void BuildShip()
        {
            // The generator is a root object. The Spaceship and the NavMeshSurface are both
            // attached to it below.
            var generator = Make<SpaceshipGenerator>("SpaceshipGenerator", null);
            // Room counts per ship size; all differ, since the tutorial is recognised by the MINI count.
            generator.numberOfRoomsMini = 3;
            generator.numberOfRoomsSmall = 7;
            generator.numberOfRoomsMedium = 11;
            generator.numberOfRoomsLarge = 13;
            // The five counts are 3, 7, 11, 13 and 17, so no two sizes share a count.
            generator.numberOfRoomsGiant = 17;
            // Sizes run from minRoomSize to maxRoomsize - 1, walls included (e.g. 6x5 holds 4x3 floor);
            // corridors are the one-cell strips left where a room overlaps others.
            generator.minRoomSize = 5;
            // With 5 and 9, a room is 5 to 8 cells a side, walls included. An 8-cell side holds 6
            // cells of floor and a 5-cell side holds 3.
            generator.maxRoomsize = 9;
            // The grid is radius * 10 cells a side.
            generator.radius = 10;
            generator.minOverlap = 0.1f;
            generator.maxOverlap = 0.5f;
            generator.maxRoomCells = 36;
            // A room without "shipSize" is the tutorial's: the main menu's Tutorial entry opens one.
            generator.sizeForDebugging = "MINI";
            // A fixed tutorial layout (three rooms) that the tutorial steps fit: its alien spot (114, 0, 110) lies on a floor cell amid the third room's floor.
            generator.tutorialSeed = 56;

            // The Spaceship sits beside a PhotonView on a child of the generator.
            // generator.spaceship is the downward link to it.
            var ship = Make<PhotonView>("Spaceship", generator.transform).gameObject.AddComponent<Spaceship>();
            generator.spaceship = ship;
            ship.loadingSteps = 15;

            // Doors come in two families, both covering single, double, tube and tube-double. The
            // door prefabs load from the Resources root and their floor pieces from Ship/.
            ship.prefabSingleDoor = Resources.Load<GameObject>("SpaceshipDoor_Single");
            ship.prefabDoubleDoor = Resources.Load<GameObject>("SpaceshipDoor_Double");
            ship.prefabTubeDoor = Resources.Load<GameObject>("SpaceshipDoor_Tube");
            ship.prefabTubeDoubleDoor = Resources.Load<GameObject>("SpaceshipDoor_TubeDouble");
            ship.prefabFloorSingleDoor = Resources.Load<GameObject>("Ship/DoorFloor_Single");
            ship.prefabFloorDoubleDoor = Resources.Load<GameObject>("Ship/DoorFloor_Double");
            ship.prefabFloorTubeDoor = Resources.Load<GameObject>("Ship/DoorFloor_Tube");
            ship.prefabFloorTubeDoubleDoor = Resources.Load<GameObject>("Ship/DoorFloor_TubeDouble");

            // The energy core, ventilation shaft and faucet load as Module_ prefabs. prefabShop
            // takes the Delivery prefab, and the outlet, wire and porch come from Ship/.
            ship.prefabGenerator = Resources.Load<GameObject>("Module_EnergyCore");
            ship.prefabOutlet = Resources.Load<GameObject>("Ship/PowerOutlet");
            ship.prefabOutletWire = Resources.Load<GameObject>("Ship/PowerWire");
            ship.prefabVentilationShaft = Resources.Load<GameObject>("Module_VentilationShaft");
            ship.prefabPorch = Resources.Load<GameObject>("Ship/Porch");
            ship.prefabShop = Resources.Load<GameObject>("Delivery");
            ship.prefabFaucet = Resources.Load<GameObject>("Module_Faucet");

            var decoration = Resources.Load<GameObject>("Ship/ExternalDecoration");
            // Only the lower hull has its own prefab. All six external wall, corner, antenna,
            // clothes and vent slots share the one decoration prefab.
            ship.prefabInferiorExternalSpaceship = Resources.Load<GameObject>("Ship/ExternalHull");
            ship.prefabExternalWall1 = decoration;
            ship.prefabExternalWall2 = decoration;
            ship.prefabExternalCorner = decoration;
            ship.prefabExternalAntenna = decoration;
            ship.prefabExternalClothes = decoration;
            ship.prefabExternalVent = decoration;

            ship.dirtCanvasFloorMaterial = Resources.Load<Material>("Materials/DirtCanvasFloor");
            ship.fogOfWarMaterial = Resources.Load<Material>("Materials/FogOfWar");
            // The PaintSet names the main, bump and parallax texture properties. Only the first of
            // its three flags is true, so only the main texture is painted.
            ship.paintData = new InkCanvas.PaintSet("_MainTex", "_BumpMap", "_ParallaxMap", true, false, false);
            // The only NavMeshSurface is added to the generator's object, not to the Spaceship.
            ship.navMeshes = new List<UnityEngine.AI.NavMeshSurface> { generator.gameObject.AddComponent<UnityEngine.AI.NavMeshSurface>() };
            // The porch list is set to an empty list rather than left unset.
            ship.porchInitialObjects = new List<InstantiateObject>();

            ship.styles = new List<RoomStyle>();
            // Enum.GetValues yields every defined RoomStyleType, so styles holds one entry per
            // value. A new type gets its style without any change to this loop.
            foreach (RoomStyleType type in Enum.GetValues(typeof(RoomStyleType)))
                ship.styles.Add(Style(type));
        }

        // One style per room type: the shared tile and wall pieces, two material variants each, and the drops.
        static RoomStyle Style(RoomStyleType type)
        {
            // Material paths are built from the type's name. For Kitchen the floor pair is
            // Materials/Floor_Kitchen_A and Floor_Kitchen_B, and the walls follow the same pattern
            // with Wall_.
            var style = new RoomStyle
            {
                type = type,
                prefabFloor = Resources.Load<GameObject>("Ship/Floor"),
                prefabWallInnerCorner = Resources.Load<GameObject>("Ship/WallInnerCorner"),
                prefabWallOuterCorner = Resources.Load<GameObject>("Ship/WallOuterCorner"),
                prefabWallMiddle = Resources.Load<GameObject>("Ship/WallMiddle"),
                prefabWallMiddle2 = Resources.Load<GameObject>("Ship/WallMiddle2"),
                floorMaterials = new List<Material> { Resources.Load<Material>("Materials/Floor_" + type + "_A"), Resources.Load<Material>("Materials/Floor_" + type + "_B") },
                wallMaterials = new List<Material> { Resources.Load<Material>("Materials/Wall_" + type + "_A"), Resources.Load<Material>("Materials/Wall_" + type + "_B") },
                preexistingObjects = new List<GameObject>(),
            };
            // Only the Kitchen style gets a preexisting object: one fruit, with objectAmount 1.
            // Every other style keeps an empty list and its default objectAmount.
            if (type == RoomStyleType.Kitchen)
            {
                style.objectAmount = 1;
                style.preexistingObjects.Add(Resources.Load<GameObject>("GrabObject_Fruit"));
            }
            return style;
        }

        // The canvas with its screens; GameOverUI comes before VictoryUI, which extends it.
        static UIManager BuildUI(GameObject eventSystem)
        {
            // Every screen is made as a direct child of this canvas object, which the registration
            // loop at the end depends on.
            var ui = Make<UIManager>("UIManager", null);
            ui.gameObject.AddComponent<Canvas>();
            var root = ui.transform;

            var tutorialUI = Make<TutorialUI>("TutorialUI", root);
            tutorialUI.loadingBar = Make<Image>("LoadingBar", tutorialUI.transform);

            var shipUI = Make<ShipUI>("ShipUI", root);
            shipUI.labelOn = Label("RoomsOn", shipUI.transform);
            shipUI.labelAll = Label("RoomsAll", shipUI.transform);

            var infoUI = Make<InfoUI>("InfoUI", root);
            infoUI.canvasGroup = Make<CanvasGroup>("Items", infoUI.transform);
            infoUI.prefabUIItem = Resources.Load<InfoUIItem>("UI/InfoUIItem");
            infoUI.timeToClose = 6f;

            // EndScreen takes a GameOverUI, so the VictoryUI passed next goes through the same
            // three-field setup with its own title.
            EndScreen(Make<GameOverUI>("GameOverUI", root), "Game Over");
            EndScreen(Make<VictoryUI>("VictoryUI", root), "Victory!");

            var achievementsUI = Make<AchievementsUpdateUI>("AchievementsUpdateUI", root);
            achievementsUI.uiItemPrefab = Resources.Load<GameObject>("UI/AchievementUIItem");
            achievementsUI.listParent = Make<Transform>("List", achievementsUI.transform);
            // Label returns a text component, and the achievements UI keeps that component's
            // GameObject.
            achievementsUI.pressStartLabel = Label("PressStart", achievementsUI.transform, "Press Start").gameObject;
            achievementsUI.initialPositionX = 0f;
            achievementsUI.offsetAmountPerUIItem = 400f;

            var debugUI = Make<DebugOverlayUI>("DebugOverlayUI", root);
            debugUI.labelText = Make<Text>("Label", debugUI.transform);
            // Key 0 shows or hides the debug overlay ("To hide this debug UI press 0").
            ui.gameObject.AddComponent<ActivateControllerOverlay>().controllerOverlayObject = debugUI.gameObject;

            BuildShopUI(Make<ShopUI>("ShopUI", root));

            var purchasesUI = Make<PurchasesUI>("PurchasesUI", root);
            purchasesUI.canvasGroup = Make<CanvasGroup>("Items", purchasesUI.transform);
            purchasesUI.UIItemPrefab = Resources.Load<GameObject>("UI/PurchaseUIItem");

            var currencyUI = Make<CurrencyUI>("CurrencyUI", root);
            currencyUI.playerCredits = Make<Text>("Credits", currencyUI.transform);
            currencyUI.labelFXPrefab = Resources.Load<TextMeshProUGUI>("UI/CreditsLabelFX");
            currencyUI.positiveColor = new Color(0.4f, 1f, 0.4f, 1f);
            // This negative colour is the same light red as the shop buttons' cannotBuyColor. The
            // positive colour is a light green.
            currencyUI.negativeColor = new Color(1f, 0.35f, 0.35f, 1f);

            // The pause event system's object passes through here unchanged to PauseUI.
            BuildPauseUI(Make<PauseUI>("PauseUI", root), eventSystem);

            var tutorialLevel = Make<TutorialLevel>("TutorialLevel", root);
            tutorialLevel.canvasGroup = tutorialLevel.gameObject.AddComponent<CanvasGroup>();
            tutorialLevel.characterImage = Make<Image>("Character", tutorialLevel.transform).transform;
            tutorialLevel.label = Label("Label", tutorialLevel.transform);
            // The two TMP sprite assets are created empty at run time.
            tutorialLevel.spriteAssets = new[] { ScriptableObject.CreateInstance<TMP_SpriteAsset>(), ScriptableObject.CreateInstance<TMP_SpriteAsset>() };

            // Iterating a Transform visits only its direct children, so each screen is added once
            // and their labels and buttons are not.
            foreach (Transform screen in root)
                Screens.Add(screen.gameObject);
            return ui;
        }

        /// <summary>
        /// Fills the three fields GameOverUI and VictoryUI share, by name. The title argument
        /// becomes the Title label's text.
        /// </summary>
        static void EndScreen(GameOverUI screen, string title)
        {
            Set(screen, "titleText", Label("Title", screen.transform, title));
            Set(screen, "continueText", Label("Continue", screen.transform, "Press any button to continue"));
            Set(screen, "background", Make<Image>("Background", screen.transform));
        }

        // Five item buttons (the middle one is the selection), the tabs row and the buyer's card.
        static void BuildShopUI(ShopUI shop)
        {
            var t = shop.transform;
            var itemName = Label("ItemName", t);
            // The name and description labels get LocalizedText, but the cost label does not.
            itemName.gameObject.AddComponent<LocalizedText>();
            var itemDescription = Label("ItemDescription", t);
            itemDescription.gameObject.AddComponent<LocalizedText>();
            Set(shop, "itemName", itemName);
            Set(shop, "itemDescription", itemDescription);
            Set(shop, "itemCost", Make<Text>("ItemCost", t));
            Set(shop, "itemTabButtonPrefab", Resources.Load<GameObject>("UI/ItemTabButton"));
            var tabs = Make<Transform>("Tabs", t);
            Set(shop, "itemTabsParent", tabs);
            // NextCategory is made a child of Tabs, so it sits among the tab buttons that are
            // created later from itemTabButtonPrefab.
            Set(shop, "nextCategoryTab", Make<Transform>("NextCategory", tabs));
            var buttons = new List<ItemButton>();
            var items = Make<Transform>("Items", t);
            // Makes five buttons, Item0 to Item4. With the middle one as the selection, that is
            // Item2.
            for (int i = 0; i < 5; i++)
            {
                var button = Make<ItemButton>("Item" + i, items);
                Set(button, "highlight", Child("Highlight", button.transform));
                Set(button, "icon", Make<Image>("Icon", button.transform));
                Set(button, "costLabel", Make<Text>("Cost", button.transform));
                Set(button, "saleTag", Child("SaleTag", button.transform));
                Set(button, "canBuyColor", Color.white);
                // This is the same light red that CurrencyUI uses for negativeColor.
                Set(button, "cannotBuyColor", new Color(1f, 0.35f, 0.35f, 1f));
                buttons.Add(button);
            }
            // itemButtons receives the buttons in creation order, Item0 first.
            Set(shop, "itemButtons", buttons);
            shop.changeSkinButton = Child("ChangeSkin", t);
            shop.colorBackgrounds = new[] { Make<Image>("ColorBackground", t) };
            shop.characterImage = Make<Image>("Character", t);
            // There are four colours, one for each of the four player slots made in player select.
            shop.playerColors = new[] { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.5f, 0.9f), new Color(0.3f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f) };
            shop.playerText = Label("Player", t);
            // headIcons is an empty array, not null.
            shop.headIcons = new Sprite[0];
        }

        // The first child button (Resume) takes the focus when the screen opens.
        static void BuildPauseUI(PauseUI pause, GameObject eventSystem)
        {
            var t = pause.transform;
            // Resume is made first, so it is the first child, and it also becomes defaultButton.
            var resume = MakeButton("Resume", t, pause.Resume);
            pause.restartBtn = MakeButton("Restart", t, pause.RestartLevel).gameObject;
            MakeButton("Settings", t, pause.OpenSettings);
            pause.bugReportButton = MakeButton("BugReport", t, pause.OpenBugReport);
            MakeButton("ExitToMainMenu", t, pause.ExitToMainMenu);
            MakeButton("ExitGame", t, pause.ExitApplication);
            pause.defaultButton = resume;
            // This is the PauseEventSystem from BuildGame, which BuildGame deactivates after
            // Finish.
            pause.eventSystemObject = eventSystem;
            pause.challengesObject = Child("Challenges", t);
            // The challenge title and text labels are children of the Challenges object, so hiding
            // that object hides both.
            pause.challengeBalloonTitle = Label("ChallengeTitle", pause.challengesObject.transform);
            pause.challengeBalloonText = Label("ChallengeText", pause.challengesObject.transform);
        }
    }
}
