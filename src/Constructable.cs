/*
 * Runs a buildable ship object through its whole life: a hologram preview, a timed build, dirt and
 * quarantine states, and a timed teardown that turns it back into a box. Construct marks grid
 * cells occupied and starts ConstructRoutine, whose tween drives the hologram shader; when the
 * tween ends, the routine restores the real materials, has a skin chosen over the network,
 * registers the object in its room and calls OnConstruct. Deconstruct arrives as an RPC and runs
 * the reverse tween; calling it again with status false cancels that tween. SetHologramShader
 * saves the original materials in mats so it can restore them later in the same renderer order.
 * Clean and SetQuarantine both depend on InQuarantine: while quarantined, dirtying is ignored, and
 * cleaning first asks the owner to end the quarantine. Update counts down the quarantine and
 * keep-clean timers, and subclasses hook in through the virtual On... methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HighlightingSystem;
using System;
using Photon.Pun;
using UnityEngine.Rendering;
using DG.Tweening;
using Sirenix.OdinInspector;

//Game environment you can construct on the Ship
//Use the function OnConstruct() to call script after construction
//Optionally can use the function OnPreview() for snapping effect
public class Constructable : MonoBehaviourPun, IPunInstantiateMagicCallback, IPunObservable
{
    /// <summary>
    /// Values returned by Priority(), by declaration order: Lamp 0, PowerCore 1, Workstations 2,
    /// Door 3; the base class returns 2.
    /// </summary>
    public enum Priorities
	{
        Lamp,
        PowerCore,
        Workstations,
        Door
    }

	[TitleAttribute("ID", null, TitleAlignments.Centered, true, true)]
    public string ObjectId;

	[Tooltip("If module cannot be descontructed by player")]
	public bool CannotBeDeconstructed;
    [Tooltip("If module need to be constructed on a Power Outlet")]
    public bool needPowerOutlet;
    public bool canBeUsedWhileInQuarantine;
    public bool CanChangeSkin = true;
    public bool canRotate = true;
	[HideInInspector]
	public ShipRoom currentRoom;
	public RoomStyleType roomStyle;

    public ConstructableType constructableType;
    public BoxType boxType;

    [TitleAttribute("", null, TitleAlignments.Centered, true, true)]
    [Required]
    public Transform modelReference;

	public string IconName
    {
        get
        {
            // The skin suffix is one-based: textureIndex 2 appends "3", while index 0, an unset
            // index of -1, or a fixed skin append nothing.
            return "Furniture-" + ObjectId + (textureIndex == -1 || !CanChangeSkin ? string.Empty : (textureIndex == 0 ? string.Empty : string.Empty + (textureIndex + 1) ));
        }
    }
	public Character WhoIsUsing => whoIsUsing;
	/// <summary>
	/// Only true once Update has counted keepCleanTimer down to zero after a Clean(true).
	/// </summary>
	public bool canBecomeDirty
	{
		get
		{ return keepCleanTimer <= 0; }
	}

	protected Character whoIsUsing;
	protected List<Material> mats;
	protected Material hologramMat;

	protected float targetHighlight;
	protected float timerHighlight;
	protected bool outlineHighlight;
	protected Color currHighlightColor;

	protected bool isDirty;
	protected float keepCleanTimer = 0;
	protected float currentDirtShaderValue = 0;
	protected CreateDirtBelow dirtBelow = null;

	protected Renderer[] renderers;
	protected Highlighter highlighter;

	protected Transform thisTransform => transform;

	[NonSerialized]
	public int textureIndex = -1;
	/// <summary>
	/// Per-character highlight requests; the object stays highlighted while any entry is true.
	/// </summary>
	private Dictionary<Character, bool> charactersHightlight = new Dictionary<Character, bool>();

	public PowerOutlet _powerOutlet = null;
    public PowerOutlet powerOutlet
    {
        get
        {
            // The outlet is looked up lazily at the first construction cell and cached until it is
            // set back to null after deconstruction, so cellsToConstruct must not be empty here.
            if (needPowerOutlet && _powerOutlet == null && currentRoom)
			{
                _powerOutlet = currentRoom.GetOutlet(cellsToConstruct[0]);
            }
            return _powerOutlet;
        }
        set
        {
            _powerOutlet = value;
        }
    }
	/// <summary>
	/// Objects that need no outlet always count as powered; the others need a found outlet that
	/// reports power.
	/// </summary>
	public bool isPowered => !needPowerOutlet || powerOutlet != null && powerOutlet.isPowered;

	public ModuleSize constructionSize;
	public ModuleTier constructionTier;
	public bool isConstructing = false;

	/// <summary>
	/// Module subclasses use the workstation build time; every other constructable uses the default
	/// time.
	/// </summary>
	protected float constructionTime => this is Module ? GameValues.Instance.WorkstationConstructionTime : GameValues.Instance.DefaultConstructionTime;
	protected float deconstructionTime => this is Module ? GameValues.Instance.WorkstationDeconstructionTime : GameValues.Instance.DefaultDeconstructionTime;
	protected bool isDeconstructing = false;
	public bool IsDeconstructing => isDeconstructing;
	public bool IsDirty => isDirty;

	protected Character whoisDeconstructing = null;
	// this Constructable is a Recyler, the deconstructing character.
	public Character WhoIsDeconstructing => whoisDeconstructing;

	[HideInInspector]
    public bool InQuarantine;
	private float quarantineTimer;
    public bool isHologramMode = false;
	[HideInInspector]
	public List<Cell> cellsToConstruct = new List<Cell>();
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string buildSFX;

	private List<Material> PBRrenderers = null;
	public virtual void OnClean(bool clean = false){}
	public virtual void OnHightlight(bool status){}
	/// <summary>
	///  gridPosition input refers to where the center of this bounding box is.
	/// </summary>
	/// <param name="gridPosition"></param>
	public virtual void OnPreview(Cell gridPosition){}
	public virtual void OnConstruct(){}
	public virtual void OnStartQuarantine() { }
    public virtual void OnFinishQuarantine() { }
    public virtual void OnConstructionStart() { }
	public virtual void OnDeconstruct(){}
	
	public virtual int Priority()
	{
		return (int)Priorities.Workstations;
	}

	/// <summary>
	/// Renderers are cached once from modelReference; Highlight, UpdateMaterials and the quarantine
	/// calls all use this array.
	/// </summary>
	protected virtual void Awake()
	{
		highlighter = GetComponent<Highlighter>();
		renderers = modelReference.GetComponentsInChildren<Renderer>();
        isHologramMode = true;
    }

    [PunRPC]
    public void SetConsructableTexture(int index)
    {
        // A skin already chosen is kept, so only the first index other than -1 sticks; passing -1
        // just reinitialises RandomMaterial with the current index.
        if (textureIndex == -1)
            textureIndex = index;

        var randomMat = GetComponent<RandomMaterial>();
        if (randomMat != null)
        {
            randomMat.Initialise(textureIndex);
        }
    }

    [PunRPC]
    public void SetTextureIndex(int index)
    {
        // Unlike SetConsructableTexture, this overwrites any existing index.
        textureIndex = index;
    }

	/// <summary>
	/// SetHologramMode toggles enabled, so this registration is also added and removed each time
	/// hologram mode changes.
	/// </summary>
	private void OnEnable()
	{
		PhotonNetwork.AddCallbackTarget(this);
	}

	private void OnDisable()
	{
		PhotonNetwork.RemoveCallbackTarget(this);
	}

    /// <summary>
    /// Hologram mode hides every child except modelReference, swaps to the hologram shader and
    /// disables the component, so Update and its timers stop until the build finishes.
    /// </summary>
    public void SetHologramMode(bool active)
    {
        if (active)
        {
            isHologramMode = true;
            Highlight(true, null);
            // Set after Highlight, because Highlight resets currHighlightColor to the workstation
            // colour.
            currHighlightColor = GameValues.Instance.highlightColorConstruction;
            for (int i = 0; i < thisTransform.childCount; i++)
            {
                Transform child = thisTransform.GetChild(i);
                if (child != modelReference)
                    child.gameObject.SetActive(false);
            }
            SetHologramShader(true);
            enabled = false; //disable update logic
        }
        else
        {
            isHologramMode = false;
            Highlight(false, null);
            for (int i = 0; i < thisTransform.childCount; i++)
            {
                Transform child = thisTransform.GetChild(i);
                if (child != modelReference)
                    child.gameObject.SetActive(true);
            }
            SetHologramShader(false);
            enabled = true; //enable update logic
        }
    }
    public void SetHologramShader(bool active)
    {
        if (active)
        {
            // On first use, this loads the shared hologram material and creates the list that
            // holds the saved originals.
            if (mats == null)
            {
                hologramMat = Resources.Load<Material>("Materials/Construction/MAT_ConstructionHologram");
                hologramMat.EnableKeyword("_Color");
                hologramMat.EnableKeyword("_ConstructionProgression");
                mats = new List<Material>();
            }
            // Originals are captured only while the list is empty; otherwise a second call would
            // save the hologram material in place of the real one.
            var createMats = mats.Count == 0;

            // Inactive renderers are included so that the count matches the restore loop, which
            // also uses true.
            foreach (var r in modelReference.GetComponentsInChildren<Renderer>(true))
            {
                if (createMats)
                    mats.Add(r.material);
                r.material = hologramMat;
                r.shadowCastingMode = ShadowCastingMode.Off;
            }
            SetConstructionProgression(0);
        }
        else
        {
            if (mats != null)
            {
                // Restoring pairs saved materials with renderers by enumeration order, so the
                // hierarchy under modelReference must not change in between; any extra renderers
                // keep the hologram material.
                var counter = 0;
                foreach (var r in modelReference.GetComponentsInChildren<Renderer>(true))
                {
                    if (mats.Count > counter)
					{
                        r.material = mats[counter];
                        r.shadowCastingMode = ShadowCastingMode.On;
						counter++;
					}
                }
            }
        }
    }
	public void SetColor(Color color)
    {
        foreach (var r in modelReference.GetComponentsInChildren<Renderer>())
        {
            r.material.SetColor("_Color", color);
        }
        currHighlightColor = color;
    }
	/// <summary>
	/// A null character sets the highlight directly; a character only updates its own entry, and
	/// the result is the OR of all entries, e.g. A on, B on, then A off still leaves the target at
	/// 1.
	/// </summary>
	public virtual void Highlight(bool active, Character character = null)
	{
		if (InQuarantine)
			active = false;

		currHighlightColor = GameValues.Instance.highlightColorWorkstation;

		if (character == null)
		{
			targetHighlight = active ? 1 : 0;
			outlineHighlight = active;
		}
		else
		{
			if (!charactersHightlight.ContainsKey(character))
				charactersHightlight.Add(character, active);
			else
				charactersHightlight[character] = active;

			bool hasActiveKey = charactersHightlight.ContainsValue(true);

			targetHighlight = hasActiveKey ? 1 : 0;
			outlineHighlight = hasActiveKey;
		}

		// The list of PBR materials is built on the first call and reused afterwards, so renderers
		// added later are never highlighted.
		if (PBRrenderers == null)
		{
			PBRrenderers = new List<Material>();
			// Set Renderer's highlight material variable
			foreach (Renderer r in renderers)
			{
				if (r.material.shader.name.Contains("PBR"))
				{
					if (!r.material.IsKeywordEnabled("_Highlight"))
						r.material.EnableKeyword("_Highlight");

					PBRrenderers.Add(r.material);
					// The float is written only when it differs from the target.
					if (targetHighlight != r.material.GetFloat("_Highlight"))
						r.material.SetFloat("_Highlight", targetHighlight);
				}
			}
		}
		else
		{
			foreach (Material mat in PBRrenderers)
			{
				if (targetHighlight != mat.GetFloat("_Highlight"))
					mat.SetFloat("_Highlight", targetHighlight);
			}
		}

		// Subclasses receive the requested state after the quarantine override, not the combined
		// per-character state.
		OnHightlight(active);
	}
	//Updates the highlight color if this constructable is highlighted
	public void UpdateHighlight()
	{
		// Called on every update of the construction tween, so the hover colour follows
		// currHighlightColor.
		if (outlineHighlight)
            highlighter.Hover(currHighlightColor);
    }

    /// <summary>
    /// Overloads let callers choose whether the dirt change is tweened; the single-argument path
    /// always tweens.
    /// </summary>
    [PunRPC]
    public void CleanRPC(bool clean, bool tween)
	{
		Clean(clean, tween);
	}

	[PunRPC]
	public void CleanRPC(bool clean)
	{
		Clean(clean);
	}

	/// <summary>
	/// Overload resolution prefers this exact match over the optional-parameter version for
	/// single-argument calls.
	/// </summary>
	public void Clean(bool clean)
	{
		Clean(clean, true);
	}

    [PunRPC]
    public void SetQuarantineMaterial(float progress)
    {
        // While quarantined, the material is always shown at full progress, whatever value was
        // sent.
        if (InQuarantine)
            progress = 1;
        Spray.SetQuarantineMaterial(renderers, progress);
    }

    [PunRPC]
    public void SetQuarantine(bool value)
    {
        if (this is ModuleVentilationShaft)
        {
            (this as ModuleVentilationShaft).SetQuarantineImmunity(renderers, value);
        }
        else
        {
            Spray.SetQuarantineImmunity(renderers, value);
        }

        // Starting a quarantine restarts its timer; the finish hook fires only if a quarantine was
        // active, which is why InQuarantine is assigned last.
        if (value)
        {
            OnStartQuarantine();
            quarantineTimer = GameValues.Instance.SprayConstructablesQuarantineTime;
        }
        else
        {
            if (InQuarantine)
            {
                OnFinishQuarantine();
            }
        }
        InQuarantine = value;
    }

    public void Clean(bool clean, bool tween = true)
    {
        // While quarantined, a dirtying request is dropped; a cleaning request makes the owner
        // broadcast the end of the quarantine, and the local clean then continues with
        // InQuarantine still set until those RPCs arrive.
        if (InQuarantine)
        {
            if (clean)
            {
                if (photonView.IsMine)
                {
                    photonView.RPC("SetQuarantineMaterial", RpcTarget.AllViaServer, 0f);
                    photonView.RPC("SetQuarantine", RpcTarget.AllViaServer, false);
                }
            }
            else
            {
                return;
            }
        }


		// Cleaning a door also cleans eggs in inactive or fogged rooms; if eggs remain, it only
		// blinks the dirt. A door cannot be dirtied while it is used, processing or open.
		if (this is ModuleDoor)
		{
			if (clean)
			{
				foreach (var egg in (this as ModuleDoor).eggs)
				{
					if (egg.room)
						if (egg.room.inactive || (egg.room.fogofWar && egg.room.fogofWar.fogofWarActive)) 
							egg.Clean(true);
				}
			}
			if ((this as ModuleDoor).hasAnyEgg && clean)
			{
				StartCoroutine(BlinkDirt());
				return;
			}
			else if (!clean)
			{
				if (whoIsUsing != null || (this as ModuleDoor).IsProcessing || (this as ModuleDoor).IsOpened)
				{
					return;
				}
			}
		}

		// Tension changes only when the state flips; the else binds to the inner if. Example:
		// isDirty false and clean false make the two sides differ, so recyclerGetsDirtyTension is
		// added.
		if (isDirty != !clean)
			if (clean)
				LoopManager.Instance.AddTensionLevel(GameValues.Instance.recyclerIsCleanedTension);
			else
				LoopManager.Instance.AddTensionLevel(GameValues.Instance.recyclerGetsDirtyTension);

		isDirty = !clean;
		if (clean)
			keepCleanTimer = GameValues.Instance.WorkstationKeepCleanTime;

		if (isDirty && dirtBelow == null)
		{
			// Objects whose name contains "Door" get no dirt-spreading component.
			if (!gameObject.name.Contains("Door"))
			{
				dirtBelow = gameObject.AddComponent<CreateDirtBelow>();
				dirtBelow.Progressive = true;
				dirtBelow.minBrushSize = .06f;
				dirtBelow.maxBrushSize = .08f;
				dirtBelow.BrushIncrease = .03f;
				dirtBelow.PaintDelay = .4f;
			}
		}
		else if (!isDirty && dirtBelow != null)
		{
			// Removes every CreateDirtBelow in the hierarchy, then plays the water hit effect,
			// whose prefab is loaded once into Bucket's static field.
			foreach (var s in GetComponentsInChildren<CreateDirtBelow>())
				Destroy(s);

			if (Bucket.waterHitEffect == null)
				Bucket.waterHitEffect = Resources.Load<GameObject>("FX_WaterHit");
			GameObject go = Instantiate(Bucket.waterHitEffect, Vector3.zero, Quaternion.identity);
			go.transform.position = transform.position;
			dirtBelow = null;
		}

		// A dirtiness of 0 means clean and 1 means dirty, tweened over 0.2 seconds.
		UpdateMaterials(tween, .2f, clean ? 0 : 1);
		OnClean(clean);
	}
	
	/// <summary>
	/// Renderers without a _Dirtiness property are skipped; each of the others gets its own tween
	/// starting from the shared currentDirtShaderValue, and every tween writes back into that
	/// field.
	/// </summary>
	protected void UpdateMaterials(bool tween, float tweenTimer, float dirtiness)
	{
		foreach (var r in renderers)
		{
			if (!r.material.HasProperty("_Dirtiness"))
				continue;

			// This also runs when the target equals the cached value but the material holds
			// something else.
			if (currentDirtShaderValue != dirtiness || r.material.GetFloat("_Dirtiness") != currentDirtShaderValue)
			{
				if (tween)
				{
					LeanTween.value(currentDirtShaderValue, dirtiness, tweenTimer).setOnUpdate((float value) =>
					{
						currentDirtShaderValue = value;
						r.material.SetFloat("_Dirtiness", currentDirtShaderValue);
					});
				}
				else
				{
					currentDirtShaderValue = dirtiness;
					r.material.SetFloat("_Dirtiness", currentDirtShaderValue);
				}
			}
		}
	}

	/// <summary>
	/// Egg scales are traced as 1 to 1.2 over 0.2 s; after the 0.25 s wait the current 1.2 is
	/// divided back to 1, while the dirt goes to 0.5 and then to full.
	/// </summary>
	IEnumerator BlinkDirt() {
		UpdateMaterials(true, .2f, .5f);

		var eggs = (this as ModuleDoor).eggs;
		foreach (var e in eggs)
			LeanTween.scale(e.gameObject, e.transform.localScale * 1.2f, .2f);
		yield return new WaitForSeconds(.25f);
		foreach (var e in eggs)
			LeanTween.scale(e.gameObject, e.transform.localScale / 1.2f, .4f);

		UpdateMaterials(true, .4f, 1);
	}

	public void SetConstructionProgression(float f)
	{
		foreach (var r in modelReference.GetComponentsInChildren<Renderer>())
		{
			// Shader progression is scaled by 0.7, so a full build (f = 1) writes 0.7.
			r.material.SetFloat("_ConstructionProgression", f * 0.7f);
		}
	}

	protected virtual void Update()
	{
		// When the countdown passes below zero, the timer is clamped and only the owner broadcasts
		// the end of the quarantine.
		if (quarantineTimer > 0) quarantineTimer -= Time.deltaTime;
		else if (quarantineTimer < 0)
        {
			quarantineTimer = 0;
			if (photonView.IsMine)
			{
				photonView.RPC("SetQuarantineMaterial", RpcTarget.AllViaServer, 0f);
				photonView.RPC("SetQuarantine", RpcTarget.AllViaServer, false);
			}
		}

		if (keepCleanTimer > 0)
			keepCleanTimer -= Time.deltaTime;
		else if (keepCleanTimer < 0)
			keepCleanTimer = 0;
	}

	/// <summary>
	/// cellsToConstruct and constructionTier must be set before calling, since the occupied cells
	/// and the outlet lookup both come from them.
	/// </summary>
	public void Construct(Vector3 position, Quaternion rotation)
	{
		isConstructing = true;
		thisTransform.position = position;
		transform.rotation = rotation;
		gameObject.SetActive(true);

		//Mark ContructionGrid as occupied
		foreach (var cell in cellsToConstruct)
			ConstructionGrid.Instance.MarkAsOccupied(
				constructionTier, cell);

		ConstructRoutine();
        OnConstructionStart();
    }

	protected void ConstructRoutine()
	{
        if(powerOutlet != null)
        {
            powerOutlet.tooltipBalloon.HideBalloon("NoEnergy");
        }
        SetHologramShader(true);
		// The tween counts from constructionTime down to 0, so progression runs from 0 to 1; with
		// a time of 4 and a value of 3, it is 1 - 3/4 = 0.25.
		LeanTween.value(gameObject, constructionTime, 0, constructionTime)
				.setOnUpdate((float value) =>
				{
					SetConstructionProgression(1 - value / constructionTime);
					UpdateHighlight();
				})
				.setOnComplete(() =>
				{
                    if(powerOutlet != null)
                    {
                        powerOutlet.isBeingUsed = true;
                        powerOutlet.tooltipBalloon.HideBalloon("NoEnergy");
                        // The outlet is marked in use even when unpowered; in that case a warning
                        // sound plays 0.3 seconds later.
                        if (needPowerOutlet && !powerOutlet.isPowered)
                            Invoke("PlayNoEnergySFX", .3f);
                    }
                    AudioManager.PlayOneShot(buildSFX, thisTransform.position);

                    SetHologramMode(false);

                    //Update modelReference texture index if using RandomMaterial script
                    var randMat = GetComponent<RandomMaterial>();
                    // Only the master client broadcasts a skin, either the existing index or a
                    // random unlocked one, so every client applies the same one.
                    if (randMat != null && PhotonNetwork.IsMasterClient)
                        photonView.RPC("SetConsructableTexture", RpcTarget.AllViaServer, textureIndex == -1 ? randMat.GetRandomUnlockedIndex() : textureIndex);

                    Highlight(false, null);

					// The room is looked up from the final position, and the object is added to
					// that room's list before OnConstruct runs.
					currentRoom = RoomManager.Instance.GetRoomThatContains(transform.position);
					currentRoom.constructablesInRoom.Add(this);
					isConstructing = false;

					AchievementsManager.Instance.AddValueAchievement("BuildWorkstations", 1);
					OnConstruct();
				});
	}

    private void PlayNoEnergySFX()
    {
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/item_att_needed", transform.position);
    }

    [PunRPC]
	public bool Deconstruct(bool status, int playerViewId, PhotonMessageInfo info)
	{
		// Starting and cancelling both first stop any running teardown tween and its looping
		// sound, so a repeated start begins again from full progress; the method always returns
		// false.
		if (!CannotBeDeconstructed)
		{
			//Cancel all deconstruction
			if (deconstructionLeanTweenID != -1)
			{
				LeanTween.cancel(deconstructionLeanTweenID);
				deconstructionLeanTweenID = -1;
				AudioManager.StopLoop(deconstructionSFXId);
				deconstructionSFXId = -1;
			}


			if (status)
			{
				whoisDeconstructing = null;
				// The deconstructor is recorded only while nobody is using the object.
				var deconstructor = PhotonView.Find(playerViewId).gameObject.GetComponent<Character>();

				if (deconstructor != null)
				{
					// Only set whoIsDeconstructing if the player is not using this constructable
					if (whoIsUsing == null)
						whoisDeconstructing = deconstructor;
				}

				DeconstructRoutine();

				//Cancel processing
				if (this is Module)
					(this as Module).CancelProcessing();
			}
			else
			{
				
				//Check if cancelling deconstruct animation
				if (deconstructionLeanTweenID != -1)
				{
					LeanTween.cancel(deconstructionLeanTweenID);
				}

				if (deconstructionSFXId != -1)
				{
					AudioManager.StopLoop(deconstructionSFXId);
					deconstructionSFXId = -1;
				}

				//Cancel DeconstructRoutine gracefully
				isDeconstructing = false;
				whoisDeconstructing = null;
				// Cancelling restores the real materials, reapplies the current skin and turns the
				// highlight back on.
				SetHologramShader(false);
				SetConsructableTexture(-1);
				Highlight(true, null);
			}
		}

        return false;//Generate a BoxRPC
    }


	/// <summary>
	/// -1 means no teardown tween or sound loop is active.
	/// </summary>
	private int deconstructionLeanTweenID = -1;
	private int deconstructionSFXId = -1;
    protected void DeconstructRoutine()
	{
		deconstructionSFXId = AudioManager.PlayLoop("event:/02_UI/01_General_UI/item_pack", transform);
		isDeconstructing = true;
        SetHologramShader(true);

        // The value counts down from deconstructionTime to 0 over deconstructionTime, so progress
        // runs from 1 to 0.
        deconstructionLeanTweenID = LeanTween.value(gameObject, deconstructionTime, 0, deconstructionTime)
				.setOnUpdate((float value) =>
				{
                    SetConstructionProgression(value / deconstructionTime);
                })
				.setOnComplete(() =>
				{
					// On completion, this frees the grid cells, releases the outlet and clears the
					// cache so a later build looks it up again, then removes the object from its
					// room.
					foreach (var cell in cellsToConstruct)
						ConstructionGrid.Instance.UnmarkAsOccupied(
							constructionTier, cell);

                    if(powerOutlet != null)
                    {
                        powerOutlet.isBeingUsed = false;
                    }
                    powerOutlet = null;

                    if (currentRoom == null)
					{
						currentRoom = RoomManager.Instance.GetRoomThatContains(transform.position);
					}
					currentRoom.constructablesInRoom.Remove(this);
					currentRoom = null;

                    // When a challenge handler is subscribed, it receives the object in place of
                    // the usual conversion into a box.
                    if (ChallengeManager.Instance.Deconstruct != null && ChallengeManager.Instance.Deconstruct.GetInvocationList().Length > 0)
                        ChallengeManager.Instance.Deconstruct(this);
                    else
                        TurnIntoBox();

					if (whoisDeconstructing is PlayerCharacter)
						PlayerStatsManager.Instance.UpdateTracking((whoisDeconstructing as PlayerCharacter).playerIDLocal, StatType.WorkstationsDeconstructed, 1);

					ModuleManager.Instance.Modules.Remove(gameObject.GetComponent<Module>());

					isDeconstructing = false;
					whoisDeconstructing = null;
                    OnDeconstruct();
					deconstructionLeanTweenID = -1;
					deconstructionSFXId = -1;
                }).id;
    }

    /// <summary>
    /// Only the owner spawns the box, named after boxType, one unit above the object, with this
    /// view ID as data; every client then resets locally.
    /// </summary>
    private void TurnIntoBox()
	{
        if (photonView.IsMine)
        {
            object[] param = { photonView.ViewID };
            PhotonNetwork.InstantiateSceneObject(
                "GrabObject_ConstructionBox_" + boxType.ToString(),
                thisTransform.position + Vector3.up,
                thisTransform.rotation,
                0, param);
        }
        AudioManager.PlayOneShot("event:/06_Items/00_General_SFX/drop_item", transform.position);
        Reset();
    }

	/// <summary>
	/// The object is kept, hidden in hologram mode, so that a later Construct can reactivate it.
	/// </summary>
	public virtual void Reset()
	{
		currHighlightColor = GameValues.Instance.highlightColorWorkstation;
		SetHologramMode(true);
        gameObject.SetActive(false);
    }

	virtual public ShipRoom[] GetCurrentRoom()
	{
		// Doors report all connected rooms; any other object returns a one-element array, looked
		// up by position without caching when no room is recorded.
		if (this is ModuleDoor)
		{
			ModuleDoor temp = this as ModuleDoor;
			return temp.ConnectedRooms;
		}
		if (currentRoom != null)
		{
			ShipRoom[] _temp = new ShipRoom[1];
			_temp[0] = currentRoom;
			return _temp;
		}
		else
		{
			ShipRoom[] _temp = new ShipRoom[1];
			_temp[0] = RoomManager.Instance.GetRoomThatContains(transform.position);
			return _temp;
		}
	}

	void IPunInstantiateMagicCallback.OnPhotonInstantiate(PhotonMessageInfo info)
	{
		object[] parameterData = photonView.InstantiationData;
		// An int as the first instantiation item is read as the view ID of a ConstructionBox,
		// which then receives a reference to this object.
		if (parameterData != null && parameterData.Length > 0)
		{
			if (parameterData[0] is int)
			{
				var photonView = PhotonView.Find((int)parameterData[0]);
				var constructionBox = photonView.GetComponent<ConstructionBox>();

				constructionBox.AttachConstructableRef(this);
			}
		}
	}

    /// <summary>
    /// Nothing is streamed; this class sends its state changes through RPCs.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {

    }
}
