/*
 * Provides a grabbable physics body that stands in for a dead player and is networked through
 * Photon. When it is created it reads the character's view ID from the instantiation data and
 * swaps the camera target from the character to itself. Start colors and labels its marker from
 * the character's player data. Each frame the owning client reads that player's Rewired input to
 * make the body hop and send pings, and a body nobody is grabbing is handed to the character's
 * owner. A cleaner or recycler module calls one of the RevivePlayer overloads, which restores the
 * character and has the owning client destroy this object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Photon.Pun;
using FMODUnity;
using Sirenix.OdinInspector;
using Rewired;

[RequireComponent(typeof(PhotonView), typeof(CustomSmoothMovementSync))]
public class PlayerDeadObject : GrabObject, IPunInstantiateMagicCallback
{
    [SerializeField] private GameObject dirtExplosionPrefab = null;


    /// <summary>
    /// View ID of the dead player's character. When it is -1, playerCharacter returns null. It is
    /// set from the instantiation data in Awake and again in OnPhotonInstantiate.
    /// </summary>
    public int playerViewID;

    public Text playerIdLabel;
    public Renderer playerIdArrow;

    [HideInInspector] public int playerID;


    [SerializeField]
    [FoldoutGroup("Audio", 1), EventRef]
    private string resurrectSFX;

    /// <summary>
    /// Rewired player of the character. It is taken in Start and fetched again in Update while
    /// null, and it drives hops, pings and rumble.
    /// </summary>
    private Player playerController;
    private Vector3 moveVector;

    /// <summary>
    /// Seconds left before the next hop is allowed; inputMaxTimer sets the gap between hops to 1 s.
    /// </summary>
    private float inputTimer;
    private float inputMaxTimer = 1;

    /// <summary>
    /// Seconds left before another ping may be sent; it is set to 1 after each ping.
    /// </summary>
    private float pingCooldown;

    // Tooltip Balloon
    private string[] balloons = { "Furniture-Cleaner", "Furniture-Recycler" };

    /// <summary>
    /// Records whether the body was in the camera target group at the last Update; it is cleared
    /// when the body is removed from the group.
    /// </summary>
    private bool onCamera = true;

    /// <summary>
    /// Looks the character up through Photon's view registry on every read rather than caching a
    /// reference.
    /// </summary>
    public Character playerCharacter
    {
        get
        {
            Character character = null;
            if (playerViewID != -1)
            {
                character = PhotonView.Find(playerViewID).gameObject.GetComponent<Character>();
            }
            if (character != null)
            {
                return character;
            }
            return null;
        }
    }

    private void Awake()
    {
        // The spawner must pass the character's view ID as the first instantiation datum, and it
        // must be a boxed int for this cast.
        playerViewID = (int)photonView.InstantiationData[0];
    }

    public override void Start()
    {
        var pc = playerCharacter as PlayerCharacter;
        // The label and the arrow share the player's color, indexed by ColorId into the
        // character's palette.
        playerIdLabel.color = pc.playerIdColors[pc.playerData.ColorId];
        playerIdArrow.material.color = pc.playerIdColors[pc.playerData.ColorId];

        if (photonView.IsMine)
        {
            // The local player sees a controller slot, e.g. ControllerId 0 shows "P1"; remote
            // clients see the nickname instead.
            playerIdLabel.text = "P" + (pc.playerData.ControllerId + 1);
        }
        else
        {
            playerIdLabel.text = pc.playerData.Nickname;
        }
        playerController = pc.rewiredPlayer;

        base.Start();
    }
    public override void AddPhysics()
    {
        base.AddPhysics();

        if (rbody != null)
        {
            // High linear drag stops hops quickly, while zero angular drag leaves spinning free.
            rbody.drag = 3;
            rbody.angularDrag = 0;
            rbody.mass = 1;
        }
    }

    public override void Update()
    {
        // While the body is being stored, only the first balloon is hidden; otherwise both
        // balloons are shown.
        if (IsBeingStored)
        {
            tooltipBalloon.HideBalloon(balloons[0]);
        }
        else
        {
            tooltipBalloon.ShowBalloon(balloons, false);
        }

        if (playerController == null)
        {
            playerController = (playerCharacter as PlayerCharacter).rewiredPlayer;
        }
        // Only the client that owns the character moves it, keeping the character's position on
        // the body.
        if (playerCharacter.photonView.IsMine)
        {
            playerCharacter.transform.position = transform.position;
        }

        if (rbody)
        {
            // Pausing freezes all motion and rotation. Unpausing clears every constraint, so
            // constraints set elsewhere do not survive a pause.
            if (Singleton<LoopManager>.Instance.GamePaused)
            {
                rbody.constraints = RigidbodyConstraints.FreezeAll;
            }
            else
            {
                rbody.constraints = RigidbodyConstraints.None;
            }
        }

        if (rbody != null)
        {
            // The body stays in the camera target group while it uses gravity and is not lost in
            // space; otherwise it is removed from the group.
            if (rbody.useGravity && !isLostInSpace)
            {
                if (!onCamera)
                {
                    onCamera = true;
                    if (CameraManager.Instance.targetGroup.FindMember(transform) == -1)
                    {
                        CameraManager.Instance.targetGroup.AddMember(transform);
                    }
                }
                if (CameraManager.Instance.targetGroup.FindMember(transform) == -1)
                {
                    CameraManager.Instance.targetGroup.AddMember(transform);
                }

                // Transfers the body and every child view to the character's owner, so that
                // client's input simulates it.
                if (!isBeingGrabbed && canTransferOwnership && playerCharacter.photonView.Owner != photonView.Owner)
                {
                    PhotonView[] pvs = GetComponentsInChildren<PhotonView>();
                    foreach (PhotonView pv in pvs)
                    {
                        pv.TransferOwnership(playerCharacter.photonView.Owner);
                    }
                }
            }
            else
            {
                CameraManager.Instance.targetGroup.RemoveMember(transform);
                onCamera = false;
            }
        }

        if (photonView.IsMine && !Singleton<LoopManager>.Instance.GamePaused)
        {
            if (rbody != null && rbody.useGravity)
            {
                bool controllerIsMoving = false;
                if (playerController != null && !isBeingGrabbed)
                {
                    moveVector.x = playerController.GetAxis("MoveHorizontal");
                    moveVector.y = 0;
                    moveVector.z = playerController.GetAxis("MoveVertical");
                    controllerIsMoving = moveVector.x != 0 || !(moveVector.z == 0);
                    moveVector = Vector3.ClampMagnitude(moveVector, 3f);
                    // Rotates the input 45° about Y, then lifts it by 2. For example, full right
                    // (1,0,0) becomes about (0.71, 2, -0.71), which the hop scales by 120 to a
                    // force of about (85, 240, -85).
                    moveVector = Quaternion.Euler(0, 45, 0) * moveVector;
                    moveVector += Vector3.up * 2;
                }

                // The timer counts down and an overshoot below 0 is snapped to 0 on the next
                // frame; a hop can only start on a frame where the timer is exactly 0.
                if (inputTimer > 0)
                {
                    inputTimer -= Time.deltaTime;
                }
                else if (inputTimer < 0)
                {
                    inputTimer = 0;
                }
                if (inputTimer == 0)
                {
                    if (controllerIsMoving)
                    {
                        rbody.ResetInertiaTensor();
                        rbody.AddForce(moveVector * 120);
                        // Integer Random.Range excludes its maximum, so each torque axis is drawn
                        // from -50 to 49, making each hop tumble differently.
                        rbody.AddTorque(new Vector3(Random.Range(-50, 50), Random.Range(-50, 50), Random.Range(-50, 50)));

                        // Rumble follows the "rumble" preference, which is on by default.
                        if (PlayerPrefs.GetInt("rumble", 1) > 0)
                        {
                            playerController.SetVibration(0, 0.4f, 0.1f);
                        }
                        inputTimer = inputMaxTimer;
                    }
                }
            }
            // Uses the same countdown scheme as inputTimer, allowing at most one ping per second.
            if (pingCooldown > 0)
            {
                pingCooldown -= Time.deltaTime;
            }
            else if (pingCooldown < 0)
            {
                pingCooldown = 0;
            }
            if (playerController != null && playerController.GetButton("Ping") && pingCooldown == 0)
            {
                // Sends the ping to all clients through the character's view, targeting this
                // body's view with an offset of 0.5 up.
                playerCharacter.photonView.RPC("CreatePingOffset", RpcTarget.All, photonView.ViewID, new Vector3(0, 0.5f, 0));

                pingCooldown = 1;
            }
            if (playerController != null && playerController.GetAnyButtonDown() && PlayerPrefs.GetInt("rumble", 1) > 0)
            {
                playerController.SetVibration(0, 0.4f, 0.1f);
            }
        }

        base.Update();
    }

    public void RevivePlayer(ModuleCleaner cleaner)
    {
        // A head swapped while dead, as in LostInSpace, is cleared and reports the "NewFriend"
        // achievement.
        if ((playerCharacter as PlayerCharacter).changedHead)
        {
            (playerCharacter as PlayerCharacter).changedHead = false;
            Singleton<AchievementsManager>.Instance.ReportAchievement("NewFriend");
        }
        playerCharacter.gameObject.SetActive(true);
        playerCharacter.dead = false;
        playerCharacter.charAnimator.SetBool("isDead", false);
        playerCharacter.playerStamina.UpdateFatigue(0, true);
        playerCharacter.playerStamina.UpdateHunger(0, true);
        playerCharacter.isSleeping = false;
        playerCharacter.isPassedOut = false;
        CameraManager.Instance.targetGroup.AddMember(playerCharacter.transform);
        playerCharacter.GetComponent<PlayerStats>().ResetHitAnimation();

        // Unity reports a destroyed component as null. If this object is already gone, the
        // character is still restored but the sound, destroy and tension steps are skipped.
        if (this == null)
            return;

        AudioManager.PlayOneShot(resurrectSFX, transform.position);
        if (photonView.IsMine)
        {
            PhotonNetwork.Destroy(photonView);
        }
        // On the cleaner path, only the master client adds tension.
        if (PhotonNetwork.IsMasterClient)
        {
            Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerIsCleanedTension);
        }
    }

    /// <summary>
    /// Unlike the cleaner path, this variant calls UpdateDirt(0, true), moves the character to the
    /// recycler's store transform and then applies DirtinessIncreasePerCheck. Tension here is added
    /// by this object's owner.
    /// </summary>
    public void RevivePlayer(ModuleRecycler recycler)
    {
        if ((playerCharacter as PlayerCharacter).changedHead)
        {
            (playerCharacter as PlayerCharacter).changedHead = false;
            Singleton<AchievementsManager>.Instance.ReportAchievement("NewFriend");
        }
        playerCharacter.gameObject.SetActive(true);
        playerCharacter.playerStamina.UpdateDirt(0, true);
        playerCharacter.dead = false;
        playerCharacter.charAnimator.SetBool("isDead", false);
        playerCharacter.playerStamina.UpdateFatigue(0, true);
        playerCharacter.playerStamina.UpdateHunger(0, true);
        playerCharacter.isSleeping = false;
        playerCharacter.isPassedOut = false;

        AudioManager.PlayOneShot(resurrectSFX, transform.position);

        playerCharacter.transform.position = recycler.storeTransform.position;
        playerCharacter.playerStamina.UpdateDirt((int)GameValues.Instance.DirtinessIncreasePerCheck);
        // The recycler's user also gets that dirt amount when their dirtiness is at or below zero.
        if (recycler.WhoIsUsing && recycler.WhoIsUsing.playerStamina.currentDirtiness <= 0)
        {
            recycler.WhoIsUsing.playerStamina.UpdateDirt((int)GameValues.Instance.DirtinessIncreasePerCheck);
		}
		// Each client running this method spawns the dirt burst locally, 2.5 up, at 75% of the
		// prefab's scale.
		GameObject explosion = Instantiate(dirtExplosionPrefab, transform.position + Vector3.up * 2.5f, transform.rotation);
        explosion.transform.localScale = explosion.transform.localScale * 0.75f;

		if (photonView.IsMine)
        {
            PhotonNetwork.Destroy(photonView);

            Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerIsCleanedTension);
        }
        CameraManager.Instance.targetGroup.AddMember(playerCharacter.transform);
        playerCharacter.GetComponent<PlayerStats>().ResetHitAnimation();
    }

    void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info)
    {
        playerViewID = (int)photonView.InstantiationData[0];
        // Photon calls this on creation; the camera stops following the character and follows the
        // body instead.
        CameraManager.Instance.targetGroup.RemoveMember(playerCharacter.transform);
        CameraManager.Instance.targetGroup.AddMember(transform);
    }

    protected override void LostInSpace()
    {
        (playerCharacter as PlayerCharacter).ChangeHead("BucketGroup");
        rbody.ResetInertiaTensor();
        rbody.velocity = Vector3.zero;
        rbody.angularVelocity = Vector3.zero;
        base.LostInSpace();
    }

}
