/*
 * Makes a networked scene object that players can pick up, carry, store in modules and drop, and
 * that can spoil or fall out of the level. A Grab RPC checks the object and player state.
 * AttachToPlayer then parents the object to a bone or the grab trigger, strips its physics and
 * hands Photon ownership to the grabber, and Ungrab reverses this through DetachFromPlayer. Each
 * unpaused frame, Update keeps held or stored objects pinned, runs the shelf-life countdown that
 * ends in Spoil, and refreshes the highlight. AddPhysics and RemovePhysics share a nullable flag
 * so repeated calls do nothing, and subclasses hook in through OnGrab and OnUngrab.
 */
using SelvoVik.OutOfSpace.UI;
using FMODUnity;
using HighlightingSystem;
using Photon.Pun;
using RewiredConsts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class GrabObject : MonoBehaviourPun, IPunObservable
{
    /// <summary>
    /// Grab ranks; grabPriority returns the enum's integer index, so Other is 7 and Enemy is 2.
    /// </summary>
    public enum Priorities
    {
        Broom,
        Bucket,
        Enemy,
        Fruit,
        Spray,
        Battery,
        Box,
        Other,
        Roomba
    }

    [SerializeField]
    private string objectId;
    public string ObjectId { get { return objectId; } set { objectId = value; } }
    public ObjectType ObjectType;

    /// <summary>
    /// Seconds an object may sit unheld before it spoils; zero or less turns spoiling off, since
    /// both the flies effect and Spoil require it to be positive.
    /// </summary>
    [Sirenix.OdinInspector.BoxGroup("Usage")] public float shelfLife;
    [Sirenix.OdinInspector.BoxGroup("Usage")] public GameObject spoilObjectPrefab;
    /// <summary>
    /// When set, collisions while the object is free on the floor spawn micro dirt on the owner's
    /// client.
    /// </summary>
    [Sirenix.OdinInspector.BoxGroup("Usage")] public bool dirtsFloor;

    /// <summary>
    /// Child transform name looked up on the grabbing character, with bonePosition and boneRotation
    /// as the held pose under it; an empty name pins the object half a unit in front of its parent
    /// instead.
    /// </summary>
    [Sirenix.OdinInspector.BoxGroup("Animation")] public string boneName;
    [Sirenix.OdinInspector.BoxGroup("Animation")] public Vector3 bonePosition;
    [Sirenix.OdinInspector.BoxGroup("Animation")] public Quaternion boneRotation;
    
    [Sirenix.OdinInspector.BoxGroup("Stored Position and Rotation")] public bool overrideStored;
    [Sirenix.OdinInspector.BoxGroup("Stored Position and Rotation")] public Vector3 overrideStoredPosition;
    [Sirenix.OdinInspector.BoxGroup("Stored Position and Rotation")] public Quaternion overrideStoredRotation;

    [SerializeField, EventRef, Sirenix.OdinInspector.FoldoutGroup("Audio")] string startSFX;
    [SerializeField, EventRef, Sirenix.OdinInspector.FoldoutGroup("Audio")] string pickUpSFX;
    [SerializeField, EventRef, Sirenix.OdinInspector.FoldoutGroup("Audio")] string dropSFX;
    [SerializeField, EventRef, Sirenix.OdinInspector.FoldoutGroup("Audio")] string placeSFX;

    // ########## Internal Data
    public Character whoIsGrabbing;
    /// <summary>
    /// Photon view ID of the grabber, written after a successful Grab and set to -1 by Ungrab.
    /// </summary>
    public int whoIsGrabbingViewID;
    [HideInInspector] public ModuleTooltipBalloon tooltipBalloon;
    [HideInInspector] public Module whatIsStoring;
    [HideInInspector] public int whatIsStoringViewID;
    [SerializeField]
    private bool showInfoWindow = true;

    public virtual int grabPriority { get { return (int)Priorities.Other; } }

    /// <summary>
    /// Counts down from shelfLife and is refilled by ResetShelfTime on grab and on drop.
    /// </summary>
    private float shelfLifeTimer;
    /// <summary>
    /// Decremented every unpaused frame while non-negative, so it settles just below zero.
    /// </summary>
    protected float usageTimer;
    protected float targetHighlight;
    protected float timerHighlight;
    protected bool outlineHighlight;
    /// <summary>
    /// Number of outstanding Highlight(true) requests; the object stays lit while this is above
    /// zero.
    /// </summary>
    protected int highlightCounter;
    /// <summary>
    /// Looks the component up on every access, so it reflects a Rigidbody added or destroyed by the
    /// physics methods.
    /// </summary>
    protected Rigidbody rbody { get { return GetComponent<Rigidbody>(); } }

    public bool isBeingGrabbed { get { return whoIsGrabbing != null; } }
    public bool IsBeingStored { get { return whatIsStoring != null; } }
    public bool IsNotOnTheFloor { get { return IsBeingStored || isBeingGrabbed; } }
    /// <summary>
    /// Depends only on hold and storage state and blockGrab; Grab itself checks the separate
    /// canBeGrabbed field instead.
    /// </summary>
    public bool CanBeGrabbed { get { return !IsNotOnTheFloor && !blockGrab; } }
    public bool ShowInfoWindow { get { return showInfoWindow; } set { showInfoWindow = value; } }

    protected bool canBeGrabbed = true;
    public bool blockGrab;
    public bool useStamina;
    public bool isLostInSpace;
    /// <summary>
    /// Static, so one mode is shared by every grabbable object.
    /// </summary>
    public static GrabMode grabMode = GrabMode.Priority;
    protected HighlightingSystem.Highlighter highlighter;
    private GameObject spoilEffect;
    /// <summary>
    /// Null until the first physics call, true with physics on, false with it off; this lets
    /// AddPhysics and RemovePhysics skip repeat calls.
    /// </summary>
    private bool? hasPhysics;
    public bool canTransferOwnership = true;
    [HideInInspector] public bool isBeingUsed;
    /// <summary>
    /// Captured in OnEnable and restored by Update on the owning client.
    /// </summary>
    public Vector3 originalScale;
    public string DropSFX { get { return dropSFX; } }
    public string PlaceSFX { get { return placeSFX; } }

    public enum GrabMode
    {
        None,
        Closest,
        Priority,
        Remote
    }

    protected virtual void OnGrab() { }
    protected virtual void OnUngrab() { }

    // --------------------------------------------------------

    virtual public void Start()
    {
        ResetShelfTime();
        highlighter = GetComponent<Highlighter>();
        AddPhysics();
        AudioManager.PlayOneShot(startSFX, transform.position);
        // Each object gets its own tooltip balloon as a child, created hidden.
        tooltipBalloon = (Instantiate(Resources.Load("TooltipBalloonHUD"), transform) as GameObject).GetComponent<ModuleTooltipBalloon>();
        tooltipBalloon.transform.localPosition = Vector3.zero;
        tooltipBalloon.canvas.SetActive(false);
    }

    void OnEnable()
    {
        originalScale = transform.localScale;
        PhotonNetwork.AddCallbackTarget(this);
    }

    void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    virtual public void Update()
    {
        // Any captured scale shorter than (1,1,1) is replaced: a scale of (0.5,0.5,0.5) has length
        // about 0.87, which is below about 1.73, so it becomes one.
        if (originalScale.magnitude < Vector3.one.magnitude)
        {
            originalScale = Vector3.one;
        }

        // Skipped while lost in space because the routine tweens the scale to zero and back; only
        // the owner restores the scale.
        if (isLostInSpace == false)
        {
            if (transform.localScale.magnitude != originalScale.magnitude && photonView.IsMine)
            {
                transform.localScale = originalScale;
            }
        }

        // Everything in this block waits while the game is paused; only the fall check below still
        // runs.
        if (!Singleton<LoopManager>.Instance.GamePaused)
        {
            // update at all times
            if (isBeingGrabbed || whatIsStoring != null)
            {
                RemovePhysics(true);
            }

            // forced ungrab when parented but neither grabbed nor stored
            if (transform.parent != null && !isBeingGrabbed && !IsBeingStored)
            {
                // Sent through the server to every client, and repeated each frame until the
                // parent is cleared.
                photonView.RPC("Ungrab", RpcTarget.AllViaServer);
            }

            if (isBeingGrabbed)
            {
                if (!string.IsNullOrEmpty(boneName))
                {
                    if (transform.localPosition != bonePosition || transform.localRotation != boneRotation)
                    {
                        transform.localRotation = boneRotation;
                        transform.localPosition = bonePosition;
                    }
                }
                else
                {
                    // Without a bone, the object is held at (0, 0, 0.5) in the parent's space.
                    transform.localPosition = Vector3.zero + Vector3.forward / 2;
                }
            }

            if (IsBeingStored)
            {
                // Energy cores keep their own placement; other modules snap the object to their
                // origin and keep only its yaw.
                if (!(whatIsStoring is ModuleEnergyCore))
                {
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.Euler(0, transform.localRotation.eulerAngles.y, 0);
                }
            }

            // update only when on the floor
            if (isBeingGrabbed == false)
            {
                // The countdown pauses inside a module that is processing; in an idle module the
                // flies and spoil checks still run, but the timer is not decremented.
                if(whatIsStoring == null || !whatIsStoring.IsProcessing)
                {
                    if (!IsBeingStored)
                    {
                        shelfLifeTimer -= Time.deltaTime;
                    }

                    // Example with shelfLife 30: flies appear after 25 seconds unheld and Spoil
                    // runs after 30. A grab or drop refills the timer, so the flies are removed on
                    // the next frame the timer is above 5.
                    if (spoilEffect == null && shelfLifeTimer < 5 && shelfLife > 0)
                    {
                        spoilEffect = Instantiate(Resources.Load<GameObject>("FX_FliesParticle"), Vector3.zero, Quaternion.identity, transform);
                        spoilEffect.transform.localPosition = Vector3.zero;
                    }
                    else if(spoilEffect != null && shelfLifeTimer > 5)
                    {
                        Destroy(spoilEffect);
                        spoilEffect = null;
                    }

                    if (shelfLife > 0 && shelfLifeTimer < 0)
                    {
                        if (spoilEffect != null) Destroy(spoilEffect);
                        Spoil();
                    }
                }
            }

            if (tooltipBalloon)
            {
                // Billboard: the balloon faces along the camera's forward direction.
                tooltipBalloon.transform.rotation = Quaternion.LookRotation(CameraManager.Instance.virtualCamera.transform.forward, Vector3.up);
            }

            if (usageTimer >= 0)
            {
                usageTimer -= Time.deltaTime;
            }

            UpdateHighlight();
        }

        // Runs even while paused; the flag stops it firing again until the routine ends.
        if(transform.position.y < -20 && isLostInSpace == false)
        {
            LostInSpace();
        }
    }

    /// <summary>
    /// Only the flag is set here; the direction is left to overrides.
    /// </summary>
    [PunRPC]
    public virtual void StartUse(Vector3 direction, PhotonMessageInfo info)
    {
        isBeingUsed = true;
    }

    [PunRPC]
    public virtual void StopUse(PhotonMessageInfo info)
    {
        isBeingUsed = false;
    }

    /// <summary>
    /// Resolves a Photon view ID to its Character, returning null when the view is not found or has
    /// no Character.
    /// </summary>
    public Character GrabbingPlayer(int playerViewID)
    {
        Character player = null;
        PhotonView pv = PhotonView.Find(playerViewID);

        if (pv)
        {
            player = pv.gameObject.GetComponent<Character>();
        }

        return player;
    }

    /// <summary>
    /// Runs on every client that receives the RPC, so each client checks its own copy of object and
    /// player state before attaching.
    /// </summary>
    [PunRPC]
    public void Grab(int playerViewID)
    {
        if (canBeGrabbed == false) return;
        if (isBeingGrabbed == true) return;
        if (isActiveAndEnabled == false) return;

        if (this is GrabObjectEnemy)
        {
            // Enemies whose Vulnerable activeTime has reached 0.5 are refused.
            if ((this as GrabObjectEnemy).enemy.Vulnerable.activeTime >= 0.5f) return;
        }

        Character player = GrabbingPlayer(playerViewID);
        if (!player) return;
        if (player.grabbing) return;
        if (player.IsInteractingWithModule) return;
        if (player.isSleeping) return;
        // A passed-out player can still pick up fruit.
        if (player.isPassedOut == true && (this is Fruit) == false) return;
        if (player.isShowering == true) return;

        // Grabs from more than 6 units away are refused, and the grabber's own client resets its
        // grab trigger.
        if (Vector3.Distance(player.transform.position, transform.position) > 6)
        {
            if (player.photonView.IsMine)
            {
                player.grabTrigger.Reset();
            }
            return;
        }

        AudioManager.PlayOneShot(pickUpSFX, transform.position);
        AttachToPlayer(player);
        whoIsGrabbingViewID = playerViewID;

    }

    public void AttachToPlayer(int playerViewID)
    {
        Character player = GrabbingPlayer(playerViewID);
        if (player)
        {
            AttachToPlayer(player);
        }
    }

    /// <summary>
    /// Sets whoIsGrabbing before anything else so the rest of the attach and OnGrab see the
    /// grabber.
    /// </summary>
    public void AttachToPlayer(Character player)
    {
        whoIsGrabbing = player;

        // A player holds one object at a time, so whatever they carry is dropped first; that drop
        // clears player.grabbing before it is reassigned below.
        if (whoIsGrabbing.grabbing)
        {
            whoIsGrabbing.grabbing.Ungrab();
        }

        // attach this to player
        player.grabbing = this;

        // Transform sync is switched off while parented so the network pose does not fight the
        // local hold pose; DetachFromPlayer turns it back on.
        PhotonTransformView[] transformViews = GetComponentsInChildren<PhotonTransformView>();
        foreach(PhotonTransformView t in transformViews)
        {
            t.enabled = false;
        }

        RemovePhysics(true);

        // Transform.Find matches a child path, so boneName must name a path under the player; if
        // nothing matches, the object goes on the grab trigger with no offset.
        Transform bone = player.transform.Find(boneName);

        if (bone == null)
        {
            transform.parent = player.grabTrigger.transform;
            transform.localRotation = Quaternion.Euler(0, 0, 0);
            transform.localPosition = Vector3.zero;
        } else
        {
            transform.parent = bone;
            transform.localRotation = boneRotation;
            transform.localPosition = bonePosition;
        }

        // Holding refills the shelf life and drops every pending highlight request to zero.
        ResetShelfTime();
        highlightCounter = 0;
        Highlight(false);

        if (showInfoWindow)
        {
            // Construction boxes show their furniture's info under a "Furniture-" key, and the
            // second argument is true when that item is not among the unlocked shop entries.
            if (this is ConstructionBox)
            {
                var id = "Furniture-" + (this as ConstructionBox).constructable.ObjectId;
                ConstructableShopData shopItem = ShopManager.Instance.UnlockedShopData.Find(c => c.ItemID == id);
                Singleton<UIManager>.Instance.ShowInfo(id, shopItem == null);
            }
            else
            {
                Singleton<UIManager>.Instance.ShowInfo("Object-" + objectId, false);
            }
        }

        // Every Photon view on the object and its children moves to the grabber's owner, so the
        // grabber's client drives the object while it is held.
        if (canTransferOwnership && player.photonView.Owner != this.photonView.Owner)
        {
            PhotonView[] grabbingPhotonViews = GetComponentsInChildren<PhotonView>();

            foreach (PhotonView v in grabbingPhotonViews)
            {
                v.TransferOwnership(player.photonView.Owner);
            }
        }

        OnGrab();
    }

    /// <summary>
    /// Clears use, detaches and resets both view IDs to -1; whatIsStoring is also cleared through
    /// DetachFromPlayer.
    /// </summary>
    [PunRPC]
    public void Ungrab()
    {
        StopUse(new PhotonMessageInfo());
        DetachFromPlayer();
        whoIsGrabbingViewID = -1;
        whatIsStoringViewID = -1;
    }

    public void DetachFromPlayer()
    {
        PhotonTransformView[] transformViews = GetComponentsInChildren<PhotonTransformView>();
        foreach (PhotonTransformView pView in transformViews)
        {
            pView.enabled = true;
        }

        // The classic transform view is looked up only on this object, not on its children.
        PhotonTransformViewClassic pViewClassic = GetComponent<PhotonTransformViewClassic>();
        if(pViewClassic != null)
        {
            pViewClassic.enabled = true;
        }

        AddPhysics();

        transform.parent = null;
        // The dropped object lands at the grabber's position; a broom moves only halfway from
        // where it was toward the grabber.
        if (whoIsGrabbing)
        {
            if(this is Broom)
            {
                Vector3 direction = (whoIsGrabbing.transform.position - transform.position) / 2;
                transform.position += direction;
            }
            else transform.position = whoIsGrabbing.transform.position;
            // Clears the grabber's hold and reach targets and resets its trigger so the next grab
            // starts fresh.
            whoIsGrabbing.grabbing = null;
            if (whoIsGrabbing.constructableInReach) whoIsGrabbing.constructableInReach.Highlight(false, whoIsGrabbing);
            whoIsGrabbing.constructableInReach = null;
            if (whoIsGrabbing.objectInReach) whoIsGrabbing.objectInReach.Highlight(false);
            whoIsGrabbing.objectInReach = null;
            whoIsGrabbing.grabTrigger.Reset();
        }
        whoIsGrabbing = null;
        whatIsStoring = null;
        ResetShelfTime();
        OnUngrab();
    }

    [PunRPC]
    public virtual void AddPhysics()
    {
        // Returns early only when physics is already on; a null flag on first use falls through.
        if (hasPhysics != null)  if (hasPhysics == true) return;

        hasPhysics = true;

        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider c in colliders)
        {
            // Triggers are left as they are; only solid colliders are switched.
            if (!c.isTrigger) c.enabled = true;
        }

        if (!rbody)
        {
            gameObject.AddComponent<Rigidbody>();
        }

        // Gives the object a heavy, high-drag body so it settles quickly; GrabObjectEnemy lowers
        // the drag after calling this.
        if (rbody != null)
        {
            rbody.drag = 10;
            rbody.angularDrag = 1;
            rbody.mass = 200;
        }
    }

    [PunRPC]
    public virtual void RemovePhysics(bool disableColliders = true)
    {
        // Returns early when physics is already off; Update calls this every frame while the
        // object is held or stored, so the flag keeps that cheap.
        if (hasPhysics != null) if (hasPhysics == false) return;
        hasPhysics = false;

        // Passing false keeps solid colliders enabled while the Rigidbody is still removed.
        if (disableColliders)
        {
            Collider[] colliders = GetComponentsInChildren<Collider>();
            foreach (Collider c in colliders)
            {
                if (!c.isTrigger) c.enabled = false;
            }
        }

        Destroy(gameObject.GetComponent<Rigidbody>());
    }

    public void ResetShelfTime()
    {
        shelfLifeTimer = shelfLife;
    }

    void Spoil()
    {
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/02_Trash/trash_decomposing", transform.position);

        // Without a spoil prefab the object just disappears. With one, every client shows the
        // burst locally, and only the master client spawns the networked remains and spreads their
        // dirt into the room holding this position.
        if (spoilObjectPrefab != null)
        {
            GameObject vfx = Instantiate(Resources.Load<GameObject>("FX_FoodExplosion"), Vector3.zero, Quaternion.identity);
            vfx.transform.position = transform.position;

            if (PhotonNetwork.IsMasterClient)
            {
                GameObject go = PhotonNetwork.InstantiateSceneObject(spoilObjectPrefab.name, transform.position, transform.rotation);

                var createExplosionDirtBelowOnce = go.GetComponent<CreateExplosionDirtBelowOnce>();
                if (createExplosionDirtBelowOnce)
                {
                    createExplosionDirtBelowOnce.Paint();
                    createExplosionDirtBelowOnce.SpreadDirt(Singleton<RoomManager>.Instance.GetRoomThatContains(transform.position));
                }
            }
        }

        // The owner destroys the networked object; other clients remove only this component.
        if (photonView.IsMine) PhotonNetwork.Destroy(this.photonView);
        else Destroy(this);
    }

    /// <summary>
    /// Ignored on clients that don't own the view.
    /// </summary>
    [PunRPC]
    void DestroySelf()
    {
        if (photonView.IsMine)
        {
            PhotonNetwork.Destroy(this.photonView);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (dirtsFloor && !IsNotOnTheFloor)
        {
            // Bumps at relative speeds of 0.08 or less leave no dirt.
            if (collision.relativeVelocity.magnitude <= 0.08f)
            {
                return;
            }
            // This runs on every client that sees the collision, so only the owner spawns the
            // dirt.
            if (photonView.IsMine) PhotonNetwork.Instantiate("ExplosionDirt-Micro", transform.position, Quaternion.identity);
        }
    }

    void OnDestroy()
    {
        RemovePhysics(true);
    }

    public void Highlight(bool active)
    {
        // Unity's overloaded null check catches calls on a destroyed object.
        if (this == null) return;
        if(gameObject == null) return;

        // Requests are counted so overlapping sources don't cancel each other: two true calls
        // followed by one false leave the counter at 1, still lit, and extra false calls stop at
        // 0.
        if (active)
        {
            highlightCounter++;
        } else
        {
            highlightCounter = Mathf.Max(highlightCounter - 1, 0);
        }

        targetHighlight = highlightCounter > 0 ? 1 : 0;
        outlineHighlight = highlightCounter > 0;

        Renderer[] allRenderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer r in allRenderers)
        {                       
            // Only materials whose shader names contain "PBR" take the shader highlight; accessing
            // material gives each renderer its own material instance.
            if (r.material.shader.name.Contains("PBR"))
            {
                if(r.material.IsKeywordEnabled("_Highlight") == false) r.material.EnableKeyword("_Highlight");

                r.material.SetFloat("_Highlight", targetHighlight);
            }
        }
    }

    /// <summary>
    /// Called each unpaused frame from Update; while the object is highlighted, it asks the
    /// highlighter to hover in the shared grab-object color.
    /// </summary>
    public void UpdateHighlight()
    {
        if (outlineHighlight)
        {
            highlighter.Hover(GameValues.Instance.highlightColorGrabobject);
        }
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
        }
    }

    /// <summary>
    /// The flag is set before the routine starts so the fall check in Update doesn't start it
    /// again.
    /// </summary>
    protected virtual void LostInSpace()
    {
        isLostInSpace = true;
        StartCoroutine(LostInSpaceRoutine());
    }

    protected virtual IEnumerator LostInSpaceRoutine()
    {
        // Scale is saved before the shrink so it can be restored on arrival.
        Vector3 localScale = transform.localScale;
        LeanTween.scale(gameObject, Vector3.zero, 0.2f).setEaseOutExpo();

        Instantiate(Resources.Load<GameObject>("StarBlink"), transform.position, Quaternion.identity);

        yield return new WaitForSeconds(0.3f);

        // Owned trash is destroyed instead of being delivered back.
        if (objectId == "Trash" && photonView.IsMine)
        {
            PhotonNetwork.Destroy(photonView);
            yield break;
        }

        var r = GetComponent<Rigidbody>();

        if (r)
        {
            r.velocity = Vector3.zero;
        }

        // Returns the object to a point within a unit-radius sphere around the shop delivery
        // point, timed to the portal effect's CallbackEvent.
        Vector3 instantiatePos = ShopManager.Instance.deliveryTransform.position + UnityEngine.Random.insideUnitSphere;

        GameObject vfx = Instantiate(Resources.Load<GameObject>("FX_ItemDeliveryPortal"), instantiatePos, ShopManager.Instance.deliveryTransform.rotation);
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/item_spawn", vfx.transform.position - Vector3.up);

        yield return new WaitForSeconds(vfx.GetComponent<CallbackEvent>().time);

        Destroy(vfx, 5f);

        LeanTween.scale(gameObject, localScale, 0.3f).setEaseOutExpo();
        transform.position = instantiatePos;

        yield return new WaitForSeconds(0.3f);

        // Clearing the flag lets Update resume restoring the scale and watching for falls.
        isLostInSpace = false;
    }

    public void SetActiveRenderers(bool status)
    {
        // Includes inactive children.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
        {
            r.enabled = status;
        }
    }
}
