/*
 * Runs a step-by-step tutorial driven by polling. OnEnable fills remainingObjectives, queues the
 * step methods and runs the first one. Each step shows a localized line with a typewriter effect,
 * places ping effects, and adds its objective to waitingFor. A step returns early if its objective
 * is already met. Every frame, Update checks game state and strikes met objectives from
 * remainingObjectives. Once nothing in waitingFor is still outstanding, Update destroys the pings
 * and dequeues the next step. Button placeholders in the text are swapped for key names or
 * joystick glyph sprites depending on the last controller used.
 */
using Photon.Pun;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialLevel : MonoBehaviour
{
    #region Enum
    /// <summary>
    /// Objectives tested by Update. The first three have fixed values 0 to 2 and the rest follow in
    /// order. FillBucket is kept out of remainingObjectives because OnEnable marks it recurrent.
    /// </summary>
    private enum TutorialObjectives
    {
        PlayerEnter = 0,
        OpenDoor = 1,
        FirstRoomPower = 2,
        ConstructRecycler,
        CleanDoor,
        CleanRoom,
        SecondRoomPower,
        Deconstruct,

        ConstructGarden,
        Eat,

        CleanLastDoor,
        HitAlien,
        Recycle,
        CleanLastRoom,
        Rest,

        OpenShop,
        Buy,
        Delivery,
        Win,

        FillBucket
    }
    #endregion

    public CanvasGroup canvasGroup;
    public Transform characterImage;
    public TextMeshProUGUI label;
    /// <summary>
    /// Handle of the running typewriter coroutine, so AnimateText can stop it before starting the
    /// next line; MomCall assigns it directly since nothing is typing yet.
    /// </summary>
    private Coroutine textCoroutine;

    /// <summary>
    /// Pings placed by the current step. Update re-enables any that switched themselves off, and
    /// ClearPings destroys them all when the step completes.
    /// </summary>
    private List<GameObject> activePings = new List<GameObject>();

    /// <summary>
    /// Candidate glyph sprite sheets; RefreshSpriteAssets picks the one whose name equals the glyph
    /// prefix of the current joystick.
    /// </summary>
    public TMP_SpriteAsset[] spriteAssets;

    /// <summary>
    /// Placeholder tokens mapped to sprite tags. The starting indices are replaced by
    /// SetMappedSprites with indices read from the bound glyph names.
    /// </summary>
    public Dictionary<string,string> subs = new Dictionary<string, string>
    {
        {"(A)","<sprite=5>" },
        {"(B)","<sprite=7>" },
        {"(X)","<sprite=4>" },
        {"(Y)","<sprite=6>" },
    };

    /// <summary>
    /// Handles to the loops started in PowerOn that zero every player's fatigue and hunger once a
    /// second. The hunger loop is stopped in ConstructGarden; both end when CloseTutorial stops all
    /// coroutines.
    /// </summary>
    private Coroutine updateFatigue;
    private Coroutine updateHunger;

    private InitializeInputSettings inputSettings;

    /// <summary>
    /// Last controller reported by the input settings, refreshed about once a second; it decides
    /// between key names and glyph sprites in the text.
    /// </summary>
    private Rewired.Controller controller;

    /// <summary>
    /// Modules found by scene search at different times: faucet in OnEnable, recycler when
    /// UseBucket runs, couch by Update until one is found.
    /// </summary>
    private ModuleFaucet faucet;
    private ModuleRecycler recycler;
    private ModuleCouch couch;
    /// <summary>
    /// Scene object spawned in OnEnable; HitAlien waits for its stunned state and Recycle pings it.
    /// </summary>
    private GameObject alien;
    /// <summary>
    /// Id of the ringing loop started in MomCall and stopped when OpenDoor runs.
    /// </summary>
    private int phoneLoop;

    /// <summary>
    /// Ordered steps. Each is dequeued and invoked once, the first by AddAllTutorialSteps and the
    /// rest by Update.
    /// </summary>
    private Queue<Action> steps = new Queue<Action>();

    /// <summary>
    /// Objectives not yet met. Update removes entries as their conditions become true and never
    /// re-adds them, so an objective met early makes its step skip itself.
    /// </summary>
    [SerializeField]
    private List<TutorialObjectives> remainingObjectives = new List<TutorialObjectives>();
    /// <summary>
    /// Objectives that may be requested again and again, so they never enter remainingObjectives;
    /// holds only FillBucket.
    /// </summary>
    private List<TutorialObjectives> recurrent = new List<TutorialObjectives>();
    /// <summary>
    /// Objectives the current step waits on. FillBucket is added and removed here on its own, but
    /// since it is never in remainingObjectives it never holds the narration back.
    /// </summary>
    private List<TutorialObjectives> waitingFor = new List<TutorialObjectives>();

    /// <summary>
    /// Id of the voice loop played while text types out. It is stopped when typing finishes, is
    /// interrupted, or the component is destroyed.
    /// </summary>
    private int talkLoop;

    /// <summary>
    /// Switches off the spawn manager object and challenges, spawns the alien and keeps it still,
    /// builds the objective list, then runs the first step.
    /// </summary>
    private void OnEnable()
    {
        inputSettings = FindObjectOfType<InitializeInputSettings>();
        SpawnManager.Instance.gameObject.SetActive(false);
        RefreshSpriteAssets(false);
        ChallengeManager.Instance.ActivateChallenges(false);
        // Spawned through Photon as a scene object at a fixed point rather than as a player-owned
        // object.
        alien = PhotonNetwork.InstantiateSceneObject("Enemy_AlienCockroach", new Vector3(114, 0, 110), Quaternion.identity, 0, null);
        StartCoroutine(DumbAlien(alien.GetComponent<EnemyAI>()));
        // Marked recurrent before the loop below, so FillBucket is the one value left out of
        // remainingObjectives.
        recurrent.Add(TutorialObjectives.FillBucket);
        // Adds every other objective. Order does not matter, since every check uses Contains or
        // Remove.
        foreach (var item in Enum.GetValues(typeof(TutorialObjectives)))
        {
            if (!recurrent.Contains((TutorialObjectives)item))
            {
                remainingObjectives.Add((TutorialObjectives)item);
            }
        }
        AddAllTutorialSteps();
        LeanTween.alphaCanvas(canvasGroup, 1, 1);
        canvasGroup.alpha = 0;
        faucet = FindObjectOfType<ModuleFaucet>();
    }
    /// <summary>
    /// First step: starts the ringing tween and phone loop, shows text 1 and waits only for a
    /// player to enter.
    /// </summary>
    private void MomCall()
    {
        // The looping punch rotation runs until OpenDoor cancels all tweens on the image.
        LeanTween.rotateZ(characterImage.gameObject, 30, 0.8f).setEasePunch().setLoopPingPong();
        textCoroutine = StartCoroutine(AnimateNextText(1));
        characterImage.localRotation = Quaternion.identity;
        waitingFor.Add(TutorialObjectives.PlayerEnter);
        phoneLoop = AudioManager.PlayLoop("event:/02_UI/05_Tutorial/phone_ring");
    }

    /// <summary>
    /// Queues the steps in play order, then runs the first. CloseTutorial must stay last: it
    /// disables the object so Update stops before it could call Dequeue on an empty queue, which
    /// throws.
    /// </summary>
    private void AddAllTutorialSteps()
    {
        steps.Enqueue(MomCall);
        steps.Enqueue(OpenDoor);
        steps.Enqueue(PowerOn);
        steps.Enqueue(ConstructRecycler);
        steps.Enqueue(UseBucket);
        steps.Enqueue(UseBroom);
        steps.Enqueue(SecondBattery);
        steps.Enqueue(Deconstruct);
        steps.Enqueue(ConstructGarden);
        steps.Enqueue(Eat);
        steps.Enqueue(CleanLastDoor);
        steps.Enqueue(HitAlien);
        steps.Enqueue(Recycle);
        steps.Enqueue(CleanLastRoom);
        steps.Enqueue(Rest);
        steps.Enqueue(OpenShop);
        steps.Enqueue(BuyBattery);
        steps.Enqueue(Delivery);
        steps.Enqueue(Win);
        steps.Enqueue(CloseTutorial);

        steps.Dequeue()();
    }

    #region ControllerSwapping

    /// <summary>
    /// Syncs glyphs with the last used controller. On the per-second refresh (alreadyDrawn true), a
    /// non-joystick controller exits early and subs is left alone. Otherwise a joystick gets the
    /// sprite sheet matched through its hardware GUID, and SetMappedSprites then runs.
    /// </summary>
    private void RefreshSpriteAssets(bool alreadyDrawn = true)
    {
        controller = inputSettings.lastController;
        if (controller.type != ControllerType.Joystick && alreadyDrawn) return;
        if (controller.type == ControllerType.Joystick)
        {
            string glyphName = String.Empty;
            // Finds the glyph table row whose GUID column equals this joystick's hardware type
            // GUID; the cast holds because the type was checked as Joystick.
            var glyphRow = inputSettings.glyphsData.Find(d => d["GUID"] == (inputSettings.lastController as Joystick).hardwareTypeGuid.ToString());
            if (glyphRow != null)
            {
                // The text before the first underscore names the sprite asset, e.g. a Glyph of
                // "Name_Rest" gives "Name".
                var glyphParts = glyphRow["Glyph"].Split('_');
                glyphName = glyphParts[0];
            }

            // With no matching row or asset, spriteAsset stays null and null is assigned to every
            // label.
            TMP_SpriteAsset spriteAsset = null;
            foreach (var item in spriteAssets)
            {
                if (item.name == glyphName)
                {
                    spriteAsset = item;
                    break;
                }
            }
            // Applies to every TextMeshPro label under this object, not only the main label.
            foreach (var text in GetComponentsInChildren<TextMeshProUGUI>())
            {
                text.spriteAsset = spriteAsset;
            }
        }
        SetMappedSprites();
    }

    /// <summary>
    /// Seconds until the next controller refresh; Update counts it down and resets it to 1.
    /// </summary>
    private float timer = 1;
    /// <summary>
    /// Each frame: refreshes glyphs on the timer, revives pings, and strikes met objectives. It
    /// also manages the faucet ping, then advances when nothing awaited is still outstanding.
    /// Objectives are removed whether or not their step has begun.
    /// </summary>
    private void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            timer = 1;
            RefreshSpriteAssets();
        }

        // Pings are created to deactivate rather than destroy themselves. Re-enabling them with a
        // reset timer makes them show again until ClearPings destroys them, and destroyed ones
        // fail the null test.
        foreach (var ping in activePings)
        {
            if (ping)
            {
                if (!ping.activeInHierarchy)
                {
                    ping.GetComponent<DestroySelf>().ResetTimer();
                    ping.SetActive(true);
                }
            }
        }

        // FindObjectOfType skips inactive objects, so the couch is only found once it is active.
        if (!couch)
        {
            couch = FindObjectOfType<ModuleCouch>();
        }

        if (Spaceship.Instance.entranceShipRoom.entranceDoor.IsOpened)
            remainingObjectives.Remove(TutorialObjectives.OpenDoor);

        // Counts as done when construction starts, not when it ends; the garden check below works
        // the same way.
        if (Spaceship.Instance.recyclerBoxFirstRoom && (Spaceship.Instance.recyclerBoxFirstRoom as ConstructionBox).constructable.isConstructing)
            remainingObjectives.Remove(TutorialObjectives.ConstructRecycler);

        if (Spaceship.Instance.entranceShipRoom.roomCore.hasStoredItem)
            remainingObjectives.Remove(TutorialObjectives.FirstRoomPower);

        if (MultiplayerManager.instance.playerCount > 0)
        {
            remainingObjectives.Remove(TutorialObjectives.PlayerEnter);
        }


        // The entrance room's first door that is not its entrance door; UseBucket repeats this
        // lookup.
        ModuleDoor entranceActionDoor = RoomManager.Instance.entranceRoom.spaceshipDoors.Find(obj => obj != RoomManager.Instance.entranceRoom.entranceDoor);

        if (!entranceActionDoor.IsDirty)
        {
            remainingObjectives.Remove(TutorialObjectives.CleanDoor);
        }
        // Rooms[1] and Rooms[2] are the rooms behind the Second and Last objectives, so their list
        // order matters.
        if (!RoomManager.Instance.Rooms[1].IsDirty)
        {
            remainingObjectives.Remove(TutorialObjectives.CleanRoom);
        }

        if (RoomManager.Instance.Rooms[1].roomCore.hasStoredItem)
            remainingObjectives.Remove(TutorialObjectives.SecondRoomPower);

        // The sofa counts as deconstructed once its object is inactive.
        if (!Spaceship.Instance.tutorialSofa.gameObject.activeInHierarchy)
            remainingObjectives.Remove(TutorialObjectives.Deconstruct);

        if ((Spaceship.Instance.hortaBoxSecondRoom as ConstructionBox).constructable.isConstructing)
            remainingObjectives.Remove(TutorialObjectives.ConstructGarden);

        // Met only after the garden is started, with a first player whose doubleNextFood flag, set
        // in OpenDoor, has since been cleared.
        if (!remainingObjectives.Contains(TutorialObjectives.ConstructGarden) && MultiplayerManager.instance.playerCharacters.Count > 0 && !MultiplayerManager.instance.playerCharacters[0].doubleNextFood)
            remainingObjectives.Remove(TutorialObjectives.Eat);

        if (!RoomManager.Instance.Rooms[2].spaceshipDoors[0].IsDirty)
        {
            remainingObjectives.Remove(TutorialObjectives.CleanLastDoor);
        }

        // The alien may be destroyed; the Unity null test skips the stun check then.
        if (alien && alien.GetComponent<Vulnerable>().isStunned)
        {
            remainingObjectives.Remove(TutorialObjectives.HitAlien);
        }

        // The recycler stays null until UseBucket runs.
        if (recycler && recycler.IsProcessing)
        {
            remainingObjectives.Remove(TutorialObjectives.Recycle);
        }

        if (!RoomManager.Instance.Rooms[2].IsDirty)
        {
            remainingObjectives.Remove(TutorialObjectives.CleanLastRoom);
        }

        if (couch && couch.IsProcessing)
        {
            remainingObjectives.Remove(TutorialObjectives.Rest);
        }

        if (ShopManager.Instance.whoIsUsingPhotonId != -1)
        {
            remainingObjectives.Remove(TutorialObjectives.OpenShop);
        }

        // Buy is met by any purchase whose itemID contains "Battery"; Delivery, below, by any
        // purchase already instantiated.
        if (ShopManager.Instance.shopPurchases.Find(sp => sp.itemID.Contains("Battery")) != null)
        {
            remainingObjectives.Remove(TutorialObjectives.Buy);
        }

        if (ShopManager.Instance.shopPurchases.Find(sp => sp.instantiated) != null)
        {
            remainingObjectives.Remove(TutorialObjectives.Delivery);
        }

        // Met when no room core lacks a stored item; an empty room list also counts as met.
        if (RoomManager.Instance.Rooms.Find(r => !r.roomCore.hasStoredItem) == null)
        {
            remainingObjectives.Remove(TutorialObjectives.Win);
        }

        // Once the porch bucket is full, the ping within 1.35 units of the faucet is taken as the
        // faucet ping and removed. If none is that close, withBucket is null.
        if (Spaceship.Instance.bucketInPorch.isFull && waitingFor.Contains(TutorialObjectives.FillBucket))
        {
            GameObject withBucket = activePings.Find(p => Vector3.Distance(p.transform.position, faucet.transform.position) < 1.35f);
            activePings.Remove(withBucket);
            Destroy(withBucket);
            waitingFor.Remove(TutorialObjectives.FillBucket);
        }


        // While a door-cleaning step is active and the bucket is empty, one faucet ping is added.
        // FillBucket in waitingFor stops it being re-added each frame. Because it is cleared once
        // the bucket fills, emptying the bucket again brings the ping back.
        if (waitingFor.Contains(TutorialObjectives.CleanDoor) || waitingFor.Contains(TutorialObjectives.CleanLastDoor))
        {
            if (!waitingFor.Contains(TutorialObjectives.FillBucket) && !Spaceship.Instance.bucketInPorch.isFull)
            {
                InstantiatePingAt(faucet.transform.position);
                waitingFor.Add(TutorialObjectives.FillBucket);
            }
        }

        // Stays false unless some awaited objective is still in remainingObjectives. Example:
        // after PowerOn, waitingFor holds FirstRoomPower; once the room core stores an item it is
        // removed, so the next step runs. An empty waitingFor, left by a step that returned early,
        // advances on the next frame.
        bool continueNarration = false;

        foreach (var item in waitingFor)
        {
            if (remainingObjectives.Contains(item))
            {
                continueNarration = true;
            }
        }

        if (!continueNarration)
        {
            // Cleared first so the next step holds only its own objectives.
            waitingFor.Clear();
            ClearPings();
            steps.Dequeue()();
        }
    }

    /// <summary>
    /// Stops the ring and its tween and sets doubleNextFood on the first player even if the door is
    /// already open; only the text and ping depend on the objective.
    /// </summary>
    private void OpenDoor()
    {
        AudioManager.StopLoop(phoneLoop);
        LeanTween.cancel(characterImage.gameObject);
        MultiplayerManager.instance.playerCharacters[0].doubleNextFood = true;
        if (!remainingObjectives.Contains(TutorialObjectives.OpenDoor))
            return;
        AnimateText(2);
        ModuleDoor door = Spaceship.Instance.entranceShipRoom.entranceDoor;
        // A fixed position at the door's interact point, so this ping does not follow anything.
        InstantiatePingAt(door.playerInteractPositionNegative.position);
        waitingFor.Add(TutorialObjectives.OpenDoor);
    }

    /// <summary>
    /// The fatigue and hunger loops start whether or not the room is already powered. The battery
    /// ping follows the battery as it is carried; the core ping stays fixed.
    /// </summary>
    private void PowerOn()
    {
        updateFatigue = StartCoroutine(UpdateFatigue());
        updateHunger = StartCoroutine(UpdateHunger());
        if (!remainingObjectives.Contains(TutorialObjectives.FirstRoomPower))
            return;
        AnimateText(3);
        InstantiatePingAt(Spaceship.Instance.batteryFirstRoom.transform);
        InstantiatePingAt(RoomManager.Instance.entranceRoom.roomCore.transform.position);
        waitingFor.Add(TutorialObjectives.FirstRoomPower);
    }

    private void ConstructRecycler()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.ConstructRecycler))
            return;
        AnimateText(4);
        InstantiatePingAt(Spaceship.Instance.recyclerBoxFirstRoom.transform);
        // Second ping marks floor cell 3 of the entrance room, converted to world space.
        InstantiatePingAt(ConstructionGrid.GridToWorld(RoomManager.Instance.entranceRoom.floorCells[3]));
        waitingFor.Add(TutorialObjectives.ConstructRecycler);
    }

    /// <summary>
    /// Caches the recycler used by Update and Recycle. Text 5 shows before the completion check, so
    /// it appears even when the door is already clean.
    /// </summary>
    private void UseBucket()
    {
        recycler = FindObjectOfType<ModuleRecycler>();
        AnimateText(5);
        if (!remainingObjectives.Contains(TutorialObjectives.CleanDoor))
            return;
        GrabObject bucket = Spaceship.Instance.bucketInPorch;
        ModuleDoor entranceActionDoor = RoomManager.Instance.entranceRoom.spaceshipDoors.Find(obj => obj != RoomManager.Instance.entranceRoom.entranceDoor);

        InstantiatePingAt(bucket.transform);
        InstantiatePingAt(entranceActionDoor.transform.position);
        waitingFor.Add(TutorialObjectives.CleanDoor);
    }

    private void UseBroom()
    {
        // Like UseBucket, the text shows even when the room is already clean.
        AnimateText(6);
        if (!remainingObjectives.Contains(TutorialObjectives.CleanRoom))
            return;
        InstantiatePingAt(Spaceship.Instance.broomInTutorial.transform);
        waitingFor.Add(TutorialObjectives.CleanRoom);
    }

    /// <summary>
    /// Shows no new text. It pings the first battery found that is not being stored, if there is
    /// one, and the second room's core.
    /// </summary>
    private void SecondBattery()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.SecondRoomPower))
            return;
        List<GrabObject> allObjs = new List<GrabObject>(FindObjectsOfType<GrabObject>());
        GrabObject secondBattery = allObjs.Find(o => o.ObjectId.Contains("Battery") && !o.IsBeingStored);
        if (secondBattery)
        {
            InstantiatePingAt(secondBattery.transform);
        }
        InstantiatePingAt(RoomManager.Instance.Rooms[1].roomCore.transform.position);
        waitingFor.Add(TutorialObjectives.SecondRoomPower);
    }

    private void Deconstruct()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.Deconstruct))
            return;
        AnimateText(7);
        InstantiatePingAt(Spaceship.Instance.tutorialSofa.transform);
        waitingFor.Add(TutorialObjectives.Deconstruct);

    }

    /// <summary>
    /// Pings the garden box and the second room's first outlet. Hunger stops being reset only when
    /// this step is shown; fatigue is still reset.
    /// </summary>
    private void ConstructGarden()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.ConstructGarden))
            return;
        AnimateText(8);
        InstantiatePingAt(Spaceship.Instance.hortaBoxSecondRoom.transform);
        InstantiatePingAt(RoomManager.Instance.Rooms[1].outlets[0].transform.position);
        StopCoroutine(updateHunger);
        waitingFor.Add(TutorialObjectives.ConstructGarden);
    }

    //dependant on the ship constructing the garden
    private void Eat()
    {
        // The ping follows the first active garden module found in the scene.
        if (!remainingObjectives.Contains(TutorialObjectives.Eat))
            return;
        AnimateText(9);
        InstantiatePingAt(FindObjectOfType<ModuleHorta>().transform);
        waitingFor.Add(TutorialObjectives.Eat);
    }

    /// <summary>
    /// Pings the bucket and the last room's first door. Update also adds a faucet ping while the
    /// bucket is empty.
    /// </summary>
    private void CleanLastDoor()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.CleanLastDoor))
            return;
        AnimateText(10);
        InstantiatePingAt(Spaceship.Instance.bucketInPorch.transform);
        InstantiatePingAt(RoomManager.Instance.Rooms[2].spaceshipDoors[0].transform.position);
        waitingFor.Add(TutorialObjectives.CleanLastDoor);
    }

    private void HitAlien()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.HitAlien))
            return;
        // The ping follows the alien as it moves.
        AnimateText(11);
        InstantiatePingAt(alien.transform);
        waitingFor.Add(TutorialObjectives.HitAlien);
    }

    /// <summary>
    /// Pings the alien and the recycler, both followed.
    /// </summary>
    private void Recycle()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.Recycle))
            return;
        AnimateText(12);
        InstantiatePingAt(alien.transform);
        InstantiatePingAt(recycler.transform);
        waitingFor.Add(TutorialObjectives.Recycle);
    }

    private void CleanLastRoom()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.CleanLastRoom))
            return;
        AnimateText(13);
        // A fixed point whose y of 0 is replaced by 1 in InstantiatePingAt.
        InstantiatePingAt(new Vector3(113, 0, 110));
        waitingFor.Add(TutorialObjectives.CleanLastRoom);
    }

    private void Rest()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.Rest))
            return;
        // Text 18 comes between texts 13 and 14 in play order, so text numbers do not follow step
        // order.
        AnimateText(18);
        // The couch packed in Deconstruct is inactive until built again from its box, so it is
        // pinged by its reference rather than searched for.
        InstantiatePingAt(Spaceship.Instance.tutorialSofa.transform);
        waitingFor.Add(TutorialObjectives.Rest);
    }

    /// <summary>
    /// Shows text only; no ping marks the shop.
    /// </summary>
    private void OpenShop()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.OpenShop))
            return;
        AnimateText(14);
        waitingFor.Add(TutorialObjectives.OpenShop);
    }

    private void BuyBattery()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.Buy))
            return;
        AnimateText(15);
        waitingFor.Add(TutorialObjectives.Buy);
    }

    private void Delivery()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.Delivery))
            return;
        AnimateText(16);
        // A fixed world point for the delivery ping.
        InstantiatePingAt(new Vector3(95, 1, 114.7f));
        waitingFor.Add(TutorialObjectives.Delivery);
    }

    /// <summary>
    /// Pings every room core, including cores that already hold an item.
    /// </summary>
    private void Win()
    {
        if (!remainingObjectives.Contains(TutorialObjectives.Win))
            return;
        AnimateText(17);
        foreach (var room in RoomManager.Instance.Rooms)
        {
            InstantiatePingAt(room.roomCore.transform.position);
        }
        waitingFor.Add(TutorialObjectives.Win);
    }

    /// <summary>
    /// Starts a fade-out, stops this component's coroutines including the fatigue loop and any
    /// typing, then deactivates the object so Update no longer runs.
    /// </summary>
    private void CloseTutorial()
    {
        LeanTween.alphaCanvas(canvasGroup, 0, 1);
        StopAllCoroutines();
        gameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Stops any previous typing and its voice loop before starting the next line, so two lines
    /// never type at once.
    /// </summary>
    private void AnimateText(int textNumber)
    {
        if (textCoroutine != null)
        {
            StopCoroutine(textCoroutine);
            AudioManager.StopLoop(talkLoop);
        }
        textCoroutine = StartCoroutine(AnimateNextText(textNumber));
    }

    /// <summary>
    /// Loads text keyed by the number padded to two digits (5 gives "Tutorial-Text-05"), turns
    /// braces into green colour tags and swaps button placeholders. It then types one character per
    /// 0.01 s and pauses 0.25 s after . ! or ?.
    /// </summary>
    private IEnumerator AnimateNextText(int textCounter)
    {
        string text = Singleton<Localization>.Instance.Get("Tutorial-Text-" + textCounter.ToString("00"));

        text = text.Replace("{", "<color=#88FF99>");
        text = text.Replace("}", "</color>");

        talkLoop = AudioManager.PlayLoop("event:/02_UI/05_Tutorial/grandma_vox");
        // controller can still be null if no refresh has run yet.
        if (controller == null)
        {
            controller = inputSettings.lastController;
        }
        // Keyboard or mouse: placeholders become bracketed names of the first keyboard keys bound
        // to each action; mouse also reads keyboard maps. With no player character, placeholders
        // stay as written.
        if (MultiplayerManager.instance.playerCharacters.Count > 0 && (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse))
        {
            var player = MultiplayerManager.instance.playerCharacters[0].rewiredPlayer;
            string interact = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, "Interact", true).elementIdentifierName;
            string drop = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, "Drop", true).elementIdentifierName;
            string useItem = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, "UseItem", true).elementIdentifierName;
            string shop = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, "Shop", true).elementIdentifierName;
            text = text.Replace("(A)", "[" + interact + "]");
            text = text.Replace("(B)", "[" + drop + "]");
            text = text.Replace("(X)", "[" + useItem + "]");
            text = text.Replace("(Y)", "[" + shop + "]");
        }
        else if (controller.type == ControllerType.Joystick)
        {
            // Refreshes the sheet and indices first so the sprite tags match the current joystick.
            RefreshSpriteAssets(false);
            foreach (var item in subs)
            {
                text = text.Replace(item.Key, item.Value);
            }
        }
        label.text = string.Empty;
        // A rich-text tag is copied whole in one iteration, so a half tag is never shown; e.g.
        // "<color=#88FF99>" appears at once.
        for (int i = 0; i < text.Length; i++)
        {
            label.text += text[i];
            if (text[i] == '<')
            {
                while (text[i] != '>')
                {
                    i++;
                    if (i == text.Length)
                    {
                        break;
                    }
                    label.text += text[i];
                }
            }
            // After a tag, text[i] is its closing '>', so tags add no punctuation pause.
            yield return new WaitForSeconds(0.01f);

            if (text[i] == '.' || text[i] == '!' || text[i] == '?')
            {
                yield return new WaitForSeconds(0.25f);
            }
        }

        AudioManager.StopLoop(talkLoop);
    }

    /// <summary>
    /// Destroys every tracked ping and empties the list so Update stops reviving them.
    /// </summary>
    private void ClearPings()
    {
        foreach (var item in activePings)
        {
            Destroy(item);
        }
        activePings.Clear();
    }

    private void OnDestroy()
    {
        AudioManager.StopLoop(talkLoop);
    }

    /// <summary>
    /// Loads the ping from Resources on each call, with y forced to 1. It is set to deactivate
    /// instead of destroy so Update can revive it, and the sound plays at this component's
    /// position, not the ping's.
    /// </summary>
    private void InstantiatePingAt(Vector3 position)
    {
        position.y = 1;
        var ping = Instantiate(Resources.Load<GameObject>("FX_Ping"), position, Quaternion.identity);
        ping.GetComponent<DestroySelf>().deactivate = true;
        activePings.Add(ping);
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/player_att_call", transform.position);
    }

    /// <summary>
    /// Same as the Vector3 overload, then keeps the ping on the target as it moves.
    /// </summary>
    private void InstantiatePingAt(Transform t)
    {
        Vector3 position = t.position;
        position.y = 1;
        var ping = Instantiate(Resources.Load<GameObject>("FX_Ping"), position, Quaternion.identity);
        ping.GetComponent<DestroySelf>().deactivate = true;
        activePings.Add(ping);
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/player_att_call", transform.position);
        StartCoroutine(FollowTransform(ping.transform, t));
    }

    /// <summary>
    /// Each frame copies the target position, y held at 1, to the ping. It ends once either object
    /// is destroyed, e.g. when ClearPings destroys the ping.
    /// </summary>
    private IEnumerator FollowTransform(Transform follower, Transform toFollow)
    {
        while (follower != null && toFollow != null)
        {
            Vector3 position = toFollow.position;
            position.y = 1;
            follower.position = position;
            yield return 1;
        }
    }

    /// <summary>
    /// Finds the Rewired player holding the current controller (the last match wins). It takes each
    /// glyph name's part after the first underscore as the sprite index, e.g. a glyph "X_12" makes
    /// (A) "&lt;sprite=12&gt;". With no player characters, subs is left unchanged.
    /// </summary>
    private void SetMappedSprites()
    {
        if (MultiplayerManager.instance.playerCharacters.Count == 0) return;

        Player player = null;
        foreach (Player p in ReInput.players.GetPlayers(false))
        {
            if (p.controllers.ContainsController(controller))
                player = p;
        }
        var interactSprite = inputSettings.GetGlyph(player, controller, "Interact").name.Split('_')[1];
        subs["(A)"] = "<sprite=" + interactSprite + ">";
        var dropSprite = inputSettings.GetGlyph(player, controller, "Drop").name.Split('_')[1];
        subs["(B)"] = "<sprite=" + dropSprite + ">";
        var useItemSprite = inputSettings.GetGlyph(player, controller, "UseItem").name.Split('_')[1];
        subs["(X)"] = "<sprite=" + useItemSprite + ">";
        var confirmSprite = inputSettings.GetGlyph(player, controller, "Shop").name.Split('_')[1];
        subs["(Y)"] = "<sprite=" + confirmSprite + ">";
    }

    /// <summary>
    /// Runs until stopped, which happens only through StopAllCoroutines in CloseTutorial.
    /// </summary>
    private IEnumerator UpdateFatigue()
    {
        while (true)
        {
            foreach (var player in MultiplayerManager.instance.playerCharacters)
            {
                player.playerStamina.currentFatigue = 0;
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Runs until ConstructGarden stops it, or CloseTutorial stops all coroutines.
    /// </summary>
    private IEnumerator UpdateHunger()
    {
        while (true)
        {
            foreach (var player in MultiplayerManager.instance.playerCharacters)
            {
                player.playerStamina.currentHunger = 0;
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Disables the enemy's Agent every frame while it exists, so anything that re-enables it is
    /// undone a frame later. It ends once the enemy is destroyed.
    /// </summary>
    private IEnumerator DumbAlien(EnemyAI alien)
    {
        while (alien != null)
        {
            alien.Agent.enabled = false;
            yield return 1;
        }
    }
}
