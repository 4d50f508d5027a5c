/*
 * Grows goo in a ventilation shaft over ten stages. Once fully dirty, the shaft drips alien dirt
 * and spits at intervals. The Photon owner rolls the random timings and sends the SetGoo, Spit and
 * floor-dirt RPCs, while every client runs the same timers in Update and receives the spit timers
 * through OnPhotonSerializeView. Update attaches the shaft to its room once the construction grid
 * exists. Cleaning resets growth, and SetQuarantineImmunity fades a quarantine overlay material in
 * or out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Rewired;

public class ModuleVentilationShaft : Module, IPunObservable
{
    /// <summary>
    /// Seconds accumulated toward the next goo stage; reset to zero each time a stage is reached.
    /// </summary>
    private float timeToDirt;
    private float timeToSpit;
    public int currStage;
    /// <summary>
    /// Full growth time, rolled between 0.7 and 1.3 times the game value; each stage lasts a tenth
    /// of it, and it is re-rolled after every stage.
    /// </summary>
    private float timeToBecomeDirty;
    private float nextTimeToSpit;

    //False until aprox. the 1st second of the game, createing grid issues at the start
    private bool markGridAsOcuppied;

    public ParticleSystem drip;
    public GameObject duct;

    private DuctGooAnimationManager animationManager;

    /// <summary>
    /// Only the owner sets this in Start, so on other clients the countdown begins at zero.
    /// </summary>
    private float cooldownTimer;

    public readonly int gooStages = 10;

    /// <summary>
    /// Index-aligned with renderers: entry i is the material renderer i had at Start, used to
    /// restore it after quarantine.
    /// </summary>
    private List<Material> originalMaterials = new List<Material>();

    protected override void Start()
    {
        base.Start();

        for (int i = 0; i < renderers.Length; i++)
        {
            originalMaterials.Add(renderers[i].material);
        }

        animationManager = GetComponentInChildren<DuctGooAnimationManager>();

        if (photonView.IsMine)
        {
            timeToBecomeDirty = GameValues.Instance.TimeToShaftBecomeDirty * Random.Range(.7f, 1.3f);

            nextTimeToSpit = GameValues.Instance.ShaftSpitInterval + GameValues.Instance.VariationTimeForShaftSpit * Random.Range(-1f, 1f);

            cooldownTimer = GameValues.Instance.ShaftTimeBeforeStartingTimer;
        }

        tooltipBalloon.gameObject.SetActive(false);

        StartCoroutine(ShaftUpdater());
    }

    //update the shafts growth stage every now and then to sync the animation with its status, to fix when a user joins after the shaft is dirty.
    IEnumerator ShaftUpdater()
    {
        while(true)
        {
            //update goo stage. send it to all players in the game.
            yield return new WaitForSeconds(5f);

            if (photonView.IsMine)
            {
                photonView.RPC("SetGoo", RpcTarget.AllViaServer, currStage, gooStages);
            }
        }
    }

    public void SetQuarantineImmunity(Renderer[] renderers, bool value)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            // Assumes the passed array matches the renderers cached in Start in order and length.
            Material original = originalMaterials[i];

            if (value == false)
            {
                //Do not modify the original materials that do not have the quarantine materials.
                if (r.materials.Length == 1)
                {
                    // A lone original material means no overlay is present, so there is nothing to
                    // fade out.
                    if (r.sharedMaterial == original)
                        continue;
                    // A lone non-original material is the overlay itself; putting the original
                    // back underneath lets it fade out as the second slot.
                    r.materials = new Material[] { original, r.sharedMaterial };
                }
                
                // An overlay already at zero immunity is dropped at once without tweening.
                if (r.materials.Length > 1 && r.materials[1].GetFloat("_Immunity") == 0)
                {
                    r.materials = new Material[] { r.material };
                    continue;
                }
            }

            // Adds a fresh copy of the quarantine material as the second slot, so each renderer
            // fades its own instance.
            if (r.materials.Length < 2)
                r.materials = new Material[] { original, Instantiate(Spray.QuarantineMaterial) };

            // Fades _Immunity on the second slot from its current value to 1 or 0 over 0.2
            // seconds.
            LeanTween.value(r.materials[1].GetFloat("_Immunity"), value ? 1 : 0, 0.2f).setOnUpdate((float v) =>
            {
                // Guards against the slot having been collapsed by another call while the tween
                // runs.
                if (r.materials.Length > 1)
                    r.materials[1].SetFloat("_Immunity", v);

            })
            .setOnComplete(() =>
            {
                // At the end only one material remains: the original when fading out, the overlay
                // when fading in.
                if (value == false)
                    r.materials = new Material[] { original };
                else
                    r.materials = new Material[] { r.materials[1] };
            });
        }
    }

    int shake;
    bool shaking;
    
    protected override void Update()
    {
        // Returning before base.Update freezes all timers and the base module while paused.
        if (Singleton<LoopManager>.Instance.GamePaused)
            return;

        base.Update();

        // Don't select the room or enable the particle system when the QT is going to activate.
        if (InQuarantine)
        {
            // Stops dripping and the pre-spit shake; no timer advances while quarantined.
            CancelInvoke("Drip");

            LeanTween.cancel(shake);
            shaking = false;

            return;
        }

        //Once the construction grid is set, mark as ocuppied, to set up ventilation shaft rooms.
        if (!markGridAsOcuppied && Singleton<ConstructionGrid>.Instance.matrix != null)
        {
            // Retries every frame until a room is found, then registers once: marks the grid cell,
            // joins the room's shaft list and reparents under the room.
            var room = GetCurrentRoom()[0];

            if (room != null)
            {
                markGridAsOcuppied = true;

                Singleton<ConstructionGrid>.Instance.MarkAsOccupied(constructionTier, ConstructionGrid.WorldToGrid(transform.position));

                room.shafts.Add(this);
                transform.parent = room.transform;
            }
        }

        //Cooldown before starting the growth.
        if (cooldownTimer > 0)
            cooldownTimer -= Time.deltaTime;

        if (cooldownTimer <= 0)
        {
            if (!isDirty)
            {
                drip.gameObject.SetActive(false);
                CancelInvoke("Drip");
                timeToDirt += Time.deltaTime;

                // Example: with timeToBecomeDirty rolled to 60 seconds, a stage completes after 6
                // seconds; ten stages make the shaft dirty.
                if (timeToDirt > timeToBecomeDirty / gooStages)
                {
                    // Every client advances the stage locally; only the owner broadcasts it.
                    ++currStage;
                    if (photonView.IsMine)
                        photonView.RPC("SetGoo", RpcTarget.AllViaServer, currStage, gooStages);
                    timeToDirt = 0;
                    timeToBecomeDirty = GameValues.Instance.TimeToShaftBecomeDirty * Random.Range(.7f, 1.3f);
                    // Dirty once the stage reaches gooStages, after which this growth branch no
                    // longer runs.
                    isDirty |= currStage >= gooStages;

                    // Dripping starts 2.2 seconds later and repeats every 2 seconds until
                    // cancelled.
                    if (isDirty)
                        InvokeRepeating("Drip", 2.2f, 2f);
                }
            }
            else
            {
                drip.gameObject.SetActive(true);

                timeToSpit += Time.deltaTime;
                // The shaking flag keeps a single shake tween during the last 5 seconds before a
                // spit.
                if (nextTimeToSpit - timeToSpit < 5 && !shaking)
                {
                    shaking = true;
                    Vector3 originalPos = duct.transform.position;
                    Transform tube = duct.transform.GetChild(0);
                    Vector3 tubeOriginalPos = tube.position;

                    // Moving the duct to its own position makes the tween a 5-second timer; each
                    // update jitters the duct within 0.015 units of its start while holding the
                    // child tube at its original world position.
                    shake = LeanTween.move(duct, duct.transform.position, 5).setOnUpdate((float value) => {
                        Vector3 p = Random.insideUnitSphere * 0.015f;

                        duct.transform.position = originalPos + p;

                        tube.position = tubeOriginalPos;

                    }).setOnComplete(() => {
                        duct.transform.position = originalPos;
                        tube.position = tubeOriginalPos;
                    }).id;
                }

                // After the spit the timer restarts and the next interval is the base interval
                // plus or minus up to the variation.
                if (timeToSpit > nextTimeToSpit)
                { 
                    LeanTween.cancel(shake);
                    shaking = false;
                    
                    //Function for shaft spitting...
                    if (photonView.IsMine)
                        photonView.RPC("Spit", RpcTarget.AllViaServer);
                    timeToSpit = 0;
                    nextTimeToSpit = GameValues.Instance.ShaftSpitInterval + GameValues.Instance.VariationTimeForShaftSpit * Random.Range(-1f, 1f);
                }
            }
        }
    }

    void Drip()
    {
        // Only the owner paints, since the RPC already reaches all clients.
        if (!photonView.IsMine)
            return;

        Vector3 position = deliveryTransform.position;
        // Offsets the splat up to 0.5 units on the floor plane around the delivery point.
        Vector2 random2dVector = UnityEngine.Random.insideUnitCircle * 0.5f;
        position.x += random2dVector.x;
        position.z += random2dVector.y;
        PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllViaServer, DirtType.Alien, position);
    }

    [PunRPC]
    public void Spit()
    {
        //GOO ANIMATION...
        animationManager.Spit(1f);
    }

    [PunRPC]
    public void SetGoo(int currentStage, int totalStages)
    {
        // Maps only the second half of growth to the animation: stage 5 of 10 gives 0, stage 7
        // gives 0.4, stage 10 gives 1; lower stages clamp to 0.
        animationManager.SetGoo(Mathf.Max(0, (((float)currentStage / (float)totalStages - 0.5f) / 0.5f)));
    }

    public override void OnClean(bool clean)
    {
        base.OnClean(clean);
        
        LeanTween.cancel(shake);
        
        shaking = false;
        
        if (clean)
        {
            // Growth restarts from stage zero and both timers restart too.
            currStage = 0;
            
            timeToDirt = 0;
            timeToSpit = 0;
            animationManager.Clean();
            Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.shaftIsCleanedTension);
        }
    }

    public void DirtFloor()
    {
        // Spreading runs on every client; only the scatter of splats below is owner-only.
        SpreadDirt();

        if (!photonView.IsMine)
            return;

        var force = 0.06f;
        var radius = 1f;
        var amount = 12;

        ShipRoom room = GetCurrentRoom()[0];

        Vector3 position = storeTransform.position;
        // Each offset adds to the previous point, so the twelve positions form a random walk from
        // the store point with steps up to 1 unit.
        for (int i = 0; i < amount; i++)
        {
            Vector2 random2dVector = Random.insideUnitCircle * radius;
            position.x += random2dVector.x;
            position.z += random2dVector.y;

            //Check to se if the position is inside the current ShipRoom
            if (Singleton<RoomManager>.Instance.GetRoomThatContains(position, 2) == room)
                PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.All, DirtType.Alien, position, Random.Range(0f, 360f), force);
        }
    }

    private void SpreadDirt()
    {
        var room = GetCurrentRoom()[0];
        // Gathers colliders within 1.5 units on layers 0 and 9.
        Collider[] overlappedColliders = Physics.OverlapSphere(storeTransform.position, 1.5f, (1 << 0) | (1 << 9));

        foreach (Collider overlappedCollider in overlappedColliders)
        {
            var c = overlappedCollider.GetComponentInParent<Constructable>();

            // Doors are skipped entirely, including the character check below.
            if (c is ModuleDoor)
                continue;

            if (c != null)
            {
                var rooms = c.GetCurrentRoom();

                // A constructable counts if either of its first two rooms is the shaft's room.
                if (rooms[0] == room || (rooms.Length > 1 && rooms[1] == room))
                    c.Clean(false);
            }

            // Spreading dirt.
            var character = overlappedCollider.GetComponent<Character>();
            if (character != null)
            {
                if (character.playerStamina != null)
                {
                    // Only non-quarantined players whose last room is the shaft's room gain dirt.
                    if (character.lastRoom == room && character is PlayerCharacter && !(character as PlayerCharacter).InQuarantine)
                        character.playerStamina.UpdateDirt((int)GameValues.Instance.DirtinessIncreasePerCheck, false, false);
                }
            }
        }
        // Tension rises once per call, whether or not anything was nearby.
        Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.shaftSpreadsDirtTension);
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The owner writes both spit timers and others overwrite theirs, so shake timing follows
        // the owner; read order must match write order.
        if (stream.IsWriting)
        {
            //We own this player: send the others our data
            stream.SendNext(timeToSpit);
            stream.SendNext(nextTimeToSpit);
        }
        else
        {
            //Network player, receive data
            timeToSpit = (float)stream.ReceiveNext();
            nextTimeToSpit = (float)stream.ReceiveNext();
        }
    }
}
