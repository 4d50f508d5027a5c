/*
 * Runs a networked workstation that holds one grabbed item, picks a recipe whose input matches it,
 * and counts a timer down while powered before the owning client spawns the recipe output. Work
 * passes between clients as RPCs in this order: StoreItem, then ActivateModule, then
 * StartProcessing, then FinishProcessing or CancelProcessing. The timer, the processing flag, the
 * recipe index and the cooldown are streamed from the owner through OnPhotonSerializeView.
 * Subclasses hook in through the empty virtual On... methods, and a tooltip balloon reports no
 * energy, dirt, done and accepted inputs.
 */
using Photon.Pun;
using Rewired;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Module : Constructable, IPunObservable
{
    public float usageCooldown; // cooldown between module uses
    /// <summary>
    /// Counted down only where `mine` is true and clamped at zero there; other clients receive its
    /// value through OnPhotonSerializeView.
    /// </summary>
    float moduleCooldownTimer; // timer that tracks when the module can be used again

    [Title("Workstation")]
    [Tooltip("If need player Activate, even with a dropped item")]
    public bool needsPlayerActivation;
    [Tooltip("If player input is blocked when processing.")]
    public bool needsPlayerAllTime;
    [Tooltip("If player needs to keep pressing the button when processing.")]
    public bool needsPlayerInputAllTime;
    [Tooltip("If player needs to interact to finish processing.")]
    public bool needsPlayerInputToFinish;
    [Tooltip("If player needs to interact to cancel processing.")]
    public bool playerInputCanCancelProcess;
    [Tooltip("If player needs to power this workstation with a battery to interact with it.")]
    public bool needsPowerToInteract;
    [Tooltip("If module needs an item or can do something even whithout an item.")]
    public bool needsItem;
    [Tooltip("Don't destroy input after proccessing is complete.")]
    public bool dontDestroyItem;
    [Tooltip("If module drops the stored item on deconstruction.")]
    public bool dropsStoredItemOnDeconstruct = true;
    [Tooltip("If module accepts an item input even while processing other recipes.")]
    public bool acceptsItemWhileProcessing;
    [Tooltip("If module restarts recipe when receive a new item during another recipe.")]
    public bool restartWhenItemIsStored;
    [Tooltip("A module that stores an item, but dont process it.")]
    public bool dontProcessItem;
    [Tooltip("If module drops the output instead of storing it.")]
    public bool dropsOutput;
    [Tooltip("If module should show balloon tooltip all the time")]
    public bool showTooltipAllTimes;
    [Tooltip("This module doesnt do swap items with character")]
    public bool dontAllowSwap;

    [Title("References")]
    public RecipeData recipeBook;
    public Transform storeTransform;
    /// <summary>
    /// Optional. Output spawns here, falling back to storeTransform, and always takes
    /// storeTransform's rotation. Dropped, ungrabbed items are also parented here.
    /// </summary>
    public Transform deliveryTransform;
    public GameObject progressHUD;
    /// <summary>
    /// Awake overwrites this with the last child Animator whose controller is an
    /// AnimatorOverrideController, if any exists.
    /// </summary>
    public Animator animator;
    public bool overrideAnimator;

    protected GrabObject storedItem;
    protected float timer;
    protected bool isProcessing;
    protected Recipe currentRecipe;
    /// <summary>
    /// Rebuilt by GetCurrentAvailableRecipies on each store. It bounds recipe navigation and the
    /// recipe index accepted from the network.
    /// </summary>
    protected List<Recipe> currAvailableRecipies; 
    protected bool blockPlayerInput;
    protected bool canFinish;
    protected Image progressBar;
    /// <summary>
    /// Assigned in Start. Update dereferences it, so Start must run first.
    /// </summary>
    private LoopManager loopManager;
    private GameObject efficiencyEffect;

    protected float efficiency;
    /// <summary>
    /// The getter has side effects. It spawns the boost effect under modelReference when a clean
    /// bookshelf shares the room, and destroys it otherwise. For example, with efficiency 1 and a
    /// multiplier of 2, a 10 s recipe would finish in 5 s.
    /// </summary>
    protected float currEfficiency
    {
        get
        {
            // The boost applies only to modules that need a power outlet and sit in a room
            // containing a ModuleBookshelf that is not dirty.
            bool effic = needPowerOutlet && currentRoom != null && currentRoom.constructablesInRoom.Exists(obj => obj is ModuleBookshelf && !obj.IsDirty);
            if (effic)
            {
                if (efficiencyEffect == null)
                {
                    efficiencyEffect = Instantiate(Resources.Load<GameObject>("FX_Passive_EfficiencyBoost_Player"), modelReference);
                    efficiencyEffect.transform.localPosition = Vector3.zero;
                    efficiencyEffect.transform.localScale = Vector3.one;
                    efficiencyEffect.transform.rotation = Quaternion.identity;
                }

                return efficiency * (float)GameValues.Instance.bookshelfEffiencyMultiplier;
            }
            else
            {
                // After Destroy, Unity's overloaded null check reports the field as null, so the
                // effect is re-created the next time the boost applies.
                if (efficiencyEffect != null)
                    Destroy(efficiencyEffect);
            }
            return efficiency * 1;
        }
    }
    [HideInInspector]
    public ModuleTooltipBalloon tooltipBalloon;

    [Title("Recipe HUD")]
    public bool showRecipeHUD;
    protected bool isHUDActive;

    private RecipeHUD recipeHUD;

    private int recipeIdx;

    public bool isShowingRecipeHUD
    {
        // True when recipe HUDs are enabled and either the HUD reports it is showing or
        // isHUDActive is set.
        get { return showRecipeHUD && ((recipeHUD != null && recipeHUD.isShowing) || isHUDActive); }
    }

    public virtual bool hasStoredItem
    {
        get { return storedItem != null; }
    }

    /// <summary>
    /// Virtual so subclasses can allow more than one item. StoreItem checks it both before
    /// detaching the item and again before attaching it.
    /// </summary>
    public virtual bool canStoreItem
    {
        get { return !hasStoredItem; }
    }

    [Title("Specific")]
    public bool IsProcessing
    {
        get { return isProcessing; }
    }

    public GrabObject StoredItem
    {
        get { return storedItem; }
        set { storedItem = value; }
    }

    public bool BlockPlayerInput
    {
        get { return blockPlayerInput; }
        set { blockPlayerInput = value; }
    }

    public bool IsHUDActive
    {
        get { return isHUDActive; }
    }

    /// <summary>
    /// Set together with whoIsUsing in ActivateModule but never cleared in this class, so it keeps
    /// the last claimant after whoIsUsing is reset.
    /// </summary>
    public Character whoIsUsingBackup;
    /// <summary>
    /// Grace period of 0.5 s before a user who stopped interacting causes a cancel.
    /// </summary>
    float fixReferenceTimer;
    /// <summary>
    /// Cached photonView.IsMine, refreshed about every 0.5 s by Update.
    /// </summary>
    bool mine;
    float mineTimer;

    public bool cooldownAvailable
    {
        get
        {
            return moduleCooldownTimer <= 0;
        }
    }

    /// <summary>
    /// Called every powered frame while processing, after the timer step, with the remaining time.
    /// </summary>
    public virtual void OnProcessing(float timer)
    {

    }

    public virtual void OnInitialize() { }

    public virtual void OnBeforeStartProcessing() { }

    public virtual void OnStartProcessing()
    {

    }

    public virtual void OnFinishProcessing(GrabObject input) { }

    public virtual void OnFinishedProcessing(Character whoWasUsing) { }

    public virtual void OnCancelProcessing(GrabObject input) { }

    /// <summary>
    /// By default the product is put straight back into this module on every client through the
    /// StoreItem RPC.
    /// </summary>
    public virtual void OnProductCreated(GrabObject product)
    {
        if (!dropsOutput)
            photonView.RPC("StoreItem", RpcTarget.All, product.photonView.ViewID);
    }

    public virtual void OnStartStoreItem(GrabObject item) { }

    public virtual void OnStoreItem(GrabObject input, int playerPhotonViewId) { }

    public virtual void OnStartPickup(int playerViewId) { }

    public virtual void OnPickup(GrabObject storedItem) { }

    public virtual void OnModuleReached(Character player, bool enter) { }

    protected override void Awake()
    {
        base.Awake();

        if (progressHUD != null)
        {
            // Takes the first Image under the progress HUD, including inactive ones.
            // ShowProgressHUD assumes one was found.
            progressBar = progressHUD.GetComponentInChildren<Image>(true);
        }

        var anims = GetComponentsInChildren<Animator>();

        // If several animators use an override controller, the last one found wins.
        foreach (var anim in anims)
        {
            if (anim.runtimeAnimatorController is AnimatorOverrideController)
            {
                animator = anim;
            }
        }
    }

    protected virtual void Start()
    {
        // Registers with ModuleManager, hides both HUDs, sets base efficiency to 1, then creates
        // the tooltip balloon hidden before subclasses run OnInitialize.
        ModuleManager.Instance.Modules.Add(this);

        HideRecipeHUD();
        HideProgressHUD();

        efficiency = 1f;

        canFinish = true;

        GameObject balloon = Instantiate(Resources.Load("TooltipBalloonHUD"), transform) as GameObject;
        tooltipBalloon = balloon.GetComponent<ModuleTooltipBalloon>();
        tooltipBalloon.transform.localPosition = Vector3.zero;
        tooltipBalloon.canvas.SetActive(false);

        OnInitialize();

        // Modules that need neither activation nor an item start immediately, but only if they
        // don't need an outlet or are already powered.
        if (!needsPlayerActivation && !needsItem)
        {
            if (!needPowerOutlet || isPowered)
                StartProcessing();
        }

        if (showTooltipAllTimes)
            ShowAvailableInputBalloon();

        loopManager = LoopManager.Instance;
    }

    protected override void Update()
    {
        // Ownership is re-read only every half second, so `mine` can lag a transfer by up to that
        // long.
        if (mineTimer > 0.5f)
        {
            mine = photonView.IsMine;
            mineTimer = 0;
        }
        else
        {
            mineTimer += Time.deltaTime;
        }

        if (!loopManager.GamePaused)
        {
            // Runs on the user's own client. If that user stops interacting for 0.5 s without the
            // reference being cleared, every client cancels. Cleaners are exempt.
            if (whoIsUsing && whoIsUsing.photonView.IsMine && !whoIsUsing.isInteractingWithModule && !(this is ModuleCleaner))
            {
                if (fixReferenceTimer > 0)
                    fixReferenceTimer -= Time.deltaTime;
                else
                    photonView.RPC("CancelProcessing", RpcTarget.All);
            }
            else
                fixReferenceTimer = 0.5f;

            if (mine)
            {
                // On the owner, a user who no longer has this module in reach cancels the run.
                // Doors and cleaners are exempt.
                if (!(this is ModuleDoor) && !(this is ModuleCleaner) && whoIsUsing && !whoIsUsing.isInteractingWithModule && whoIsUsing.moduleInReach != this)
                    photonView.RPC("CancelProcessing", RpcTarget.All);

                if (moduleCooldownTimer > 0)
                    moduleCooldownTimer -= Time.deltaTime;
                else if(moduleCooldownTimer < 0)
                    moduleCooldownTimer = 0;
            }

            base.Update();

            if (isPowered)
            {
                if (tooltipBalloon.IsShowingNoEnergy())
                {
                    ShowNoEnergyBalloon(false);
                }

                if (isProcessing)
                {
                    // Fill grows from 0 to 1. With TimeToProcess 10 and timer 4, fill is (10 - 4)
                    // / 10 = 0.6.
                    if (progressBar != null)
                        progressBar.fillAmount = (currentRecipe.TimeToProcess - timer) / currentRecipe.TimeToProcess;

                    if (!needsPlayerInputAllTime)
                        timer -= Time.deltaTime * currEfficiency;

                    // Only the owner finishes the run, so the output is spawned once. Modules
                    // needing input to finish wait for ActivateModule instead.
                    if (mine && timer <= 0 && !needsPlayerInputToFinish)
                    {
                        photonView.RPC("FinishProcessing", RpcTarget.All);
                    }

                    // Rechecked because FinishProcessing may have cleared the flag during this
                    // frame.
                    if (isProcessing)
                        OnProcessing(timer);
                }
            }
            else
            {
                if (!tooltipBalloon.IsShowingNoEnergy())
                {
                    ShowNoEnergyBalloon(true);
                }
                // Without power, the timer is frozen for most modules, but a cleaner cancels
                // outright.
                if (isProcessing && this is ModuleCleaner)
                    CancelProcessing();
            }

            if (currentRoom != null)
            {
                // The dirt balloon is shown only once the room's fog of war is gone. It is hidden
                // when the module is clean while fog is still active.
                if (isDirty && !currentRoom.fogofWar.fogofWarActive)
                {
                    ShowDirtBalloon();
                }
                else if (!isDirty && currentRoom.fogofWar.fogofWarActive)
                {
                    ShowDirtBalloon(false);
                }
            }
        }

        if (currentRecipe != null && recipeHUD != null)
        {
            // The recipe HUD faces opposite the camera's forward, while the balloon below faces
            // along it. Both rotate with the virtual camera every frame, even while paused.
            recipeHUD.transform.rotation = Quaternion.LookRotation(-CameraManager.Instance.virtualCamera.transform.forward, Vector3.up);
        }

        if (tooltipBalloon)
        {
            tooltipBalloon.transform.rotation = Quaternion.LookRotation(CameraManager.Instance.virtualCamera.transform.forward, Vector3.up);
        }

        UpdateHighlight();
    }

    public void StartCooldown()
    {
        // Restarts the cooldown at full length. cooldownAvailable becomes true once the owner has
        // counted it back to zero.
        moduleCooldownTimer = usageCooldown;
    }

    [PunRPC]
    protected void SetName(int objectId, string newName)
    {
        PhotonView photonView = PhotonView.Find(objectId);
        photonView.name = newName;
    }

    [PunRPC]
    protected void SetSpaceshipParent()
    {
        thisTransform.SetParent(Spaceship.Instance.transform);
    }

    [PunRPC]
    public void ActivateModule(int playerViewId, PhotonMessageInfo info = default)
    {
        HideRecipeHUD(true);

        Character player = null;

        if(playerViewId != -1)
        {
            player = PhotonView.Find(playerViewId).gameObject.GetComponent<Character>();

            if(player != null)
            {
                // A player claims the module only when it is idle and unclaimed, so a second
                // player cannot take over a running job.
                if (!isProcessing && whoIsUsing == null)
                {
                    whoIsUsing = player;
                    whoIsUsingBackup = player;
                }
            }
            else
                return;
        }
        

        if (!isProcessing)
        {
            if (!needsItem || (currentRecipe != null && hasStoredItem))
            {
                blockPlayerInput = false;
            }
        }
        else if (needsPlayerInputAllTime)
        {
            // With needsPlayerInputAllTime, each received activation advances the run by one
            // frame's deltaTime and keeps input blocked.
            timer -= Time.deltaTime;
            blockPlayerInput = true;
        }

        if (!isProcessing)
        {
            // For a refrigerator, activation takes the stored item out into the player's hands
            // instead of starting a recipe.
            if (this is ModuleRefrigerator)
            {
                if (hasStoredItem)
                {
                    PickItem(playerViewId);
                    whoIsUsing = null;
                }
            }
            else
            {
                if (!needsItem || (currentRecipe != null && hasStoredItem))
                {
                    StartProcessing();
                }
            }
        }
        else if (needsPlayerInputToFinish && whoIsUsing != null && player == whoIsUsing)
        {
            FinishProcessing();

            BlockPlayerInput = false;
            player.isInteractingWithModule = false;
        }
        else if (playerInputCanCancelProcess && whoIsUsing != null && player == whoIsUsing)
        {
            CancelProcessing();

            BlockPlayerInput = false;
            player.isInteractingWithModule = false;
        }
    }

    [PunRPC]
    public void StartProcessing()
    {
        // Runs on every client when sent as an RPC. The timer resets to the full recipe time, and
        // the run begins even when no recipe is set.
        OnBeforeStartProcessing();

        if (currentRecipe == null && recipeBook != null && recipeBook.Recipes.Count > 0)
        {         
            currentRecipe = recipeBook.Recipes[0];
        }

        if (currentRecipe != null)
        {
            timer = currentRecipe.TimeToProcess;
        }

        if (needsPlayerAllTime)
        {
            blockPlayerInput = true;
        }
        else
        {
            // Modules that don't hold the player credit ItemsMade here and release the user.
            // FinishProcessing credits again only if whoIsUsing is still set then.
            if (whoIsUsing != null && whoIsUsing is PlayerCharacter)
            {
                PlayerStatsManager.Instance.UpdateTracking((whoIsUsing as PlayerCharacter).playerIDLocal, StatType.ItemsMade);
            }

            whoIsUsing = null;
        }

        isProcessing = true;

        HideRecipeHUD();
        ShowProgressHUD();

        OnStartProcessing();
    }

    [PunRPC]
    public void FinishProcessing()
    {
        // Runs on every client. State is cleared and OnFinishProcessing sees the stored item
        // before it is released.
        isProcessing = false;
        blockPlayerInput = false;

        HideProgressHUD();

        OnFinishProcessing(storedItem);

        // A faucet stops here, so it keeps its stored item and user and spawns no output.
        if (this is ModuleFaucet)
            return;

        GrabObject finalStoredItem = storedItem;

        storedItem = null;

        if (finalStoredItem != null)
        {
            // Only the item's owner destroys the networked object. With dontDestroyItem the item
            // stays in the world, but the module stops referencing it.
            if (finalStoredItem.photonView.IsMine && !dontDestroyItem)
                PhotonNetwork.Destroy(finalStoredItem.photonView);

            if (whoIsUsing && whoIsUsing is PlayerCharacter && gameObject.name.Contains("Trash") && finalStoredItem.ObjectId.Contains("Alien"))
            {
                PlayerStatsManager.Instance.UpdateTracking((whoIsUsing as PlayerCharacter).playerIDLocal, StatType.AliensTrashed);
            }
        }

        // Output is created only on the module owner as a scene object, so each run yields a
        // single networked product.
        if (photonView.IsMine)
        {
            if (currentRecipe != null && currentRecipe.Output != null)
            {
                Vector3 deliverPosition = deliveryTransform ? deliveryTransform.position : storeTransform.position;
                Quaternion deliverRotation = storeTransform.rotation;

                GameObject finalProduct = null;
                GrabObject product = null;

                Constructable outputConstructable = currentRecipe.Output.GetComponent<Constructable>();

                // An output that is itself a Constructable is delivered as a construction box of
                // this module's boxType, carrying the output's ObjectId and prefab name.
                if (outputConstructable != null)
                {
                    finalProduct = PhotonNetwork.InstantiateSceneObject("GrabObject_ConstructionBox_" + boxType, deliverPosition, deliverRotation, 0);
                    ConstructionBox box = finalProduct.GetComponent<ConstructionBox>();
                    box.ObjectId = outputConstructable.ObjectId;
                    box.photonView.RPC("SetPrefabName", RpcTarget.All, outputConstructable.gameObject.name);
                    product = box;
                }
                else
                {
                    bool hasMorphableObject = false;
                    // If any active ObjectMorph challenge targets this output by name, or morphs
                    // everything, and a handler is subscribed, the handler spawns the object.
                    // product stays null, so OnProductCreated is skipped.
                    if (ChallengeManager.Instance.ObjectMorph != null && ChallengeManager.Instance.ObjectMorph.GetInvocationList().Length > 0
                        && ChallengeManager.Instance.HasActiveChallengeOfType(ChallengeType.ObjectMorph))
                    {
                        foreach (ChallengeObjectMorph challenge in ChallengeManager.Instance.GetAllActiveChallengesOfType(ChallengeType.ObjectMorph))
                        {
                            if (challenge.morphAll || challenge.objectsToMorph.Find(g => g.name == currentRecipe.Output.name))
                            {
                                hasMorphableObject = true;
                            }
                        }
                    }

                    if (hasMorphableObject)
                    {
                        ChallengeManager.Instance.ObjectMorph(this, currentRecipe.Output.name, deliverPosition, deliverRotation);
                    }
                    else
                    {
                        finalProduct = PhotonNetwork.InstantiateSceneObject(currentRecipe.Output.name, deliverPosition, deliverRotation, 0);
                        product = finalProduct.GetComponent<GrabObject>();
                    }
                }

                if (product != null)
                {
                    OnProductCreated(product);
                }
            }
        }

        if (currentRecipe != null && currentRecipe.Output != null && !dropsOutput)
        {
            tooltipBalloon.ShowBalloon("Done", 0);
            AudioManager.PlayUISound(UISound.Done);

            if (whoIsUsing != null && whoIsUsing is PlayerCharacter)
            {
                PlayerStatsManager.Instance.UpdateTracking((whoIsUsing as PlayerCharacter).playerIDLocal, StatType.ItemsMade);
            }
        }

        // Captured before the reset below so subclasses still learn who ran the job.
        Character whoWasUsing = whoIsUsing;

        // Recyclers and modules needing input to finish keep their user after finishing.
        if(!needsPlayerInputToFinish && !(this is ModuleRecycler))
            whoIsUsing = null;

        if (showTooltipAllTimes)
            ShowAvailableInputBalloon();

        OnFinishedProcessing(whoWasUsing);
    }

    [PunRPC]
    public void CancelProcessing()
    {
        // Also called locally from Update and ActivateModule. The stored reference is dropped
        // without destroying or releasing the item, so subclasses deal with it in
        // OnCancelProcessing.
        isProcessing = false;
        blockPlayerInput = false;

        HideProgressHUD();

        tooltipBalloon.HideBalloon(string.Empty);

        if (showTooltipAllTimes)
            ShowAvailableInputBalloon();

        OnCancelProcessing(storedItem);
        storedItem = null;
        whoIsUsing = null;
    }

    public virtual bool HasRecipe(GrabObject item)
    {
        // An empty recipe book accepts any non-null item. A recipe with no input prefab accepts
        // anything on ordinary modules.
        if (item != null && recipeBook != null)
        {
            if (recipeBook.Recipes.Count == 0)
            {
                return true;
            }

            foreach (Recipe recipe in recipeBook.Recipes)
            {
                if (recipe != null)
                {
                    GrabObject recipeIngredient = null;

                    if (recipe.Input != null)
                    {
                        recipeIngredient = recipe.Input.GetComponent<GrabObject>();
                    }

                    if (recipeIngredient == null)
                    {
                        // A recycler accepts an item for an input-less recipe only if it has a
                        // shop cost other than zero and is either outside the Objects category or
                        // a construction box for ModuleRobotics.
                        if (!(this is ModuleRecycler) || ShopManager.Instance.ItemCost(item) != 0 
                            && (ShopManager.Instance.ItemCategory(item) != ShopCategoryType.Objects || item is ConstructionBox && (item as ConstructionBox).constructable is ModuleRobotics))
                        {
                            return true;
                        }
                    }
                    else if (item.ObjectId == recipeIngredient.ObjectId)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    [PunRPC]
    public virtual void StoreItem(int itemViewID)
    {
        // Runs on every client. The grabber is read first because the item's grab fields are
        // cleared further down.
        GrabObject item = PhotonView.Find(itemViewID).gameObject.GetComponent<GrabObject>();
        int playerViewId = -1;
        Character player = null;

        if (item.whoIsGrabbing)
        {
            playerViewId = item.whoIsGrabbing.photonView.ViewID;
            player = PhotonView.Find(playerViewId).gameObject.GetComponent<Character>();
        }

        OnStartStoreItem(item);

        if (item != null)
        {
            // Idle modules take an item when canStoreItem allows it. With
            // acceptsItemWhileProcessing the checks are bypassed, but the item is only attached
            // when canStoreItem is true.
            if (!isProcessing || acceptsItemWhileProcessing)
            {
                if (canStoreItem || acceptsItemWhileProcessing)
                {
                    Highlight(false, player);

                    if (item.whoIsGrabbing != null)
                    {
                        if (item.whoIsGrabbing.objectInReach != null)
                        {
                            item.whoIsGrabbing.objectInReach.Highlight(false);
                            item.whoIsGrabbing.objectInReach = null;
                        }

                        item.whoIsGrabbing.grabbing = null;
                    }

                    FMODUnity.RuntimeManager.PlayOneShot("event:/06_Items/00_General/Place_Item", transform.position);

                    if (tooltipBalloon && !tooltipBalloon.IsShowingDone())
                        tooltipBalloon.HideBalloon(string.Empty);

                    if (canStoreItem)
                    {
                        item.whatIsStoring = this;
                        item.whatIsStoringViewID = photonView.ViewID;
                        storedItem = item;
                        // An item dropped rather than held goes to deliveryTransform when one
                        // exists. A held item goes to storeTransform.
                        item.transform.parent = deliveryTransform && !item.whoIsGrabbing ? deliveryTransform : storeTransform;

                        if (item.overrideStored)
                        {
                            item.transform.localPosition = item.overrideStoredPosition;
                            item.transform.localRotation = item.overrideStoredRotation;
                        }
                        else
                        {
                            item.transform.localPosition = Vector3.zero;
                            item.transform.localRotation = Quaternion.identity;
                        }

                        OnStoreItem(item, playerViewId);

                        item.whoIsGrabbing = null;
                        item.whoIsGrabbingViewID = -1;

                        item.RemovePhysics(true);
                        item.ResetShelfTime();

                        PhotonTransformView ptv = item.GetComponent<PhotonTransformView>();

                        // Disabling the transform view stops it from syncing the item's position
                        // while it is parented here.
                        if (ptv != null)
                            ptv.enabled = false;

                        GetCurrentAvailableRecipies(item);

                        // Only the owner sends the activation, and it goes via the server so all
                        // clients run it in the same order.
                        if (photonView.IsMine && !needsPlayerActivation && !dontProcessItem)
                        {
                            if (!needPowerOutlet || isPowered)
                                photonView.RPC("ActivateModule", RpcTarget.AllViaServer, playerViewId);
                        }
                    }
                }
            }
        }
    }

    [PunRPC]
    public virtual void PickItem(int playerViewID)
    {
        // The player's Character is dereferenced without a check, so the view ID must belong to
        // one.
        Character player = PhotonView.Find(playerViewID).gameObject.GetComponent<Character>();

        OnStartPickup(playerViewID);

        // An item can't be taken out while a run is in progress.
        if (!isProcessing && hasStoredItem)
        {
            player.grabTrigger.Reset();

            OnPickup(storedItem);

            storedItem.whatIsStoring = null;
            storedItem.whatIsStoringViewID = -1;
            player.isInteractingWithModule = false;
            storedItem.Grab(playerViewID);
            storedItem = null;
            HideRecipeHUD();
            tooltipBalloon.HideBalloon(string.Empty);
        }
    }

    [PunRPC]
    public virtual void SpoilItem(int itemViewId, PhotonMessageInfo info)
    {
        if (hasStoredItem)
        {
            // OnPickup may release the item itself in a subclass, so hasStoredItem is checked
            // again before clearing.
            OnPickup(storedItem);
            
            if (hasStoredItem)
            {
                storedItem.whatIsStoring = null;
                storedItem.whatIsStoringViewID = -1;
                storedItem = null;
                HideRecipeHUD();
                Highlight(false, null);
                tooltipBalloon.HideBalloon(string.Empty);

                Clean(false);
                DestroyStoredItems();
                CancelProcessing();
            }
        }
    }

    [PunRPC]
    public void SwapItem(int playerViewID, int grabbedItemID, PhotonMessageInfo info)
    {
        // The stored item is released first so that canStoreItem lets StoreItem accept the grabbed
        // one. Only then is the old item handed over.
        if (needsItem && storedItem)
        {
            GrabObject aux = storedItem;

            aux.whatIsStoring = null;
            aux.whatIsStoringViewID = -1;

            OnPickup(storedItem);

            storedItem = null;
            HideRecipeHUD();
            Highlight(false, null);
            tooltipBalloon.HideBalloon(string.Empty);

            StoreItem(grabbedItemID);

            if (!needsPlayerAllTime)
            {
                aux.Grab(playerViewID);
            }
            else
            {
                // Only the item's owner moves it, placing it one unit above the user before it is
                // dropped.
                if (aux.photonView.IsMine)
                    aux.transform.position = whoIsUsing.transform.position + Vector3.up;

                aux.Ungrab();
            }
        }
    }

    protected void ShowProgressHUD()
    {
        if (progressHUD != null)
        {
            progressHUD.SetActive(true);
            // Each run starts with an empty bar.
            progressBar.fillAmount = 0;
        }

    }

    protected void HideProgressHUD()
    {
        if (progressHUD != null)
        {
            progressHUD.SetActive(false);
        }
    }

    [PunRPC]
    public virtual void ShowRecipeHUD(int idx, int playerViewID = -1)
    {
    }

    [PunRPC]
    public virtual void HideRecipeHUD(bool purchased = false)
    {
        // The purchased flag is passed through so the HUD can hide differently when activation
        // closes it.
        if (recipeHUD != null && isShowingRecipeHUD)
        {
            recipeHUD.Hide(purchased);
        }
    }

    [PunRPC]
    public virtual void ShowNextRecipeCategory(PhotonMessageInfo info)
    {
    }

    [PunRPC]
    public virtual void ShowPreviousRecipeCategory(PhotonMessageInfo info)
    {
    } 

    [PunRPC]
    public virtual void ShowNextRecipe(PhotonMessageInfo info)
    {
        if (currAvailableRecipies != null)
        {
            // Navigation clamps instead of wrapping. With 3 recipes and recipeIdx 2, the result is
            // min(2, 3) = 2, so nothing changes and no sound plays.
            int newIdx = Mathf.Min(currAvailableRecipies.Count - 1, recipeIdx + 1);

            if (newIdx != recipeIdx)
            {
                ShowRecipeHUD(newIdx);

                recipeHUD.animator.SetTrigger("Right");

                AudioManager.PlayUISound(UISound.Navigation);
            }
        }
    }

    [PunRPC]
    public virtual void ShowPreviousRecipe(PhotonMessageInfo info)
    {
        if (currAvailableRecipies != null)
        {
            // Clamped at 0 the same way, so pressing previous on the first recipe does nothing.
            int newIdx = Mathf.Max(0, recipeIdx - 1);

            if (newIdx != recipeIdx)
            {
                ShowRecipeHUD(newIdx);

                recipeHUD.animator.SetTrigger("Left");

                AudioManager.PlayUISound(UISound.Navigation);
            }
        }
    }

    /// <summary>
    /// True when a recipe takes this item, or takes any. It leaves the recipe list that navigation
    /// browses as it is.
    /// </summary>
    public bool AcceptsItem(GrabObject input)
    {
        // Unlike HasRecipe, an empty recipe book returns false here, and recyclers get no special
        // rule.
        if (recipeBook != null)
        {
            foreach (Recipe recipe in recipeBook.Recipes)
            {
                if (recipe != null)
                {
                    GrabObject recipeIngredient = null;

                    if (recipe.Input != null)
                    {
                        recipeIngredient = recipe.Input.GetComponent<GrabObject>();
                    }

                    if (recipeIngredient == null || input.ObjectId == recipeIngredient.ObjectId)
                    {
                        return true;
                    }
                }
            }
        }
        
        return false;
    }

    public void GetCurrentAvailableRecipies(GrabObject input)
    {
        if (recipeBook != null)
        {
            // Recipes with no input prefab match any item. The first match becomes currentRecipe,
            // and an empty result clears the recipe and unblocks input.
            currAvailableRecipies = new List<Recipe>();
            foreach (Recipe recipe in recipeBook.Recipes)
            {
                if (recipe != null)
                {
                    GrabObject recipeIngredient = null;

                    if (recipe.Input != null)
                    {
                        recipeIngredient = recipe.Input.GetComponent<GrabObject>();
                    }

                    if (recipeIngredient == null || input.ObjectId == recipeIngredient.ObjectId)
                    {
                        currAvailableRecipies.Add(recipe);
                    }
                }
            }
            if (currAvailableRecipies.Count > 0)
            {
                currentRecipe = currAvailableRecipies[0];
                ShowRecipeHUD(0);

                if (showRecipeHUD)
                {
                    // Input stays blocked while the player can choose from the recipe HUD.
                    blockPlayerInput = true;
                }
            }
            else
            {
                currentRecipe = null;
                blockPlayerInput = false;
            }
        }
    }

    public void HideAllBalloons()
    {
        HideAvailableInputBalloon();
        ShowDirtBalloon(false);
        ShowNoEnergyBalloon(false);
    }

    public void ShowAvailableInputBalloon()
    {
        if (this is ModuleDoor)
            return;

        // Lists each distinct input as an "Object-" key, only when the module needs an item, has
        // recipes and holds nothing.
        if (recipeBook && recipeBook.Recipes.Count > 0 && !storedItem && needsItem)
        {
            List<string> balloons = new List<string>();
            foreach (Recipe recipe in recipeBook.Recipes)
            {
                if (recipe != null && recipe.Input != null)
                {
                    string stringObjId = recipe.Input.GetComponent<GrabObject>().ObjectId;

                    if (!balloons.Contains("Object-" + stringObjId))
                    {
                        balloons.Add("Object-" + stringObjId);
                    }
                }
            }

            if (balloons.Count > 0)
            {
                tooltipBalloon.ShowBalloon(balloons.ToArray(), false, 0);
            }
        }
    }

    public void ShowDeniedBalloon()
    {
        if (this is ModuleDoor)
            return;

        tooltipBalloon.ShowBalloon("Denied", 0);
    }

    public void ShowNoEnergyBalloon(bool status = true)
    {
        if (this is ModuleDoor)
            return;

        // The no-energy balloon is shown only when no balloon is showing, so it never replaces
        // another one. It is hidden only if it is the current balloon.
        if (status && tooltipBalloon && !tooltipBalloon.isShowing && tooltipBalloon.currentBalloon != "NoEnergy")
        {
            tooltipBalloon.ShowBalloon("NoEnergy", 0);
        }
        else if (!status && tooltipBalloon && tooltipBalloon.isShowing && tooltipBalloon.currentBalloon == "NoEnergy")
        {
            tooltipBalloon.HideBalloon("NoEnergy");
        }
    }

    public void ShowDirtBalloon(bool status = true)
    {
        // Unlike the other balloon helpers, doors are not excluded here.
        if (status)
        {
            tooltipBalloon.ShowBalloon("DirtyWorkstation", 0);
        }
        else
        {
            tooltipBalloon.HideBalloon("DirtyWorkstation");
        }
    }

    public void HideAvailableInputBalloon()
    {
        if (this is ModuleDoor)
            return;

        tooltipBalloon.HideBalloon(string.Empty);
    }

    public override void Reset()
    {
        base.Reset();

        // On reset, the item is dropped into the world if configured. Otherwise it is just
        // forgotten.
        if (hasStoredItem && dropsStoredItemOnDeconstruct)
            storedItem.Ungrab();

        timer = 0;
        storedItem = null;
        currentRecipe = null;
        isProcessing = false;
        blockPlayerInput = false;
        HideProgressHUD();
    }

    [PunRPC]
    public virtual void DestroyStoredItems()
    {
        // Only the owner destroys the networked item. Every client clears its reference.
        if (hasStoredItem && storedItem.photonView.IsMine)
        {
            PhotonNetwork.Destroy(storedItem.photonView);
        }

        storedItem = null;
    }

    public virtual void ExpurgeStoredItems()
    {
        if (hasStoredItem)
        {
            // The owner pushes the item one unit along the module's forward before it is released,
            // so it lands in front of the module.
            if (photonView.IsMine)
                storedItem.transform.Translate(transform.forward * 1f, Space.World);

            storedItem.SetActiveRenderers(true);
            storedItem.Ungrab();

            storedItem = null;
        }
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write and read order must match: timer, processing flag, recipe index, cooldown.
        if (stream.IsWriting)
        {
            stream.SendNext(timer);
            stream.SendNext(IsProcessing);
            stream.SendNext(recipeIdx);
            stream.SendNext(moduleCooldownTimer);
        }
        else
        {
            timer = (float)stream.ReceiveNext();
            isProcessing = (bool)stream.ReceiveNext();

            int receiveRecipeIdx = (int)stream.ReceiveNext();
            // A received index is applied only when an item is stored and the index is inside the
            // local list. With 2 available recipes, an index of 3 is ignored.
            if (receiveRecipeIdx != recipeIdx && storedItem && currAvailableRecipies != null && currAvailableRecipies.Count > 0
                && receiveRecipeIdx >= 0 && receiveRecipeIdx < currAvailableRecipies.Count)
            {
                recipeIdx = receiveRecipeIdx;
                currentRecipe = currAvailableRecipies[recipeIdx];
            }

            moduleCooldownTimer = (float)stream.ReceiveNext();
        }
    }
}
