/*
 * Drives one networked, player-controlled character over Photon: on the owning client, Update
 * reads Rewired actions into input fields (GetInput), then ProcessInput turns them into RPCs for
 * the shop, held items, modules, deconstruction, petting and pings. FixedUpdate integrates
 * velocity into Rigidbody moves and animates for the owner, while remote copies only animate from
 * their position change every fifth physics step. OnPhotonInstantiate registers the character with
 * MultiplayerManager, binds a Rewired player only for the local owner, and applies colour and
 * head. Four state flags are synced through OnPhotonSerializeView, and quarantine and death run as
 * RPCs on all clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelvoVik.OutOfSpace.Entities;
using SelvoVik.OutOfSpace.Gameplay;
using SelvoVik.OutOfSpace.UI;
using SelvoVik.OutOfSpace.Utils;
using FMODUnity;
using Photon.Pun;
using Rewired;
using Rewired.ControllerExtensions;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

[RequireComponent(typeof(PlayerStats))]
public class PlayerCharacter : Character, IPunObservable, IPunInstantiateMagicCallback
{
	/// <summary>
	/// Index among this client's local characters, set in OnPhotonInstantiate and 0 on remote
	/// copies; it indexes lightColorDualshock and stat tracking.
	/// </summary>
	[BoxGroup("Player", true, false, 0)]
	public int playerIDLocal;

	/// <summary>
	/// Position in MultiplayerManager.playerCharacters at the moment this copy registered on this
	/// client.
	/// </summary>
	[BoxGroup("Player", true, false, 0)]
	public int playerID;

	/// <summary>
	/// Seconds loaded into interactionCooldownTimer by StartGlobalCooldown; while that timer runs,
	/// an interact press is only logged.
	/// </summary>
	public float globalInteractionCooldown;

	[BoxGroup("Movement", true, false, 0)]
	public float acceleration;

	[BoxGroup("Movement", true, false, 0)]
	public float friction;

	[BoxGroup("Movement", true, false, 0)]
	public float moveSpeedWhileUsingItem;

	[BoxGroup("Dash", true, false, 0)]
	public float dashSpeed;

	[BoxGroup("Dash", true, false, 0)]
	public float dashCooldown;

	/// <summary>
	/// Indexed by playerData.ColorId, so it needs an entry for every colour id in use;
	/// playerIdColors follows the same rule.
	/// </summary>
	[BoxGroup("Player ID", true, false, 0)]
	public List<Material> playerIdMaterials;

	[BoxGroup("Player ID", true, false, 0)]
	public List<Renderer> playerIdRenderers;

	[BoxGroup("Player ID", true, false, 0)]
	public Text playerIdLabel;

	[BoxGroup("Player ID", true, false, 0)]
	public Renderer playerIdArrow;

	[BoxGroup("Player ID", true, false, 0)]
	public List<Color> playerIdColors;

	[BoxGroup("Player ID", true, false, 0)]
	public Renderer playerIdHUD;

	/// <summary>
	/// Indexed by playerIDLocal, so it needs an entry per local player.
	/// </summary>
	[BoxGroup("Player ID", true, false, 0)]
	public List<Color> lightColorDualshock;

	[BoxGroup("Player ID", true, false, 0)]
	[SerializeField]
	private Transform headsParent;

	private List<GameObject> playerHeads;

	/// <summary>
	/// Null on remote copies, which makes Update skip input handling for them.
	/// </summary>
	[HideInInspector]
	public Rewired.Player rewiredPlayer;

	public PlayerData playerData;

	/// <summary>
	/// World-space velocity kept by ProcessMovement; it also drives animation speed and the
	/// direction passed to StartUse.
	/// </summary>
	public Vector3 velocity;

	protected Rigidbody rigidbody;

	public bool IsOutside = true;

	protected float dashTimer;

	public Cell lastDirtGridWalked;

	protected Vector3 moveVector;

	/// <summary>
	/// The raw move inputs of the previous two frames, kept by GetFixedDirection; the look fields
	/// below work the same way.
	/// </summary>
	private Vector3 lastMoveInput = Vector3.zero;

	private Vector3 oldestMoveInput = Vector3.zero;

	protected Vector3 lookVector;

	private Vector3 lastLookInput = Vector3.zero;

	private Vector3 oldestLookInput = Vector3.zero;

	protected bool inputBack;

	protected bool inputInteractPressed;

	protected bool inputInteract;

	protected bool inputDash;

	protected bool inputNavigateRight;

	protected bool inputNavigateLeft;

	protected bool inputNextCategory;

	protected bool inputPreviousCategory;

	protected bool inputDeconstructPressed;

	protected bool inputDeconstructStart;

	protected bool inputDeconstructStop;

	protected bool inputInfo;

	protected bool inputInfoPressed;

	protected bool inputUse;

	protected bool inputUseDown;

	protected bool inputShop;

	protected bool inputPing;

	/// <summary>
	/// Counts down in ProcessInput; a ping resets it to 0.7 s, so held ping input fires at most
	/// once per 0.7 s.
	/// </summary>
	protected float pingTimer;

	private float interactionCooldownTimer;

	public bool InQuarantine;

	/// <summary>
	/// Set by SetQuarantine(true) and counted down only by the owner; going negative triggers the
	/// end-of-quarantine RPCs.
	/// </summary>
	private float quarantineTimer;

	public bool isPetting;

	protected bool useMouse;

	protected Controller lastActiveController;

	/// <summary>
	/// Set after a grab or a pickup so the held item isn't used until use input is released (Fruit
	/// is exempt); cleared after StopUse is sent.
	/// </summary>
	protected bool justGrabbed;

	public bool changedHead;

	private StudioListener listener;

	private Renderer[] renderers;

	private float timer;

	/// <summary>
	/// Physics-step counter that throttles animation on remote copies.
	/// </summary>
	private int count;

	/// <summary>
	/// Last module in reach while not busy, so that while busy the character can still cancel or
	/// deconstruct that module.
	/// </summary>
	private Module lastModule;

	public bool isDashing
	{
		get
		{
			return dashTimer < dashCooldown;
		}
	}

	public Controller LastActiveController
	{
		get
		{
			return lastActiveController;
		}
	}

	/// <summary>
	/// True while any listed animator state or a module interaction is active; ProcessInput then
	/// stops updating lastModule from moduleInReach.
	/// </summary>
	public bool stillBusy
	{
		get
		{
			return charAnimator.GetBool("isOpening") || charAnimator.GetBool("isSleepingFloor") || charAnimator.GetBool("isSleepingArmchair") || charAnimator.GetBool("isSleepingBed") || charAnimator.GetBool("isSleepingCouch") || charAnimator.GetBool("isRecycling") || charAnimator.GetBool("isHungry") || isInteractingWithModule;
		}
	}

	/// <summary>
	/// dashTimer starts equal to dashCooldown, which keeps isDashing false at spawn.
	/// </summary>
	public override void Start()
	{
		base.Start();
		listener = GetComponent<StudioListener>();
		rigidbody = GetComponent<Rigidbody>();
		dashTimer = dashCooldown;
	}

	private void Awake()
	{
		// Cached once so the quarantine RPCs can recolour every renderer under the animator.
		renderers = charAnimator.GetComponentsInChildren<Renderer>();
		playerHeads = new List<GameObject>();
		foreach (Transform item in headsParent)
		{
			if (!item.name.Contains("Character"))
			{
				playerHeads.Add(item.gameObject);
			}
		}
	}

	private void OnEnable()
	{
		// Registers for Photon callbacks only while enabled; Die deactivates the object, which
		// unregisters it through OnDisable.
		PhotonNetwork.AddCallbackTarget(this);
	}

	private void OnDisable()
	{
		PhotonNetwork.RemoveCallbackTarget(this);
	}

	/// <summary>
	/// Runs two seconds after the quarantine material reset and clears quarantine on every client
	/// through the server.
	/// </summary>
	private IEnumerator RemoveQuarantine()
	{
		yield return new WaitForSeconds(2f);
		base.photonView.RPC("SetQuarantine", RpcTarget.AllViaServer, false);
	}

	public override void Update()
	{
		base.Update();
		if (base.photonView.IsMine)
		{
			// Reset fires only once the timer is negative: with 0.01 s left and a 0.016 s frame it
			// becomes -0.006, and the next frame clamps it to 0 and sends the RPCs. At exactly 0
			// neither branch runs again.
			if (quarantineTimer > 0f)
			{
				quarantineTimer -= Time.deltaTime;
			}
			else if (quarantineTimer < 0f)
			{
				quarantineTimer = 0f;
				base.photonView.RPC("SetQuarantineMaterial", RpcTarget.AllViaServer, 0f);
				StartCoroutine(RemoveQuarantine());
			}
			if (interactionCooldownTimer > 0f)
			{
				interactionCooldownTimer -= Time.deltaTime;
			}
			else if (interactionCooldownTimer < 0f)
			{
				interactionCooldownTimer = 0f;
			}
		}
		// Input is read and handled only for the owning, living character with a bound Rewired
		// player, and never while paused or soft-paused.
		if (!LoopManager.Instance.GamePaused && !LoopManager.Instance.gameSoftPaused && !dead && base.photonView.IsMine && rewiredPlayer != null)
		{
			GetInput();
			ProcessInput();
		}
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		if (LoopManager.Instance.GamePaused)
		{
			return;
		}
		// Remote copies skip movement because their transforms come from the network; they animate
		// whenever count passes 3, so every fifth step after the reset.
		if (base.photonView.IsMine)
		{
			ProcessMovement();
			ProcessAnimation();
		}
		else if (count++ > 3)
		{
			count = 0;
			ProcessAnimation();
		}
	}

	/// <summary>
	/// Smooths stick release: with zero input, two nonzero previous inputs and a sign flip on x or
	/// z between them, it returns the older input instead of zero. For example, last (-0.3,0,0) and
	/// oldest (0.8,0,0) give (0.8,0,0). The result is clamped to length 1 and rotated 45° about Y,
	/// and the history always stores the raw input.
	/// </summary>
	private Vector3 GetFixedDirection(Vector3 input, ref Vector3 oldest, ref Vector3 last)
	{
		Vector3 vector = ((!(input == Vector3.zero) || !(last != Vector3.zero) || !(oldest != Vector3.zero) || (!(last.x > 0f) || !(oldest.x < 0f)) && (!(last.x < 0f) || !(oldest.x > 0f)) && (!(last.z < 0f) || !(oldest.z > 0f)) && (!(last.z > 0f) || !(oldest.z < 0f))) ? Vector3.ClampMagnitude(input, 1f) : Vector3.ClampMagnitude(oldest, 1f));
		vector = Quaternion.Euler(0f, 45f, 0f) * vector;
		oldest = last;
		last = input;
		return vector;
	}

	private void GetInput()
	{
		// DebugOptions is loaded from Resources on every call; NoJoystick strips all joysticks
		// from this player.
		if (Resources.Load<DebugOptions>("DebugOptions").NoJoystick)
		{
			rewiredPlayer.controllers.Joysticks.Clear();
		}
		Vector3 input = default(Vector3);
		// While stunned the move x axis is inverted but z is not; the look axes below invert both.
		input.x = (stunned ? (0f - rewiredPlayer.GetAxis(0)) : rewiredPlayer.GetAxis(0));
		input.y = 0f;
		input.z = rewiredPlayer.GetAxis(1);
		moveVector = GetFixedDirection(input, ref oldestMoveInput, ref lastMoveInput);
		lastActiveController = rewiredPlayer.controllers.GetLastActiveController();
		if (lastActiveController != null)
		{
			// With no active controller, mouse/keyboard mode is assumed, and ProcessMovement then
			// ignores the look vector for rotation.
			useMouse = lastActiveController.type == ControllerType.Mouse || lastActiveController.type == ControllerType.Keyboard;
		}
		else
		{
			useMouse = true;
		}
		input.x = (stunned ? (0f - rewiredPlayer.GetAxis(27)) : rewiredPlayer.GetAxis(27));
		input.y = 0f;
		input.z = (stunned ? (0f - rewiredPlayer.GetAxis(28)) : rewiredPlayer.GetAxis(28));
		lookVector = GetFixedDirection(input, ref oldestLookInput, ref lastLookInput);
		// The held state and the press-this-frame state of the same action are kept separately:
		// hold-to-use modules read the first, and most actions read the second.
		inputInteractPressed = rewiredPlayer.GetButton(3);
		inputInteract = rewiredPlayer.GetButtonDown(3);
		inputBack = rewiredPlayer.GetButtonDown(9);
		inputDash = rewiredPlayer.GetButtonDown(4);
		// Action 9 also feeds inputBack, so one press can count as both back and a deconstruct
		// short press.
		inputDeconstructStart = rewiredPlayer.GetButtonShortPressDown(9);
		inputDeconstructStop = rewiredPlayer.GetButtonShortPressUp(9);
		inputDeconstructPressed = rewiredPlayer.GetButtonShortPress(9);
		inputInfo = rewiredPlayer.GetButtonDown(12);
		inputInfoPressed = rewiredPlayer.GetButton(12);
		inputNavigateRight = rewiredPlayer.GetButtonDown(10);
		inputNavigateLeft = rewiredPlayer.GetButtonDown(11);
		inputNextCategory = rewiredPlayer.GetButtonDown(15);
		inputPreviousCategory = rewiredPlayer.GetButtonDown(16);
		inputShop = rewiredPlayer.GetButtonDown(21);
		inputUse = rewiredPlayer.GetButton(13);
		inputUseDown = rewiredPlayer.GetButtonDown(13);
		inputPing = rewiredPlayer.GetButton(22);
	}

	private void StartGlobalCooldown()
	{
		// A running cooldown is never restarted or extended; Update clamps overshoot to exactly 0
		// so this check can pass again.
		if (interactionCooldownTimer == 0f)
		{
			interactionCooldownTimer = globalInteractionCooldown;
		}
	}

	/// <summary>
	/// Sets isPetting, which blocks ProcessInput and ProcessMovement until the end.
	/// </summary>
	private IEnumerator PetTheDog(Dog dog)
	{
		isPetting = true;
		// Each frame covers 10% of the remaining gap, e.g. 3.0 → 2.7 → 2.43…, until within 1.6
		// units.
		while (Vector3.Distance(base.transform.position, dog.transform.position) > 1.6f)
		{
			base.transform.position += (dog.transform.position - base.transform.position) * 0.1f;
			yield return 1;
		}
		// If too close, it backs off by 10% per frame, e.g. 1.0 → 1.1 → 1.21 → 1.331 → 1.464,
		// stopping at 1.4 or more.
		while (Vector3.Distance(base.transform.position, dog.transform.position) < 1.4f)
		{
			base.transform.position -= (dog.transform.position - base.transform.position) * 0.1f;
			yield return 1;
		}
		base.transform.LookAt(dog.transform);
		// LookAt may tilt the character; keeping only the yaw keeps it upright.
		Vector3 eulerAngles = new Vector3(0f, base.transform.rotation.eulerAngles.y, 0f);
		base.transform.rotation = Quaternion.Euler(eulerAngles);
		dog.photonView.RPC("WhosTheGoodBoy", RpcTarget.AllViaServer, base.transform.position);
		charAnimator.SetBool("isPetting", true);
		yield return new WaitForSeconds(3.5f);
		charAnimator.SetBool("isPetting", false);
		isPetting = false;
	}

	/// <summary>
	/// Runs once per owner frame after GetInput. The branches are exclusive and checked in priority
	/// order: shop toggle, shop navigation, cooldown, grab, dog, module, and then a held item
	/// alone. ProcessInfo runs only when no early return happens.
	/// </summary>
	private void ProcessInput()
	{
		// A passed-out or sleeping player cancels processing only on the module it was using, and
		// handles no other input.
		if (isPassedOut || isSleeping)
		{
			if (lastModule != null && lastModule.WhoIsUsing == this)
			{
				lastModule.photonView.RPC("CancelProcessing", RpcTarget.All);
			}
			return;
		}
		if (moduleInReach != null && !stillBusy)
		{
			lastModule = moduleInReach;
		}
		else if (stillBusy)
		{
			// While busy, the deconstruct target is forced to the remembered module, so
			// deconstruct input still acts on it.
			constructableInReach = lastModule;
		}
		if (isPetting)
		{
			return;
		}
		pingTimer -= Time.deltaTime;
		if (inputPing && ShopManager.Instance.whoIsUsingPhotonId != base.photonView.ViewID && pingTimer <= 0f)
		{
			base.photonView.RPC("CreatePing", RpcTarget.All, base.photonView.ViewID);
			pingTimer = 0.7f;
		}
		// An interact press on a quarantined constructable that forbids quarantine use drops the
		// whole frame's input, unless ping, shop or back is also pressed.
		if (!inputPing && !inputShop && !inputBack && inputInteract && (bool)constructableInReach && constructableInReach.InQuarantine && !constructableInReach.canBeUsedWhileInQuarantine)
		{
			return;
		}
		if (inputShop)
		{
			if (ShopManager.Instance.beingUsed)
			{
				if (ShopManager.Instance.whoIsUsing == this)
				{
					ShopManager.Instance.photonView.RPC("HideRecipeHUD", RpcTarget.All);
				}
			}
			else
			{
				// The shop is toggled here; opening it sends a random int along with the view id
				// and stops the character.
				ShopManager.Instance.photonView.RPC("ShowRecipeHUD", RpcTarget.All, base.photonView.ViewID, UnityEngine.Random.Range(0, int.MaxValue));
				velocity = Vector3.zero;
			}
		}
		else if (ShopManager.Instance.beingUsed && ShopManager.Instance.whoIsUsing == this)
		{
			if (inputInteract)
			{
				ShopManager.Instance.photonView.RPC("CheckItemPurchase", RpcTarget.AllViaServer);
			}
			else if (inputUseDown)
			{
				ShopManager.Instance.photonView.RPC("ChangeSkin", RpcTarget.AllViaServer);
			}
			else if (inputNextCategory)
			{
				ShopManager.Instance.photonView.RPC("ShowNextRecipeCategory", RpcTarget.All);
			}
			else if (inputPreviousCategory)
			{
				ShopManager.Instance.photonView.RPC("ShowPreviousRecipeCategory", RpcTarget.All);
			}
			else if (inputNavigateRight)
			{
				ShopManager.Instance.photonView.RPC("ShowNextRecipe", RpcTarget.All);
			}
			else if (inputNavigateLeft)
			{
				ShopManager.Instance.photonView.RPC("ShowPreviousRecipe", RpcTarget.All);
			}
			else if (inputBack)
			{
				ShopManager.Instance.photonView.RPC("HideRecipeHUD", RpcTarget.All);
			}
		}
		else if (interactionCooldownTimer > 0f && inputInteract)
		{
			UnityEngine.Debug.Log(interactionCooldownTimer);
		}
		else if (!isInteractingWithModule && !isGrabbing && (bool)objectInReach && !objectInReach.isBeingGrabbed && inputInteract && !stunned && !objectInReach.IsBeingStored)
		{
			StartGlobalCooldown();
			objectInReach.photonView.RPC("Grab", RpcTarget.AllViaServer, base.photonView.ViewID);
			Singleton<PlayerStatsManager>.Instance.UpdateTracking(playerIDLocal, StatType.ItemsGrabbed, 1);
			justGrabbed = true;
			UpdateGrabbingAnimation();
		}
		else if ((bool)dogInReach && inputInteract && dogInReach.outlineHighlight)
		{
			StartCoroutine(PetTheDog(dogInReach));
		}
		else if ((bool)moduleInReach && !inputUse || isInteractingWithModule)
		{
			if (moduleInReach.cooldownAvailable)
			{
				if (isGrabbing)
				{
					// Releasing use while near a module stops any use of the held item.
					if (!inputUse)
					{
						if (grabbing.isBeingUsed || justGrabbed)
						{
							grabbing.photonView.RPC("StopUse", RpcTarget.AllViaServer);
						}
						if (justGrabbed)
						{
							justGrabbed = false;
						}
					}
					if (grabbing.isBeingUsed)
					{
						// While the held item is in use, the frame ends here, skipping ProcessInfo
						// as well.
						return;
					}
					if (inputInteract && moduleInReach.HasRecipe(grabbing) && !moduleInReach.IsDeconstructing && moduleInReach.isActiveAndEnabled)
					{
						StartGlobalCooldown();
						// The player stays locked in only if the module blocks input and this
						// player is its user or it shows a recipe HUD.
						isInteractingWithModule = moduleInReach.BlockPlayerInput && (moduleInReach.WhoIsUsing == this || moduleInReach.showRecipeHUD);
						// An unpowered module that needs an outlet cancels the interaction without
						// storing or swapping.
						if (moduleInReach.needsPowerToInteract && moduleInReach.needPowerOutlet && inputInteract && !moduleInReach.isPowered)
						{
							isInteractingWithModule = false;
						}
						else if (!moduleInReach.dontAllowSwap && moduleInReach.hasStoredItem && !moduleInReach.IsProcessing && !moduleInReach.isShowingRecipeHUD)
						{
							moduleInReach.photonView.RPC("SwapItem", RpcTarget.AllViaServer, base.photonView.ViewID, grabbing.photonView.ViewID);
						}
						else if (moduleInReach is ModuleRefrigerator)
						{
							// A refrigerator accepts the item only if it is free or already used
							// by this player.
							if ((moduleInReach.WhoIsUsing == null || moduleInReach.WhoIsUsing == this) && moduleInReach.canStoreItem)
							{
								moduleInReach.photonView.RPC("StoreItem", RpcTarget.AllViaServer, grabbing.photonView.ViewID);
							}
							else
							{
								isInteractingWithModule = false;
							}
						}
						else if (moduleInReach.canStoreItem)
						{
							moduleInReach.photonView.RPC("StoreItem", RpcTarget.AllViaServer, grabbing.photonView.ViewID);
						}
						UpdateGrabbingAnimation();
					}
					else if (inputInteract && moduleInReach is ModuleDoor)
					{
						// With an item in hand, a door opens, ends the interaction and makes the
						// character drop the item.
						StartGlobalCooldown();
						moduleInReach.BlockPlayerInput = false;
						moduleInReach.photonView.RPC("ActivateModule", RpcTarget.AllViaServer, base.photonView.ViewID);
						isInteractingWithModule = false;
						DropItem();
					}
					else if (inputBack)
					{
						// Back hands the item to a free, reachable character and otherwise drops
						// it.
						if (characterInReach != null && !characterInReach.isGrabbing && !characterInReach.IsInteractingWithModule)
						{
							GiveItem(characterInReach);
						}
						else
						{
							DropItem();
						}
					}
					else if (inputInteract && characterInReach != null && characterInReach.outlineHighlight && !characterInReach.isGrabbing && !characterInReach.IsInteractingWithModule)
					{
						GiveItem(characterInReach);
					}
				}
				else
				{
					// With empty hands, the lock-in holds only while this player is the module's
					// user and the module blocks input; movement animation is zeroed during it.
					isInteractingWithModule = moduleInReach.BlockPlayerInput && moduleInReach.WhoIsUsing == this;
					if (isInteractingWithModule)
					{
						charAnimator.SetBool("isMoving", false);
						charAnimator.SetFloat("movementSpeed", 0f);
					}
					if (!(moduleInReach.needsPowerToInteract && moduleInReach.needPowerOutlet && inputInteract && !moduleInReach.isPowered))
					{
						// Hold-to-use modules receive ActivateModule on every frame the interact
						// action is held, not only on the press.
						if (moduleInReach.needsPlayerInputAllTime && inputInteractPressed && !moduleInReach.IsDeconstructing)
						{
							StartGlobalCooldown();
							moduleInReach.photonView.RPC("ActivateModule", RpcTarget.AllViaServer, base.photonView.ViewID);
						}
						else if (inputInteract)
						{
							// A stocked refrigerator toggles its recipe HUD: the first press opens
							// it and locks input, the next closes it through ActivateModule.
							if (moduleInReach is ModuleRefrigerator && moduleInReach.hasStoredItem)
							{
								if (moduleInReach.WhoIsUsing == null || moduleInReach.WhoIsUsing == this)
								{
									StartGlobalCooldown();
									if (moduleInReach.IsHUDActive)
									{
										moduleInReach.BlockPlayerInput = false;
										moduleInReach.photonView.RPC("ActivateModule", RpcTarget.AllViaServer, base.photonView.ViewID);
										isInteractingWithModule = false;
									}
									else
									{
										moduleInReach.photonView.RPC("ShowRecipeHUD", RpcTarget.AllViaServer, 0, base.photonView.ViewID);
										moduleInReach.BlockPlayerInput = true;
									}
								}
							}
							else if (!moduleInReach.IsProcessing && moduleInReach.hasStoredItem && !moduleInReach.isShowingRecipeHUD)
							{
								StartGlobalCooldown();
								moduleInReach.photonView.RPC("PickItem", RpcTarget.AllViaServer, base.photonView.ViewID);
								justGrabbed = true;
							}
							else if (!moduleInReach.IsDeconstructing && (!moduleInReach.IsProcessing || moduleInReach.needsPlayerInputToFinish))
							{
								StartGlobalCooldown();
								moduleInReach.photonView.RPC("ActivateModule", RpcTarget.AllViaServer, base.photonView.ViewID);
							}
						}
						else if (moduleInReach.needsPlayerInputToFinish && inputBack)
						{
							if (moduleInReach is ModuleRefrigerator && (moduleInReach.WhoIsUsing == null || moduleInReach.WhoIsUsing == this))
							{
								moduleInReach.photonView.RPC("HideRecipeHUD", RpcTarget.All, false);
								moduleInReach.BlockPlayerInput = false;
							}
							else if (moduleInReach.IsProcessing)
							{
								moduleInReach.photonView.RPC("ActivateModule", RpcTarget.AllViaServer, base.photonView.ViewID);
							}
						}
						else if (inputBack && moduleInReach.showRecipeHUD)
						{
							StartGlobalCooldown();
							moduleInReach.BlockPlayerInput = false;
							moduleInReach.photonView.RPC("PickItem", RpcTarget.AllViaServer, base.photonView.ViewID);
							isInteractingWithModule = false;
						}
						else if (moduleInReach.needsPlayerInputAllTime && !inputInteract)
						{
							isInteractingWithModule = false;
						}
					}
					// Recipe navigation goes only to the module whose HUD this player owns.
					if ((bool)moduleInReach && moduleInReach.showRecipeHUD && moduleInReach.BlockPlayerInput && (bool)moduleInReach.WhoIsUsing && moduleInReach.WhoIsUsing == this)
					{
						if (inputNextCategory)
						{
							moduleInReach.photonView.RPC("ShowNextRecipeCategory", RpcTarget.All);
						}
						else if (inputPreviousCategory)
						{
							moduleInReach.photonView.RPC("ShowPreviousRecipeCategory", RpcTarget.All);
						}
						else if (inputNavigateRight)
						{
							moduleInReach.photonView.RPC("ShowNextRecipe", RpcTarget.All);
						}
						else if (inputNavigateLeft)
						{
							moduleInReach.photonView.RPC("ShowPreviousRecipe", RpcTarget.All);
						}
					}
					if (constructableInReach != null)
					{
						// Deconstruction starts only when the target isn't quarantined, nobody
						// else is deconstructing it, and it is not a processing Module;
						// ModuleHorta is allowed even while processing.
						if (inputDeconstructStart && !constructableInReach.InQuarantine && constructableInReach.WhoIsDeconstructing == null && (!(constructableInReach is Module { IsProcessing: not false }) || constructableInReach is ModuleHorta))
						{
							StartGlobalCooldown();
							constructableInReach.photonView.RPC("Deconstruct", RpcTarget.AllViaServer, true, base.photonView.ViewID);
						}
						// A short press that did not start deconstruction drops the current
						// target.
						if (inputDeconstructPressed && !constructableInReach.IsDeconstructing)
						{
							constructableInReach = null;
						}
						if (inputDeconstructStop)
						{
							constructableInReach.photonView.RPC("Deconstruct", RpcTarget.AllViaServer, false, base.photonView.ViewID);
						}
					}
				}
			}
		}
		else if (isGrabbing)
		{
			if (inputBack && !grabbing.isBeingUsed)
			{
				if (characterInReach != null && !characterInReach.isGrabbing && !characterInReach.IsInteractingWithModule)
				{
					GiveItem(characterInReach);
				}
				else
				{
					DropItem();
				}
			}
			else if (inputInteract && characterInReach != null && characterInReach.outlineHighlight && !characterInReach.isGrabbing && !characterInReach.IsInteractingWithModule)
			{
				GiveItem(characterInReach);
			}
			else
			{
				// Use starts on use input or autoPress, but not right after grabbing (Fruit
				// excepted), not while already in use, and only if stamina allows one more fatigue
				// point.
				if ((inputUse || autoPress) && (!justGrabbed || grabbing is Fruit) && !grabbing.isBeingUsed && (!grabbing.useStamina || (grabbing.useStamina && playerStamina.CanIncreaseFatigue(1))))
				{
					// Speed adds to the throw or use strength: velocity 3 with moveSpeed 6 gives
					// forward × 1.5.
					Vector3 useDirection = base.transform.forward * (1f + velocity.magnitude / moveSpeed);
					grabbing.photonView.RPC("StartUse", RpcTarget.AllViaServer, useDirection);
				}
				else if ((!inputUse && !autoPress) || (grabbing.useStamina && !playerStamina.CanIncreaseFatigue(1)))
				{
					if (grabbing.isBeingUsed || justGrabbed)
					{
						grabbing.photonView.RPC("StopUse", RpcTarget.AllViaServer);
					}
					if (justGrabbed)
					{
						justGrabbed = false;
					}
				}
			}
		}
		ProcessInfo();
	}

	/// <summary>
	/// Picks the info entry in priority order: a non-door module, then the held item, then an
	/// object in reach, then any remaining module, which can only be a door. Keys are built as
	/// "Furniture-" or "Object-" plus the ObjectId, and a held ConstructionBox shows the furniture
	/// it holds.
	/// </summary>
	private void ProcessInfo()
	{
		if (inputInfo)
		{
			if ((bool)moduleInReach && moduleInReach is not ModuleDoor)
			{
				Singleton<UIManager>.Instance.ShowInfo("Furniture-" + moduleInReach.ObjectId, true);
			}
			else if ((bool)grabbing)
			{
				if (grabbing is ConstructionBox)
				{
					Singleton<UIManager>.Instance.ShowInfo("Furniture-" + (grabbing as ConstructionBox).constructable.ObjectId, true);
				}
				else
				{
					Singleton<UIManager>.Instance.ShowInfo("Object-" + grabbing.ObjectId, true);
				}
			}
			else if ((bool)objectInReach)
			{
				Singleton<UIManager>.Instance.ShowInfo("Object-" + objectInReach.ObjectId, true);
			}
			else if ((bool)moduleInReach)
			{
				Singleton<UIManager>.Instance.ShowInfo("Furniture-" + moduleInReach.ObjectId, true);
			}
		}
		if (inputInfoPressed)
		{
			playerStamina.ShowUI(true);
		}
	}

	private void ProcessMovement()
	{
		// Movement stops entirely while interacting, petting, showering, sleeping, passed out or
		// using the shop; velocity is kept as it was.
		if (!isInteractingWithModule && !isPetting && !isShowering && !isSleeping && !isPassedOut && (!ShopManager.Instance.beingUsed || ShopManager.Instance.whoIsUsing != this))
		{
			// A gamepad look stick overrides facing; otherwise the character faces its move
			// direction.
			if (lookVector.magnitude > 0f && !useMouse)
			{
				rigidbody.MoveRotation(Quaternion.LookRotation(lookVector));
			}
			else if (moveVector.magnitude > 0f)
			{
				rigidbody.MoveRotation(Quaternion.LookRotation(moveVector));
			}
			// Challenge handlers get the character before the target speed is read, so they can
			// change moveSpeed.
			if (ChallengeManager.Instance.PlayerSpeed != null && ChallengeManager.Instance.PlayerSpeed.GetInvocationList().Length > 0)
			{
				ChallengeManager.Instance.PlayerSpeed(this);
			}
			// Acceleration is capped at a speed scaled by stick tilt. With moveSpeed 6 and tilt
			// 0.5 the cap is 3; at velocity 2.9, with acceleration 20 and a 0.02 step, the speed
			// becomes 3.3, is clamped to 3, and friction 10 then lowers it to 2.8.
			float b = moveSpeed * moveVector.magnitude;
			if (velocity.magnitude <= b)
			{
				velocity = Vector3.ClampMagnitude(velocity + moveVector * acceleration * Time.fixedDeltaTime, b);
			}
			// Friction shortens the vector but never flips it, since the length has a floor of 0.
			velocity = Vector3.ClampMagnitude(velocity, Mathf.Max(0f, velocity.magnitude - friction * Time.fixedDeltaTime));
			rigidbody.MovePosition(base.transform.position + velocity * Time.fixedDeltaTime);
		}
	}

	protected void ProcessAnimation()
	{
		// Owners animate from their integrated velocity; remote copies use the distance moved
		// since the last animated step, times 50.
		Vector3 vector = base.transform.position - lastPosition;
		float num;
		if (base.photonView.IsMine)
		{
			vector = velocity;
			num = vector.magnitude;
		}
		else
		{
			num = vector.magnitude * 50f;
		}
		if (num > 0f)
		{
			charAnimator.SetBool("isMoving", true);
			// Animation speed has a floor offset of 0.25 and a cap of 1: speed 3 with moveSpeed 6
			// gives 0.75.
			charAnimator.SetFloat("movementSpeed", Mathf.Min(num / moveSpeed + 0.25f, 1f));
		}
		else
		{
			charAnimator.SetBool("isMoving", false);
			charAnimator.SetFloat("movementSpeed", 0f);
		}
		UpdateGrabbingAnimation();
		lastPosition = base.transform.position;
	}

	[PunRPC]
	public void SetQuarantineMaterial(float progress)
	{
		// While InQuarantine is set, any progress is replaced with 1, including the 0 sent when
		// the owner's timer ends.
		if (InQuarantine)
		{
			progress = 1f;
		}
		Spray.SetQuarantineMaterial(renderers, progress);
	}

	[PunRPC]
	public void SetQuarantine(bool value)
	{
		// Enabling starts the owner's countdown; disabling leaves the timer as it is.
		Spray.SetQuarantineImmunity(renderers, value);
		if (value)
		{
			quarantineTimer = GameValues.Instance.SprayPlayersQuarantineTime;
		}
		InQuarantine = value;
	}

	/// <summary>
	/// Runs on every client. The owner releases any held item at once; after 0.3 s it spawns the
	/// dead-body object with this view id, rumbles if the "rumble" preference is on, and resets
	/// feedback. Every client adds tension and deactivates the object.
	/// </summary>
	public override IEnumerator Die()
	{
		dead = true;
		if (base.photonView.IsMine && (bool)grabbing)
		{
			grabbing.photonView.RPC("Ungrab", RpcTarget.AllViaServer);
		}
		AudioManager.PlayOneShot(deathSFX, base.transform.position);
		charAnimator.SetBool("isDead", true);
		Singleton<PlayerStatsManager>.Instance.UpdateTracking(playerIDLocal, StatType.TimesFainted, 1);
		yield return new WaitForSeconds(0.3f);
		if (base.photonView.IsMine)
		{
			playerDeadObject = PhotonNetwork.Instantiate("GrabObject_PlayerDead", base.transform.position, base.transform.rotation, 0, new object[1] { base.photonView.ViewID }).GetComponent<PlayerDeadObject>();
			if (PlayerPrefs.GetInt("rumble", 1) > 0)
			{
				rewiredPlayer.SetVibration(0, 1f, 0.2f);
			}
			GetComponent<PlayerFeedback>().Reset();
		}
		LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerFallsHungerDirtTension);
		base.gameObject.SetActive(false);
	}

	[PunRPC]
	private void PlayerDie()
	{
		// Releases the held item locally before the death sequence starts.
		if (isGrabbing)
		{
			grabbing.Ungrab();
		}
		StartCoroutine(Die());
	}

	private void OnPauseGame()
	{
		rigidbody.Sleep();
	}

	private void OnResumeGame()
	{
		rigidbody.WakeUp();
	}

	/// <summary>
	/// Only the head whose name matches exactly is activated; an unknown id hides all heads.
	/// </summary>
	public void ChangeHead(string headId)
	{
		changedHead = true;
		playerData.HeadId = headId;
		foreach (GameObject playerHead in playerHeads)
		{
			playerHead.SetActive(playerHead.name.Equals(playerData.HeadId));
		}
	}

	public void SetIndentificationActive(bool active)
	{
		playerIdLabel.gameObject.SetActive(active);
		playerIdArrow.gameObject.SetActive(active);
	}

	private void IdentifyPlayer()
	{
		foreach (Renderer playerIdRenderer in playerIdRenderers)
		{
			playerIdRenderer.material = playerIdMaterials[playerData.ColorId];
		}
		playerIdLabel.color = playerIdColors[playerData.ColorId];
		playerIdArrow.material.color = playerIdColors[playerData.ColorId];
		if (base.photonView.IsMine)
		{
			// Local copies show their controller slot, e.g. ControllerId 0 gives "P1"; remote
			// copies show the nickname.
			playerIdLabel.text = "P" + (playerData.ControllerId + 1);
		}
		else
		{
			playerIdLabel.text = playerData.Nickname;
		}
		foreach (GameObject playerHead in playerHeads)
		{
			playerHead.SetActive(playerHead.name.Equals(playerData.HeadId));
		}
		// Only the first joystick's DualShock 4 light is coloured, and only when that extension
		// exists.
		if (base.photonView.IsMine && rewiredPlayer.controllers.joystickCount > 0)
		{
			DualShock4Extension extension = rewiredPlayer.controllers.Joysticks[0].GetExtension<DualShock4Extension>();
			extension?.SetLightColor(lightColorDualshock[playerIDLocal]);
		}
	}

	private void OnCollisionEnter(Collision other)
	{
		// On touching a grab object that allows transfer, ownership of it and every child
		// PhotonView passes to this character's owner, so its physics follows this player.
		if (other.gameObject.tag == "GrabObject")
		{
			GrabObject component = other.gameObject.GetComponent<GrabObject>();
			if (component.canTransferOwnership && component.photonView.Owner != base.photonView.Owner)
			{
				PhotonView[] componentsInChildren = other.gameObject.GetComponentsInChildren<PhotonView>();
				foreach (PhotonView photonView in componentsInChildren)
				{
					photonView.TransferOwnership(base.photonView.Owner);
				}
			}
		}
	}

	void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// Instantiation data slot 0 must hold this player's PlayerData.
		object[] instantiationData = base.photonView.InstantiationData;
		playerData = (PlayerData)instantiationData[0];
		MultiplayerManager.instance.playerCharacters.Add(this);
		// IDs follow registration order on each client, so playerID can differ between clients.
		playerID = MultiplayerManager.instance.playerCharacters.Count - 1;
		CameraManager.Instance.targetGroup.AddMember(base.transform, 1f, 0f);
		if (base.photonView.IsMine)
		{
			rewiredPlayer = Rewired.ReInput.players.GetPlayer(playerData.ControllerId);
			MultiplayerManager.instance.localPlayerCharacters.Add(this);
			playerIDLocal = MultiplayerManager.instance.localPlayerCharacters.Count - 1;
		}
		else
		{
			playerIDLocal = 0;
			rewiredPlayer = null;
		}
		if (MultiplayerManager.instance.OnPlayerAdded != null)
		{
			// Listeners receive the local index, which is 0 for every remote character.
			MultiplayerManager.instance.OnPlayerAdded(playerIDLocal);
		}
		// Runs last because it needs playerData and, on the owner, rewiredPlayer.
		IdentifyPlayer();
	}

	void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// Only the owner writes; readers must take the four flags in the same order they were
		// sent.
		if (stream.IsWriting)
		{
			stream.SendNext(dead);
			stream.SendNext(isPassedOut);
			stream.SendNext(isSleeping);
			stream.SendNext(isInteractingWithModule);
		}
		else
		{
			dead = (bool)stream.ReceiveNext();
			isPassedOut = (bool)stream.ReceiveNext();
			isSleeping = (bool)stream.ReceiveNext();
			isInteractingWithModule = (bool)stream.ReceiveNext();
		}
	}
}
