/*
 * Broom weapon that sweeps floor dirt and can knock back enemies. Each sweep spawns a clean or
 * dirty cloud effect. On the holder's own client, it also charges fatigue, scans nearby dirt
 * cells, plays a sweep sound and broadcasts a broom dirt-floor RPC. cleanTimer marks recent
 * contact with dirt and selects the dirty effect and the sound's Goo value. cleanDelay is set when
 * the sound plays and suppresses further effects and sounds for 0.16 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMOD;
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Photon.Pun;

public class Broom : MeleeWeapon
{
    [BoxGroup("Broom")]
    public Transform broomFXClean;
    public Transform broomFXDirt;

    Transform ownerTransform;
    
    public Transform hitPosTransform;
    
    Animator animator;

    float cleanTimer;
    float cleanDelay;

    public Color balloonColor;
    float balloonTimer;
    
    EventInstance broomCleanEvent;

    int cleaned;

    public override int grabPriority => 0;

    private void Awake()
    {
        ownerTransform = GetComponent<Transform>();
        animator = GetComponentInChildren<Animator>();
    }

    public override void Start()
    {
        base.Start();
        
        // Registers itself as a critical item with the loop manager on start.
        Singleton<LoopManager>.Instance.criticalItems.Add(this);
    }

    public override void Update()
    {
        // While the broom is held or stored, the balloon is hidden and its countdown reset, so the
        // balloon reappears only after 10 idle seconds and then again every 10 seconds.
        if (isBeingGrabbed || IsBeingStored)
        {
            tooltipBalloon.HideBalloon("BroomLocation");
            balloonTimer = 0f;
        }else if (balloonTimer > 10)
        {
            balloonTimer = 0;
            tooltipBalloon.HideBackground();
            tooltipBalloon.SetArrowColor(balloonColor);
            tooltipBalloon.SetScale(new Vector3(2.5f, 2.5f, 2.5f));
            tooltipBalloon.ShowBalloon("BroomLocation", 0f);
        }
        else
        {
            balloonTimer += Time.deltaTime;
        }
        
        base.Update();
        
        // Both timers count down until they reach zero or below, and checks elsewhere treat zero
        // or less as expired.
        if (cleanTimer > 0) cleanTimer -= Time.deltaTime;
        
        if (cleanDelay > 0) cleanDelay -= Time.deltaTime;
    }

    public void BroomCleaningSwipe()
    {
        if (whoIsGrabbing == null) return;
        
        if (cleanDelay <= 0)
        { 
            // Type 0 is the dirt cloud and type 1 the clean cloud. ErasePaint runs after this, so
            // the choice reflects dirt found on an earlier swipe.
            if (cleanTimer > 0)
            {
                SpawnCloudFX(0);
            }
            else
            {
                SpawnCloudFX(1);
            }
        }

        // Fatigue, the dirt scan, the sound and the floor RPC run only on the owning client. The
        // cloud effect above runs wherever this method is called.
        if (whoIsGrabbing.photonView.IsMine)
        {
            whoIsGrabbing.playerStamina.UpdateFatigue((int)GameValues.Instance.MopFatigueCost, false, false);

            ErasePaint();
        }
    }

    public override void Hit()
    {
        BroomCleaningSwipe();
    }

    public void Attack()
    {
        if (whoIsGrabbing == null)
        {
            return;
        }
        
        // Candidates are non-trigger colliders on layers 16 or 18 within 1 unit of hitPosTransform
        // whose Vulnerable is stunnable.
        Collider[] hitObjectsColliders = Physics.OverlapSphere(hitPosTransform.position, 1f);

        float minDis = Single.MaxValue;
        Vulnerable closestVulnerable = null;

        var hitObjectsColliderList = new List<Collider>(hitObjectsColliders);
        hitObjectsColliderList = hitObjectsColliderList.FindAll((c) =>
            (c.isTrigger == false) && ((c.gameObject.layer == 16 || c.gameObject.layer == 18) && c.GetComponent<Vulnerable>() != null && c.GetComponent<Vulnerable>().stunnable));

        bool isNotAllStunned = hitObjectsColliderList.Any((e) => e.GetComponent<Vulnerable>().isStunned == false);

        // check if there's a stunned vulnerable and target not-stunned vulnerable first
        if (isNotAllStunned)
        {
            hitObjectsColliderList.RemoveAll((e) => e.GetComponent<Vulnerable>().isStunned == true);

            // OrderBy is deferred, so the sort by distance runs only when First is called inside
            // the count check.
            var orderedCollider =
                hitObjectsColliderList.OrderBy((e) => Vector3.Distance(e.transform.position, hitPosTransform.position));

            if (hitObjectsColliderList.Count > 0)
            {
                Stun(orderedCollider.First().GetComponent<Vulnerable>());
            }
        }
        // all vulnerable in hit also stunned, target the lowest stun stage
        else
        {
            var orderedCollider =
                hitObjectsColliderList.OrderBy((e) => e.GetComponent<Vulnerable>().stunStage);

            // An empty candidate list also ends up in this branch, because Any is false on an
            // empty list; the count check then skips stunning.
            if (hitObjectsColliderList.Count > 0)
            {
                Stun(orderedCollider.First().GetComponent<Vulnerable>());
            }
        }
    }

    public void Stun(Vulnerable vulnerable)
    {
        vulnerable.GetComponent<EnemyAI>().Agent.enabled = false;

        Vector3 direction = (vulnerable.transform.position - whoIsGrabbing.transform.position).normalized;
        // The horizontal push is scaled to 150000, but y is replaced by the target's height plus
        // 0.5. For example, a target at y = 2 gets an upward component of 2.5.
        direction *= 150000;
        direction.y = vulnerable.transform.position.y + 0.5f; 

        vulnerable.GetComponentInChildren<Rigidbody>().ResetInertiaTensor();
        vulnerable.GetComponentInChildren<Rigidbody>().AddForce(direction, ForceMode.Force);

        // The push is applied on any client that calls Stun, but only the holder's owner sends the
        // Stun RPC to everyone.
        if (whoIsGrabbing.photonView.IsMine) vulnerable.photonView.RPC("Stun", RpcTarget.All, false);
    }

    void BroomAttackSound()
    {
        // One sound instance is created on first use and reused, then reattached and restarted on
        // each call.
        if (!broomCleanEvent.isValid())
        {
            broomCleanEvent = RuntimeManager.CreateInstance("event:/06_Items/03_Minor_Items/01_Broom/broom_sweep");
        }

        RuntimeManager.AttachInstanceToGameObject(broomCleanEvent,GetComponent<Transform>(),transform.parent.parent.GetComponent<Rigidbody>());
        // ErasePaint updates cleanTimer before calling this, so Goo is 1 when the current swipe
        // touched dirt.
        broomCleanEvent.setParameterValue("Goo",cleanTimer > 0 ? 1 : 0);
        broomCleanEvent.start();
        // Starts the 0.16 s throttle that also gates cloud effects.
        cleanDelay = 0.16f;
    }
    
    void ErasePaint()
    {
        if (whoIsGrabbing == null)
        {
            return;
        }
        
        // The scan covers cells between the positions offset by ±1.15 world units on x and z. It
        // keeps cells within 1.15 of the centre cell measured in cell steps: from (10,10), (11,10)
        // at distance 1 is kept and (11,11) at 1.41 is not.
        float radius = 1.15f;
        
        Cell gridpos = PaintDirtManager.Instance.WorldToDirtGridPos(transform.position);
        Cell gridminus = PaintDirtManager.Instance.WorldToDirtGridPos(transform.position - new Vector3(radius,0,radius));
        Cell gridplus = PaintDirtManager.Instance.WorldToDirtGridPos(transform.position + new Vector3(radius,0,radius));
        // Only the room holding the centre cell is scanned. Without a room the scan is skipped,
        // but the sound and the RPC still run.
        ShipRoom room = Singleton<RoomManager>.Instance.GetRoomThatContains(gridpos);

        if (room != null)
        {
            for (short x = gridminus.x; x <= gridplus.x; x++)
            {
                for (short y = gridminus.y; y <= gridplus.y; y++)
                {
                    Cell grid = new Cell(x,y);
                    if (Vector2.Distance(new Vector2(grid.x,grid.y), new Vector2(gridpos.x,gridpos.y)) <= radius)
                    {
                        if (room.dirtGrid.ContainsKey(grid) && room.dirtGrid[grid] == true)
                        {
                            // Any dirty cell in range sets cleanTimer to 0.3 s. The scan only
                            // reads dirtGrid.
                            cleanTimer = 0.3f;
                        }
                    }
                }
            }
        }
        
        if (cleanDelay <= 0)
        {
            BroomAttackSound();
        }
        Vector3 pos = whoIsGrabbing.transform.position + whoIsGrabbing.transform.forward * 0.5f;
        // AllBuffered keeps the call for players who join later. The mark is placed half a unit
        // ahead of the holder, using the holder's yaw.
        PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllBuffered, DirtType.Broom, pos, whoIsGrabbing.transform.localEulerAngles.y);
    }
    
    void SpawnCloudFX(int type)
    {
        if (whoIsGrabbing == null)
        {
            return;
        }

        Transform spawned;
        
        // Type 1 spawns the clean effect; any other value spawns the dirt effect.
        if (type == 1)
        {
            spawned = Instantiate(broomFXClean, whoIsGrabbing.transform.position, whoIsGrabbing.transform.rotation);
        }
        else
        {
            spawned = Instantiate(broomFXDirt, whoIsGrabbing.transform.position, whoIsGrabbing.transform.rotation);
        }

        // Effects are parented to the broom at a fixed local offset so they follow it, and each
        // one is destroyed after 5 seconds.
        spawned.parent = transform;

        spawned.transform.localPosition = new Vector3(-0.429f, -0.054f, 1.117f);

        StartCoroutine(DelayedDestroy(spawned.gameObject, 5));
    }
    
    IEnumerator DelayedDestroy(GameObject obj, float time)
    {
        yield return new WaitForSeconds(time);
        Destroy(obj);
    }

    protected override void OnGrab()
    {
        // The animator's Stages value is 1 while the broom is held and 0 after release.
        animator.SetInteger("Stages",1);
    }

    protected override void OnUngrab()
    {
        animator.SetInteger("Stages",0);
    }
}
