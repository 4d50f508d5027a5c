/*
 * Drives a networked crew character: what it holds, what it is near, highlighting, and the forced
 * sleep and hunger states. Trigger callbacks feed ObjectInReach and ModuleInReach, which record
 * the nearest grab object or constructable and switch outlines and balloons on the owner's client.
 * Grabbing, giving and dropping go through Photon RPCs on the object, and the animator bools
 * follow whatever is held. ForceSleep and HungerPassOut are coroutines that run only for the
 * owner: each resets state, drops the item, cancels module work and blinks a stat until the meter
 * recovers. Update re-resolves the current room about every 0.3 seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine.Events;
using HighlightingSystem;
using System.Collections.Generic;
using FMODUnity;

/// <summary>
/// Only the dead flag is streamed through IPunObservable; the sleep, pass-out and showering flags
/// are set locally by the owner's coroutines.
/// </summary>
public class Character : MonoBehaviourPun, IPunObservable
{
    // States
    public bool dead = false;
    public bool stunned = false;
    public bool isSleeping = false;
    public bool isPassedOut = false;
    public bool isShowering = false;
    public bool isInteractingWithModule = false;

    // Fields
    [BoxGroup("Movement")]
    public float moveSpeed;
    [BoxGroup("Animation")]
    public GameObject characterModel;
    [BoxGroup("Animation")]
    public Animator charAnimator;
    [BoxGroup("References")]
    public PlayerStats playerStamina;
    [HideInInspector]
    public GrabTrigger grabTrigger;
    protected PhotonTransformView photonTransformView;
    protected Highlighter highlighter;
    protected Vector3 lastPosition;
    [SerializeField, FoldoutGroup("Audio", 1), EventRef] protected string dropSFX;
    [SerializeField, FoldoutGroup("Audio", 1), EventRef] protected string dashSFX;
    [SerializeField, FoldoutGroup("Audio", 1), EventRef] protected string deathSFX;

    /// <summary>
    /// Returns null when the constructable in reach is not a Module, so callers test it for null
    /// before using module members.
    /// </summary>
    public Module moduleInReach { 
        get { return constructableInReach is Module ? constructableInReach as Module : null; } 
    }

    [HideInInspector]
    public GrabObject objectInReach;
    public GrabObject grabbing;
    [HideInInspector]
    public bool autoPress = false;
    [HideInInspector]
    public Constructable constructableInReach;

    Character _characterInReach;
    /// <summary>
    /// The setter moves the outline from the old character to the new one, but lights the new one
    /// only if it is passed out and this character holds a Fruit, marking it as someone who can be
    /// fed.
    /// </summary>
    public Character characterInReach {
        get { return _characterInReach; }
        set {
            if (value != _characterInReach)
            {
                // Highlight(false) is reference-counted and clamped at zero, so un-highlighting a
                // character that was never lit is harmless.
                if (_characterInReach)
                {
                    _characterInReach.Highlight(false);
                }
                if (value && value.isPassedOut)
                {
                    if (isGrabbing && grabbing.GetComponent<Fruit>())
                    {
                        value.Highlight(true);
                    }
                }
            }
            _characterInReach = value;
        }
    }
    
    Dog _dogInReach;
    /// <summary>
    /// Works like characterInReach, but lights a resting dog only while the hands are free and no
    /// module is in use.
    /// </summary>
    public Dog dogInReach
    {
        get { return _dogInReach; }
        set {
            if (value != _dogInReach)
            {
              if (_dogInReach)
                {
                    _dogInReach.Highlight(false);
                }
                if (value && value.isResting)
                {
                    if (!isGrabbing && !isInteractingWithModule)
                    {
                        value.Highlight(true);
                    }
                }
            }
            _dogInReach = value;
        }
    }
    /// <summary>
    /// Derived from grabbing rather than stored, so clearing grabbing is enough to release the held
    /// state everywhere.
    /// </summary>
    public bool isGrabbing { get { return grabbing != null; }}

    [HideInInspector]
    public PlayerDeadObject playerDeadObject;

    public bool IsInteractingWithModule
    {
        get { return isInteractingWithModule; }
    }

    // Highlight
    protected float targetHighlight = 0f;
    protected float timerHighlight = 0f;
    public bool outlineHighlight = false;
    /// <summary>
    /// Reference count of highlight requests; the outline stays on while it is above zero.
    /// </summary>
    protected int highlightCounter = 0;
    protected Color currHighlightColor;

    // Sounds
    private int loopSFXSleeping;
    /// <summary>
    /// Handles returned by AudioManager.PlayLoop, kept so WakeUp and HungerPassOut can stop the
    /// matching loop.
    /// </summary>
    private int loopSFXHungry;

    // Extra Fields
    private int PlayerStatsBlinkTweenID;
    private Vector3 PlayerStatsOriginalSize;

    /// <summary>
    /// Set true for five seconds by IncreaseFoodRecovery after a passed-out player is fed.
    /// </summary>
    public bool doubleNextFood = false;
    public ShipRoom lastRoom;
    float checkRoomTimer = 0f;

    public virtual void Start()
    {
        // Get references
        grabTrigger = GetComponentInChildren<GrabTrigger>();
        highlighter = GetComponent<Highlighter>();
        if (characterModel != null) { charAnimator = characterModel.GetComponent<Animator>(); }
        photonTransformView = GetComponent<PhotonTransformView>();
        playerStamina = GetComponent<PlayerStats>();

        lastPosition = transform.position;
    }

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public virtual void Update()
    {
        // Move Grabbed with Trigger 
        if(grabTrigger != null)
        {
            if(isGrabbing && grabbing.ObjectType == ObjectType.Item)
            {
                 // HAVE TO USE LERP BECAUSE OTHERWISE IT WILL PUSH PLAYER WHEN OBJECT BLOCKS
                grabbing.transform.position = Vector3.Lerp(grabbing.transform.position, grabTrigger.transform.position, 0.5f);
            }
        }

        if (outlineHighlight)
        {
            highlighter.Hover(currHighlightColor);
        }

        // Just to double check
        if(isGrabbing && grabbing.whoIsGrabbing != this){
            grabbing = null;
        }

        // The timer has to pass 0.30 s before a lookup runs and is then reset to zero, so a room
        // query happens roughly three times a second rather than every frame.
        if(checkRoomTimer > 0.30f)   {
            GetCurrentRoom();
            checkRoomTimer = 0f;
        }   else  {
            checkRoomTimer += Time.deltaTime;
        }
    }

    public virtual void FixedUpdate()
    {
    }

    #region Highlight

    /// <summary>
    /// Each true call adds one request and each false removes one. For example, true, true, false
    /// leaves a count of 1, so the outline and the shader value both stay at 1.
    /// </summary>
    public void Highlight(bool active = true)
    {
        if (active) {
            highlightCounter++;
        }
        else {
            highlightCounter = Mathf.Max(highlightCounter - 1, 0);
        }
        currHighlightColor = GameValues.Instance.highlightColorWorkstation;
        targetHighlight = highlightCounter > 0 ? 1 : 0;
        outlineHighlight = highlightCounter > 0;

        Renderer[] r = GetComponentsInChildren<Renderer>();

        foreach (var child in r)
        {
            // Only renderers whose shader name contains "PBR" get the keyword and the _Highlight
            // float; other materials rely on the Highlighter hover in Update.
            if (child.material.shader.name.Contains("PBR"))
            {
                if (!child.material.IsKeywordEnabled("_Highlight"))
                {
                    child.material.EnableKeyword("_Highlight");
                }
                child.material.SetFloat("_Highlight", targetHighlight);               
            }
        }        
    }

    #endregion

    #region Interact Logic

    public void GiveItem(Character targetCharacter)
    {
        // Gives up when the target cannot take an item: asleep, showering, busy at a module, or
        // passed out while the item is not a Fruit.
        if ((targetCharacter.isSleeping || (targetCharacter.isPassedOut && !(grabbing is Fruit))) || (targetCharacter.isInteractingWithModule || targetCharacter.isShowering)) { return; }

        AudioManager.PlayOneShot(grabbing.DropSFX, transform.position);

        // A local copy is kept so the same object is passed to both the Ungrab and Grab RPCs and
        // to the Fruit check.
        GrabObject go = grabbing;

        go.photonView.RPC("Ungrab", RpcTarget.AllViaServer);
        UpdateGrabbingAnimation();

        go.photonView.RPC("Grab", RpcTarget.AllViaServer, new object[] { targetCharacter.photonView.ViewID });
        if (playerStamina != null && targetCharacter.isPassedOut && go is Fruit)
        {
            // Sent to all clients; RecoverFromHunger acts only where the target's view is owned.
            photonView.RPC("RecoverFromHunger", RpcTarget.All, targetCharacter.photonView.ViewID);
        }
        AudioManager.PlayOneShot(dropSFX, transform.position);
    }

    [PunRPC]
    public void RecoverFromHunger(int playerViewID)
    {        
        PlayerCharacter playerGrabbing = null;
        // A view ID of -1 means no player, and the method then does nothing.
        if (playerViewID != -1) { playerGrabbing = PhotonView.Find(playerViewID).gameObject.GetComponent<PlayerCharacter>(); }

        if (playerGrabbing != null && playerGrabbing.photonView.IsMine)
        {
            playerGrabbing.playerStamina.UpdateHunger(-10, false);
            StartCoroutine(GetUpAndEat(playerGrabbing));
        }
    }

    private IEnumerator GetUpAndEat(Character c)
    {
        // Waits half a second, then opens the five-second double-food window. It sets autoPress
        // for three seconds and adds tension when the player gets up.
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(IncreaseFoodRecovery(c));
        c.autoPress = true;
        yield return new WaitForSeconds(3f);
        Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerGetsUpHungerDirtTension);
        c.autoPress = false;
    }

    private IEnumerator IncreaseFoodRecovery(Character c)
    {
        c.doubleNextFood = true;
        yield return new WaitForSeconds(5f);
        c.doubleNextFood = false;
    }

    public void DropItem()
    {
        AudioManager.PlayOneShot(grabbing.DropSFX, transform.position);

        grabbing.photonView.RPC("Ungrab", RpcTarget.AllViaServer);
        UpdateGrabbingAnimation();

        AudioManager.PlayOneShot(dropSFX, transform.position);
    }

    /// <summary>
    /// With no animator it returns at once. Otherwise exactly one of the holding bools can be true,
    /// chosen by the held object's type, and all are false when nothing is held.
    /// </summary>
    protected void UpdateGrabbingAnimation()
    {
        if (charAnimator == null) { return; }

        charAnimator.SetBool("isHoldingBucket", isGrabbing && grabbing.ObjectType == ObjectType.Bucket);
        charAnimator.SetBool("isHoldingMelee", isGrabbing && grabbing.ObjectType == ObjectType.Melee);
        charAnimator.SetBool("isHolding", isGrabbing && grabbing.ObjectType == ObjectType.Item);
    }

    #endregion

    #region Reach

    public void ObjectInReach(GrabObject go, bool enter = true)
    {
        // Reach tracking and highlighting run only on the owning client; remote copies ignore
        // trigger events.
        if(!photonView.IsMine)
        {
            return;
        }

        // While holding something, the object in reach is left unchanged, so a held item cannot be
        // swapped for the object highlighted on the floor.
        if (isGrabbing) { return; }

        // An object being stored is handled like an exit, which clears it from reach.
        if (enter && !go.IsBeingStored)
        {
            if (objectInReach != null && objectInReach != go){
                objectInReach.Highlight(false);
            }
            go.Highlight(true);

            objectInReach = go;
            // A grab object takes priority over a module, so the module outline is switched off
            // while an object is in reach and switched back on when it leaves.
            if (moduleInReach != null) {
                moduleInReach.Highlight(false, this);
            }
        }
        else
        {
            if (objectInReach != null && go == objectInReach)
            {
                objectInReach.Highlight(false);
                objectInReach = null;
            }

            if (moduleInReach != null && !moduleInReach.IsProcessing)
            {
                moduleInReach.Highlight(true, this);
            }
        }
    }

    public void ModuleInReach(Constructable go, bool enter = true)
    {
        if (enter)
        {
            // Accepted when nobody is using the constructable, or when it is a Module that is idle
            // or accepts items while processing; otherwise the enter is ignored.
            if (go.WhoIsUsing == null || ((go is Module) && ((go as Module).IsProcessing == false || (go as Module).acceptsItemWhileProcessing == true)))
            {
                if (constructableInReach != null && constructableInReach != go) {
                    if (photonView.IsMine) {
                        constructableInReach.Highlight(false, this);
                    }
                    if (moduleInReach != null && !moduleInReach.tooltipBalloon.IsShowingDone() && photonView.IsMine)
                    {
                        moduleInReach.HideAvailableInputBalloon();
                    }
                }

                Module m = go is Module ? go as Module : null;

                if (m != null) {
                    // By operator precedence the last clause reads (free hands, stored item and
                    // idle) or a door, so a ModuleDoor always qualifies for the outline.
                    if (((m.needsPlayerActivation && !m.needsItem) && !isGrabbing) || (isGrabbing && m.HasRecipe(grabbing)) || (!isGrabbing && m.hasStoredItem && !m.IsProcessing || m is ModuleDoor)) {
                        if (objectInReach == null || (isGrabbing == objectInReach)) {
                            if (photonView.IsMine) {
                                go.Highlight(true, this);
                            }
                        }
                    }

                    if (m != null)
                    {
                        // A held item the module has no recipe for shows the denied balloon;
                        // otherwise the input balloon shows unless the module keeps its tooltip up
                        // at all times.
                        if(m.tooltipBalloon != null && !m.tooltipBalloon.IsShowingDone() && photonView.IsMine)
                        {
                            if (isGrabbing && !m.HasRecipe(grabbing))
                            {
                                m.ShowDeniedBalloon();
                            }
                            else if (!m.showTooltipAllTimes)
                            {
                                m.ShowAvailableInputBalloon();
                            }
                        }
                    }
                }

                // Recorded on every client, while outlines and balloons change only on the owner's
                // client.
                constructableInReach = go;
                if(m != null) { m.OnModuleReached(this, enter); }
            }           
        }
        else
        {
            if (constructableInReach != null && go == constructableInReach)
            {
                if (photonView.IsMine) {
                    constructableInReach.Highlight(false, this);
                }
                // Leaving while this character is deconstructing sends Deconstruct with false and
                // this view ID, so the work does not continue without anyone in reach.
                if (constructableInReach.IsDeconstructing && constructableInReach.WhoIsDeconstructing == this){
                    constructableInReach.photonView.RPC("Deconstruct", RpcTarget.AllViaServer, new object[] { false, photonView.ViewID });
                }
                if (moduleInReach != null)
                {
                    // The input balloon stays up if the module blocks input, always shows its
                    // tooltip, or is showing its done or no-energy state.
                    if (photonView.IsMine && !moduleInReach.BlockPlayerInput && (!moduleInReach.showTooltipAllTimes && go is Module &&  !(go as Module).tooltipBalloon.IsShowingDone() && !(go as Module).tooltipBalloon.IsShowingNoEnergy()))
                    {
                        moduleInReach.HideAvailableInputBalloon();
                    }
                    moduleInReach.OnModuleReached(this, enter);
                }
                constructableInReach = null;
            }            
        }
    }



    #endregion

    public virtual IEnumerator Die()
    {
        yield return 1;
    }

    #region Force Sleep

    /// <summary>
    /// Every bool parameter on the animator is cleared, not just the sleep or hunger ones, before
    /// the caller sets its own state bool.
    /// </summary>
    public void ResetPlayerState()
    {
        foreach (var p in charAnimator.parameters)
        {
            if (p.type == AnimatorControllerParameterType.Bool)
            {
                charAnimator.SetBool(p.name, false);
            }
        }
        autoPress = false;
        isShowering = false;
        if (isGrabbing)
        {
            DropItem();
        }
    }

    /// <summary>
    /// Runs only for the owner. After the setup it drains fatigue one point per tick while keeping
    /// hunger at the value it had at the start, then waits for WakeUp.
    /// </summary>
    public virtual IEnumerator ForceSleep()
    {
        if (photonView.IsMine)
        {
            ResetPlayerState();            
            isSleeping = true;
            playerStamina.HideHungerUI();
            charAnimator.SetBool("isSleepingFloor", true);

            // Sound
            if (!Singleton<LoopManager>.Instance.IsGameOver())
            {
                AudioManager.PlayOneShot("event:/04_Player/player_pass_out_sleep", transform.position);
                loopSFXSleeping = AudioManager.PlayLoop("event:/04_Player/player_sleeping", transform);
            }

            Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerFallsFatigueTension);

            if (isGrabbing)
            {
                DropItem();
            }

            if (isInteractingWithModule && moduleInReach && moduleInReach.IsProcessing)
            {
                moduleInReach.photonView.RPC("CancelProcessing", RpcTarget.All);
            }

            isInteractingWithModule = false;

            int maxFatigue = playerStamina.GetMaxFatigue();

            float duration = GameValues.Instance.ForceSleepDuration;
            float timer = 0;

            StopUsingShop();

            int freezeHunger = playerStamina.currentHunger;

            this.photonView.RPC("StartBlinkingFatigue", RpcTarget.AllViaServer, new object[] { });

            while (playerStamina.currentFatigue > 0) {
                timer += Time.deltaTime;

                // A tick fires once timer/duration*maxFatigue rounds above zero. For example, with
                // a duration of 10 s and a max fatigue of 100 that is just over 0.05 s, so fatigue
                // falls from 100 to 0 in about 5 s.
                if(Mathf.RoundToInt((timer / duration) * playerStamina.GetMaxFatigue()) > 0 && playerStamina != null){
                    timer = 0;
                    playerStamina.UpdateFatigue(-1, false, false);
                    // Hunger is re-applied from freezeHunger each tick so it cannot change while
                    // the player sleeps.
                    playerStamina.UpdateHunger(freezeHunger, true);
                }
                yield return 1;
            }

            
            yield return StartCoroutine(WakeUp());
        }
    }

    [PunRPC]
    public void StartBlinkingFatigue(){
        // The scale before tweening is stored so StopBlinkingStat can return the stat to it; the
        // tween pulses between 1x and 1.12x every 0.3 s.
        PlayerStatsOriginalSize = playerStamina.fatigueCanvasGroup.transform.localScale;
        PlayerStatsBlinkTweenID = LeanTween.scale(playerStamina.fatigueCanvasGroup.gameObject, playerStamina.fatigueCanvasGroup.transform.localScale * 1.12f, 0.3f).setLoopPingPong().setEaseInCubic().id;
    }

    [PunRPC]
    public void StartBlinkingHunger(){
        PlayerStatsOriginalSize = playerStamina.hungerCanvasGroup.transform.localScale;
        PlayerStatsBlinkTweenID = LeanTween.scale(playerStamina.hungerCanvasGroup.gameObject, playerStamina.hungerCanvasGroup.transform.localScale * 1.12f, 0.3f).setLoopPingPong().setEaseInCubic().id;
    }

    [PunRPC]
    public void StopBlinkingStat(){
        LeanTween.cancel(PlayerStatsBlinkTweenID);
        LeanTween.scale( playerStamina.fatigueCanvasGroup.gameObject, PlayerStatsOriginalSize , 0.5f);
    }

    public IEnumerator WakeUp()
    {
        this.photonView.RPC("StopBlinkingStat", RpcTarget.AllViaServer, new object[] { });
        charAnimator.SetBool("isSleepingFloor", false);

        AudioManager.StopLoop(loopSFXSleeping);
        AudioManager.PlayOneShot("event:/04_Player/player_waking_up", transform.position);

        yield return new WaitForSeconds(0.7f);
        // isSleeping is cleared only after 0.7 s, which keeps the character blocked while the
        // get-up animation plays.
        isSleeping = false;
    }

    /// <summary>
    /// Runs only for the owner. It stays passed out while hunger is at or above HungerMax;
    /// RecoverFromHunger is the path in this file that changes hunger for a passed-out player.
    /// </summary>
    public virtual IEnumerator HungerPassOut()
    {
        if (photonView.IsMine)
        {
            ResetPlayerState();
            isPassedOut = true;
            playerStamina.HideFatigueUI();
            charAnimator.SetBool("isHungry", true);

            // Sound
            if (!Singleton<LoopManager>.Instance.IsGameOver())
            {
                AudioManager.PlayOneShot("event:/04_Player/player_pass_out_hunger", transform.position);
                loopSFXHungry = AudioManager.PlayLoop("event:/04_Player/player_hungry", transform);
            }

            Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerFallsHungerDirtTension);

            if (isGrabbing)
            {
                DropItem();
            }

            if (isInteractingWithModule && moduleInReach && moduleInReach.IsProcessing)
            {
                moduleInReach.photonView.RPC("CancelProcessing", RpcTarget.All);
            }

            isInteractingWithModule = false;

            this.photonView.RPC("StartBlinkingHunger", RpcTarget.AllViaServer, new object[] { });

            float hungerTimer = 0;
            while (playerStamina != null && playerStamina.currentHunger >= GameValues.Instance.HungerMax)
            {
                hungerTimer += Time.deltaTime;
                // Uses the same tick timing as ForceSleep, but each tick passes currentFatigue
                // minus the drain to UpdateFatigue with the true flag.
                int drain = Mathf.RoundToInt((hungerTimer / GameValues.Instance.ForceSleepDuration) * playerStamina.GetMaxFatigue());
                if (drain > 0)
                {
                    hungerTimer = 0;
                    playerStamina.UpdateFatigue((playerStamina.currentFatigue - drain), true, false);
                }
                yield return 1;
            }
            this.photonView.RPC("StopBlinkingStat", RpcTarget.AllViaServer, new object[] { });

            AudioManager.StopLoop(loopSFXHungry);
            charAnimator.SetBool("isHungry", false);
            StopUsingShop();
            yield return new WaitForSeconds(0.7f);
            // Like WakeUp, the flag clears 0.7 s after the animation bool so the player cannot act
            // mid-recovery.
            isPassedOut = false;
        }
    }

    #endregion

    #region Force Movement

    private void StopUsingShop(){
        // Closes the recipe HUD on all clients only if this character is the one using the shop.
        if (photonView.IsMine && ShopManager.Instance.beingUsed && ShopManager.Instance.whoIsUsing == this){
            ShopManager.Instance.photonView.RPC("HideRecipeHUD", RpcTarget.All);
        }
    }

    #endregion

    #region Sound

    [PunRPC]
    public void CreatePing(int viewID)
    {
        // Runs on every client that receives the RPC, so each spawns its own ping effect and
        // sound.
        Instantiate(Resources.Load("FX_Ping"), transform.position, Quaternion.identity);
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/player_att_call", transform.position);

        Dog pet = null;
        // If several pet modules hold a Dog, the last one in the module list is used.
        foreach (var item in Singleton<ModuleManager>.Instance.Modules)
        {
            if (item is ModulePets && (item as ModulePets).pet is Dog) {
                pet = (Dog)(item as ModulePets).pet;
            }
        }

        // Only the client that owns the dog sends it toward the pinging player, so the order is
        // issued once.
        if (pet && pet.photonView.IsMine)
        {
            PlayerCharacter pc =  PhotonView.Find(viewID).gameObject.GetComponent<PlayerCharacter>();
            pet.GoToBuddy(pc);
        }
    }

    [PunRPC]
    public void CreatePingOffset(int viewID, Vector3 offset)
    {
        Instantiate(Resources.Load("FX_Ping"), transform.position + offset, Quaternion.identity);
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/player_att_call", transform.position);
    }

    #endregion

    #region Room

    /// <summary>
    /// Keeps the last known room when the position is in no room, and falls back to the entrance
    /// room when no room has been found yet, so the result is not null as long as an entrance room
    /// is set.
    /// </summary>
    public ShipRoom GetCurrentRoom()
    {
        ShipRoom newRoom = Singleton<RoomManager>.Instance.GetRoomThatContains(transform.position, 2);
        if(newRoom != null)
        {
            lastRoom = newRoom;
        }

        if(lastRoom == null)
        {
            lastRoom = Singleton<RoomManager>.Instance.entranceRoom;
        }
        return lastRoom;
    }

    #endregion

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The write and read sides must stay in the same order and types; only the dead flag is
        // sent.
        if (stream.IsWriting)
        {
            stream.SendNext(dead);
        }
        else
        {
            dead = (bool)stream.ReceiveNext();
        }
    }
}
