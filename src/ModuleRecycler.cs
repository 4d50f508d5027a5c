/*
 * Recycler module that takes items over the network, holds one in its front slot and queues more.
 * Processing puts the user into position and starts looped audio. Near the end it switches to the
 * recycle animation, then pays credits, destroys the item and handles enemies and dead players.
 * When a cycle ends, the next queued item is pulled forward with StoreItem(-1). Otherwise the user
 * is released. Earned credits appear as a floating number that flies to the credits label before
 * the value is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelvoVik.OutOfSpace.Input;
using SelvoVik.OutOfSpace.UI;
using FMOD.Studio;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class ModuleRecycler : Module
{
    [TitleAttribute("Recycler")]
    public string proccessingStateName;
    public Animator recyclerAnimator;
    public Transform playerInteractPosition;

    [SerializeField][EventRef][FoldoutGroup("Audio")]
    private string doneSFX;
    [SerializeField][EventRef][FoldoutGroup("Audio")]
    private string recycleSFX;
    [SerializeField][EventRef][FoldoutGroup("Audio")]
    private string loopSFX;

    /// <summary>
    /// Handle from AudioManager.PlayLoop; it is stopped on cancel or when the recycle stage begins.
    /// </summary>
    private int loopSFXId;
    private GrabObject input;
    /// <summary>
    /// Length in seconds of the processing clip, or 2 without a state name; OnProcessing compares
    /// the timer against it.
    /// </summary>
    private float proccessingTimer;
    /// <summary>
    /// Makes the stage-3 switch in OnProcessing happen once per cycle; it is reset on finish and on
    /// cancel.
    /// </summary>
    private bool hasRecyclingAnimationBegun;
    private NavMeshAgent agent;
    /// <summary>
    /// Slot i holds queuedItems[i], so this list needs at least three entries.
    /// </summary>
    public List<Transform> queuedItemsPositions;
    /// <summary>
    /// Created in Start; hasStoredItem, canStoreItem and LateUpdate all read it.
    /// </summary>
    private List<GrabObject> queuedItems;
    public override bool hasStoredItem => storedItem != null || queuedItems.Count > 0;
    /// <summary>
    /// With two queued items a new one is accepted and queued, making three; with three it is
    /// refused.
    /// </summary>
    public override bool canStoreItem => queuedItems.Count < 3;

    private bool createNumberNextFixedUpdate;
    private int numberToCreate;
    private CurrencyUI currencyUI;

    protected override void Start(){
        base.Start();

        queuedItems = new List<GrabObject>();
    }

    /// <summary>
    /// Sale numbers are spawned here from a flag set in OnFinishProcessing. The recycler's world
    /// position is turned into a screen point, and the flag is cleared so each sale makes one
    /// number.
    /// </summary>
    protected void FixedUpdate(){
        if(createNumberNextFixedUpdate){
            var currencyScreenPosition = CameraManager.Instance.camera.WorldToScreenPoint(transform.position);
        
            ShowCurrencyNumber(numberToCreate, transform.position, currencyScreenPosition);
            createNumberNextFixedUpdate = false;
        }
    }
    protected override void Update() {
        // The animator is frozen by zero speed while paused, but base.Update still runs.
        if(Singleton<LoopManager>.Instance.GamePaused) {
            recyclerAnimator.speed = 0;
        }else {
            recyclerAnimator.speed = 1;
        }
        base.Update();
    }

    void LateUpdate() {
        // Dropping destroyed entries first keeps every index within queuedItemsPositions.
        queuedItems.RemoveAll(o => o == null);//safety check, in case the float items somewhere.
        for(int i = 0; i < queuedItems.Count; i++) {
            // Each frame a queued item snaps to its slot plus a random offset of up to 0.05 units,
            // so it visibly jitters.
            queuedItems[i].transform.position = queuedItemsPositions[i].position + UnityEngine.Random.insideUnitSphere * 0.05f;
        }
    }

    [PunRPC]
    public override void StoreItem(int itemViewID) {
        GrabObject item = null;

        //if using the custom parameter -1, moves the item from the queued position to the front
        if(itemViewID == -1) {
            if(queuedItems.Count > 0) {
                item = queuedItems[0];
                item.transform.parent = storeTransform;
                queuedItems.RemoveAt(0);
            } else {
                return;
            }
        } else {
            item = PhotonView.Find(itemViewID).gameObject.GetComponent<GrabObject>();
        }

        // Stays -1 when nobody is grabbing the item; it is passed on to OnStoreItem and
        // ActivateModule.
        int playerId = -1;
        Character whoIsGrabbing = null;
        if(item.whoIsGrabbing) {
            playerId = item.whoIsGrabbing.photonView.ViewID;
            whoIsGrabbing = PhotonView.Find(playerId).gameObject.GetComponent<Character>();
        }
        OnStartStoreItem(item);
        if(item != null) {
            // Acceptance needs either an idle module or acceptsItemWhileProcessing. The actual
            // storing below still requires canStoreItem.
            if(!isProcessing || acceptsItemWhileProcessing) {
                if(canStoreItem || acceptsItemWhileProcessing) {
                    Highlight(false, whoIsGrabbing);
                    // The grabbing character loses its highlight target and its held item so it no
                    // longer carries this object.
                    if(item.whoIsGrabbing != null) {
                        if(item.whoIsGrabbing.objectInReach != null) {
                            item.whoIsGrabbing.objectInReach.Highlight(false);
                            item.whoIsGrabbing.objectInReach = null;
                        }
                        item.whoIsGrabbing.grabbing = null;
                    }
                    RuntimeManager.PlayOneShot("event:/06_Items/00_General/Place_Item", transform.position);

                     if(tooltipBalloon && !tooltipBalloon.IsShowingDone()) {
                        tooltipBalloon.HideBalloon(string.Empty);
                    }

                    if(canStoreItem) {
                        item.whatIsStoring = this;
                        item.whatIsStoringViewID = this.photonView.ViewID;
                        // Decides between the front slot and the queue.
                        bool alreadyHaveAnItem = storedItem != null;
                        item.transform.parent = deliveryTransform && item.whoIsGrabbing == null ? deliveryTransform : storeTransform;
                        if(!alreadyHaveAnItem) {
                            item.transform.parent = storeTransform;
                            storedItem = item;
                            if(item.overrideStored) {
                                item.transform.localPosition = item.overrideStoredPosition;
                                item.transform.localRotation = item.overrideStoredRotation;
                            } else {
                                item.transform.localPosition = Vector3.zero;
                                item.transform.localRotation = Quaternion.identity;
                            }
                            // Recipes are looked up only for the item entering the front slot.
                            GetCurrentAvailableRecipies(item);
                        } else {
                            queuedItems.Add(item);
                            // Queued items hang under deliveryTransform; LateUpdate then places
                            // them in their slots.
                            item.transform.parent = deliveryTransform;
                        }
                        item.whoIsGrabbing = null;
                        item.whoIsGrabbingViewID = -1;
                        item.RemovePhysics();
                        item.ResetShelfTime();
                        // Disabling the transform view stops network position sync so the
                        // recycler's local placement holds.
                        var transformView = item.GetComponent<PhotonTransformView>();
                        if(transformView != null) {
                            transformView.enabled = false;
                        }
                        // Only a front-slot item activates the module; queued items wait for
                        // OnFinishedProcessing.
                        if(!alreadyHaveAnItem) {
                            OnStoreItem(item, playerId);
                            ActivateModule(playerId);
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// Runs only on the user's owning client. The agent is disabled so the tweens can move the
    /// character, which slides and turns over 0.2 seconds to the interact point while keeping its
    /// own height.
    /// </summary>
    void StartPlayerAnimation() {
        if(!whoIsUsing || !whoIsUsing.photonView.IsMine) {
            return;
        }

        if(whoIsUsing.grabbing != null) {
            whoIsUsing.DropItem();
        }

        agent = whoIsUsing.GetComponent<NavMeshAgent>();
        agent.enabled = false;

        whoIsUsing.charAnimator.SetBool("isRecycling", true);

        LeanTween.move(whoIsUsing.gameObject, new Vector3(playerInteractPosition.position.x, whoIsUsing.transform.position.y, playerInteractPosition.position.z), 0.2f);
        LeanTween.rotate(whoIsUsing.gameObject, playerInteractPosition.eulerAngles, 0.2f);
    }

    void EndPlayerAnimation() {
        // The flags are cleared before the null check so they reset even when nobody is using the
        // module.
        blockPlayerInput = false;
        isProcessing = false;

        if(whoIsUsing == null) {
            return;
        }

        if(whoIsUsing.photonView.IsMine) {
            whoIsUsing.charAnimator.SetBool("isRecycling", false); 
            whoIsUsing.ModuleInReach(this, false);
        }

        // The NavMeshAgent is re-enabled on every client, not only the owner.
        whoIsUsing.GetComponent<NavMeshAgent>().enabled = true;
        whoIsUsing = null;
    }

    public override void OnInitialize() {
        currencyUI = FindObjectOfType<CurrencyUI>();
        if( !string.IsNullOrEmpty(proccessingStateName) ){
            // The first clip whose name contains the state name sets the duration; if none match,
            // the timer keeps its value, 0 by default.
            foreach (var clip in recyclerAnimator.runtimeAnimatorController.animationClips)
            {
                if( clip.name.Contains(proccessingStateName) ) {
                    proccessingTimer = clip.length;
                    break;
                }
            }                        
        }else{
            proccessingTimer = 2f;
        }
    }

    public override void OnStartProcessing() {
        isProcessing = true;
        blockPlayerInput = true;
        // Stage 1 is the waiting stage before OnProcessing switches to stage 3.
        recyclerAnimator.SetInteger("Stages", 1);
        StartPlayerAnimation();
        loopSFXId = AudioManager.PlayLoop(loopSFX, thisTransform);
    }

    public override void OnCancelProcessing(GrabObject input) {
        hasRecyclingAnimationBegun = false;
        // A cancelled item is shown and released. Its owner lifts it one unit and flings it with
        // random sideways force between -100000 and 100000 and upward force 700000, unless it is
        // an enemy.
        if(input != null) {
            input.gameObject.SetActive(true);
            input.SetActiveRenderers(true);
            input.Ungrab();
            if(input.photonView.IsMine) {
                input.transform.position = transform.position + Vector3.up;
                if(!(input is GrabObjectEnemy)) {
                    input.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.Range(-100000, 100000), 700000, UnityEngine.Random.Range(-100000, 100000));
                }
            }
        }
        recyclerAnimator.SetTrigger("Reset");
        recyclerAnimator.SetInteger("Stages", 0);
        EndPlayerAnimation();
        AudioManager.StopLoop(loopSFXId);
    }

    public override void OnProcessing(float timer) {
        // This fires once the timer reaches the clip length. With a 1.5 second clip, timers of 3.0
        // and 2.0 do nothing and 1.4 triggers it, after which input can no longer cancel.
        if( timer <= proccessingTimer && !hasRecyclingAnimationBegun) {
            hasRecyclingAnimationBegun = true;
            playerInputCanCancelProcess = false;
            recyclerAnimator.SetInteger("Stages", 3);
            AudioManager.StopLoop(loopSFXId);
            AudioManager.PlayOneShot(recycleSFX, thisTransform.position);
        }
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        this.input = input;
        hasRecyclingAnimationBegun = false;
        playerInputCanCancelProcess = true;
        var currencyChange = 0;
        // Without a recipe input the payout is the item cost times the sale percent. A cost of 199
        // at 25 percent gives 49.75, truncated to 49.
        if( currentRecipe.Input == null ){
            currencyChange = (int) (ShopManager.Instance.ItemCost(input)*(GameValues.Instance.CreditsPercentPerSale/100f));
        }else{
            currencyChange = currentRecipe.currencyChangeOnProcess;
        }
        // Only gains show the coin effect and number, and the number waits for the next
        // FixedUpdate.
        if( currencyChange > 0 ){
            createNumberNextFixedUpdate = true;
            numberToCreate = currencyChange;
            ShowCurrencyEffect();
        }

        // Recycling a dead player dirties the recycler and revives that player.
        if( input is PlayerDeadObject ){
            DirtFromCocoon(); // call dirt method if the player is being recycled

            (input as PlayerDeadObject).RevivePlayer(this);
        }
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/cash", thisTransform.position);
        
        recyclerAnimator.SetInteger("Stages", 0);
        if(input == null) return;
        // Only the owner destroys the networked object; PhotonNetwork.Destroy removes it on the
        // other clients.
        if(input.photonView.IsMine) {
            PhotonNetwork.Destroy(input.photonView);
        }
        Singleton<AchievementsManager>.Instance.AddValueAchievement("RecycleItems", 1);
        // Enemies are recognized by an ObjectId containing "Enemy". They are marked as killed,
        // taken off the spawn list, and add tension.
        if(input.ObjectId.Contains("Enemy")) {
            Singleton<LoopManager>.Instance.hasKilled = true;
            Singleton<SpawnManager>.Instance.Enemies.Remove(input.GetComponent<EnemyAI>());
            Singleton<LoopManager>.Instance.AddTensionLevel((float)GameValues.Instance.alienEliminatedTension);
        }
    }

    public void DirtFromCocoon(){
        // Adds tension and marks the module dirty. It removes the CreateDirtBelow component when
        // dirtBelow is set, then updates the materials.
        Singleton<LoopManager>.Instance.AddTensionLevel((float)GameValues.Instance.recyclerGetsDirtyTension);
        isDirty = true;
        if(isDirty && dirtBelow != null )Destroy(GetComponent<CreateDirtBelow>());
        UpdateMaterials(true, 0.2f, 1f);
        OnClean();
    }

    public override void OnFinishedProcessing(Character whoWasUsing)
    {
        // The user reference is restored because EndPlayerAnimation needs it.
        whoIsUsing = whoWasUsing;
        if(queuedItems.Count > 0) {
            if(base.photonView.IsMine) {
                // The owner alone sends StoreItem(-1) to every client, which moves the queue head
                // forward and reactivates the module.
                base.photonView.RPC("StoreItem", RpcTarget.All, -1);
            }
        }else {
            EndPlayerAnimation();
            whoIsUsing = null;
        }
    }

    void ShowCurrencyEffect(){
        // The coin effect spawns at the recycler and is not destroyed here.
        Instantiate(Resources.Load<GameObject>("FX_CoinSpawn"), thisTransform.position, thisTransform.rotation);
    }
    
    void ShowCurrencyNumber(int value, Vector3 worldPosition, Vector3 animatePos) {
        // The label is anchored at the bottom-left corner, so anchoredPosition is in canvas units
        // from that corner.
        var currencyValue = Instantiate(currencyUI.labelFXPrefab, Vector3.zero, Quaternion.identity, currencyUI.transform.parent);
        currencyValue.rectTransform.anchorMin = Vector3.zero;
        currencyValue.rectTransform.anchorMax = Vector3.zero;
        currencyValue.color = (value>0?currencyUI.positiveColor : currencyUI.negativeColor);
        // The format yields "+50" for 50, "-5" for -5 and "0" for zero.
        currencyValue.text = value.ToString("+#;-#;0");

        LeanTween.value(0f, 30f, 1f)
            .setEaseOutElastic()
            .setOnUpdate((float floatValue) => {
                Vector3 updatePos = animatePos;
                var scaleFactor = currencyUI.transform.parent.GetComponent<Canvas>().scaleFactor;
                // Screen pixels are divided by the canvas scale, and 10% of the screen height is
                // added in pixels. With scale 2, point (800, 400) and height 1080 this gives (400,
                // 308). The elastic tween then raises the label up to 30 more units over one
                // second.
                var UIPosY = updatePos.y / scaleFactor  + Screen.height*0.1f;
                var UIPosX = updatePos.x / scaleFactor;
                updatePos = new Vector2(UIPosX, UIPosY + floatValue);
                currencyValue.rectTransform.anchoredPosition = updatePos;
            })
            .setOnComplete(() => {
                CurrencyNumberToUI(currencyValue.gameObject, value);
            });
    }

    void CurrencyNumberToUI(GameObject go, int value) {
        // The label flies to the credits text over 0.4 seconds while shrinking and spinning. The
        // credits text is reset to unit scale first so repeated punches do not compound, then
        // punched after 0.3 seconds, and the label is destroyed when the punch ends.
        Text mainText = currencyUI.playerCredits;
        LeanTween.move(go, mainText.transform, 0.4f).setEaseInExpo();
        LeanTween.scale(go, Vector3.zero, 0.4f).setEaseInExpo();
        LeanTween.rotate(go,new Vector3(0,0,999), 0.4f).setEaseInExpo();
        mainText.transform.localScale = Vector3.one;
        LeanTween.scale(mainText.gameObject, mainText.transform.localScale*1.5f, 1f)
            .setEasePunch()
            .setDelay(0.3f)
            .setOnComplete(() => {
                Destroy(go);
            });
        // Credits are added on this client 0.2 seconds later, while the label is still flying.
        StartCoroutine(RewardCurrency(value));
    }

    IEnumerator RewardCurrency(int value) {
        yield return new WaitForSeconds(0.2f);
        Singleton<LoopManager>.Instance.Credits += value;
    }

}
