/*
 * A grabbable spray that quarantines a nearby player or constructable. While the owning client
 * uses it, each time usageTimer reaches zero it picks the closest object in inReach, which
 * SprayTrigger fills, and raises a progress value on it through RPCs. Switching or losing the
 * target resets that progress. After enough consecutive ticks on one target, it sends the
 * quarantine RPC, ungrabs itself and destroys itself. The static helpers add a second overlay
 * material to renderers to show progress and immunity.
 */
using UnityEngine;
using Photon.Pun;
using Sirenix.OdinInspector;
using FMODUnity;
using System.Collections.Generic;


public class Spray : GrabObject
{
    [SerializeField]
    private float usageMaxTimer;

    private Animator animator;

    [SerializeField, EventRef] [FoldoutGroup("Audio")]
    private string sprayStartSFX;

    [SerializeField, EventRef] [FoldoutGroup("Audio")]
    private string sprayLoopSFX;
    private int sprayLoopId;

    private float targetTimer;
    public PhotonView target;
    public PhotonView newTarget;

    public List<GameObject> inReach = new List<GameObject>();

    public Material quarantineMaterial;
    /// <summary>
    /// The static helpers use this shared material. The first Spray to run Start fills it, and
    /// later sprays leave it unchanged.
    /// </summary>
    public static Material QuarantineMaterial;

    public Transform triggerTransform;

    public override int grabPriority
    {
        get { return 4; }
    }

    public override void Start()
    {
        base.Start();
        if (QuarantineMaterial == null)
        {
            QuarantineMaterial = quarantineMaterial;
        }

        LoopManager.Instance.criticalItems.Add(this);

        animator = GetComponentInChildren<Animator>();
        animator.SetBool("Charged", true);
    }

    /// <summary>
    /// Measures from triggerTransform and returns null when inReach is empty. On a tie the earlier
    /// entry is kept, because only a strictly smaller distance replaces the current pick.
    /// </summary>
    private PhotonView GetClosest() {
        var closest = float.MaxValue;
        PhotonView closestView = null;

        foreach (var obj in inReach) {
            var distance = Vector3.Distance(triggerTransform.position, obj.transform.position);
            if (distance < closest) {
                closestView = obj.GetComponent<PhotonView>();
                closest = distance;
            }
        }
        return closestView;
    }

    public override void Update()
    {
        base.Update();
        // Only the owning client runs target selection; other clients see the results through the
        // RPCs it sends.
        if (isBeingUsed && photonView.IsMine)
        {
            if(usageTimer <= 0)
            {
                newTarget = GetClosest();

                // No target is in reach, so the previous target's overlay is cleared and the
                // target is dropped.
                if (newTarget == null) {
                    if (target) {
                        if (target)
                        {
                            target.RPC("SetQuarantineMaterial", RpcTarget.All, 0f);
                        }
                        target = null;
                    }
                }
                else if (target != newTarget) {
                    if (target) {
                        target.RPC("SetQuarantineMaterial", RpcTarget.All, 0f);
                    }
                    target = newTarget;
                    targetTimer = 0f;

                    target.RPC("SetQuarantineMaterial", RpcTarget.All, 0f);

                }
                else {
                    // Progress grows by usageMaxTimer per tick on the same target. With
                    // usageMaxTimer 0.5 it reads 0.5, 1, 1.5, 2, 2.5, and the sent progress (half
                    // of it) goes 0.25 to 1.25.
                    targetTimer += usageMaxTimer; 

                    target.RPC("SetQuarantineMaterial", RpcTarget.All, targetTimer/2);

                    // The comparison is strict, so 2 is not enough. In the 0.5 example, the fifth
                    // consecutive tick quarantines the target.
                    if (targetTimer > 2f) {
                        target.RPC("SetQuarantine", RpcTarget.AllViaServer, true);

                        photonView.RPC("Ungrab", RpcTarget.AllViaServer);
                        photonView.RPC("DestroySelf", RpcTarget.AllViaServer);
                    }
                }
                newTarget = null;

                // The timer is reset each tick. Fatigue is charged per tick while a holder exists,
                // with the cost truncated to an int.
                usageTimer = usageMaxTimer;
                if (whoIsGrabbing)
                {
                    whoIsGrabbing.playerStamina.UpdateFatigue((int)GameValues.Instance.SprayFatigueCost);
                }
            }
        }
    }

    [PunRPC]
    public void DestroySelf() {
        // The RPC reaches every client, but only the owner performs the network destroy.
        if (photonView.IsMine)
        {
            PhotonNetwork.Destroy(photonView);
        }
    }

    protected override void OnUngrab()
    {
        // Releasing the spray stops its use locally, passing an empty message info.
        StopUse(default(PhotonMessageInfo));
    }

    [PunRPC]
    public override void StartUse(Vector3 direction, PhotonMessageInfo info)
    {
        // A repeated StartUse during use is ignored, so a second loop sound never starts and
        // overwrites sprayLoopId.
        if (isBeingUsed) { return; }
        target = null;
        newTarget = null;

        animator.SetInteger("Stages", 1);
        AudioManager.PlayOneShot(sprayStartSFX, transform.position);
        sprayLoopId = AudioManager.PlayLoop(sprayLoopSFX, transform);

        base.StartUse(direction, info);
    }

    [PunRPC]
    public override void StopUse(PhotonMessageInfo info)
    {
        // The overlay is cleared only on a target not already in quarantine, so a finished
        // quarantine keeps its look.
        if (target) {
            if ((target.GetComponent<Constructable>() && !target.GetComponent<Constructable>().InQuarantine) ||
                (target.GetComponent<PlayerCharacter>() && !target.GetComponent<PlayerCharacter>().InQuarantine)) {
                target.RPC("SetQuarantineMaterial", RpcTarget.All, 0f);
            }
        }
        animator.SetInteger("Stages", 0);
        // This is checked before base.StopUse runs, so the loop is stopped only if StartUse had
        // actually begun use.
        if (isBeingUsed)
        {
            AudioManager.StopLoop(sprayLoopId);
        }

        base.StopUse(info);
    }

    /// <summary>
    /// A positive progress ensures the renderer has a second slot holding its own copy of the
    /// shared material. Zero or below strips the renderer back to its first material.
    /// </summary>
    public static void SetQuarantineMaterial(Renderer[] renderers, float progress) {
        foreach (var r in renderers) {
            if (progress > 0f) {
                if (r.materials.Length == 1)
                {
                    r.materials = new Material[]{
                        r.material,
                        Instantiate(QuarantineMaterial)
                    };

                }
                // The value is mapped into 0..1. Progress 0.25 gives 0.5, and anything of 1 or
                // more gives 1.
                r.materials[1].SetFloat("_Progression", Mathf.Clamp((progress + 0.5f) / 1.5f, 0f, 1f));
                // Immunity is zeroed only while progress is below 1.
                if (progress < 1f) r.materials[1].SetFloat("_Immunity", 0f);
            }
            else {
                r.materials = new Material[]{ r.material };
            }
        }
    }

    /// <summary>
    /// Clearing immunity on a renderer without an overlay does nothing. If the overlay has zero
    /// immunity, clearing removes it at once. Otherwise the overlay is ensured and _Immunity tweens
    /// to 1 or 0 over 0.2 seconds, and a clearing tween drops the overlay when it finishes.
    /// </summary>
    public static void SetQuarantineImmunity(Renderer[] renderers, bool value) {
        foreach (var r in renderers) {
            if (!value && r.materials.Length == 1) {
                continue;
            }
            if (!value && r.materials.Length > 1 && r.materials[1].GetFloat("_Immunity") == 0f) {
                r.materials = new Material[]{ r.material };
                continue;
            }
            if (r.materials.Length < 2) {
                r.materials = new Material[] { r.material, Instantiate(QuarantineMaterial) };
            }

            LeanTween.value(r.materials[1].GetFloat("_Immunity"), value ? 1 : 0, 0.2f)
             .setOnUpdate((float v)=> { if (r.materials.Length > 1) r.materials[1].SetFloat("_Immunity", v); })
             .setOnComplete(()=> { if (!value) r.materials = new Material[] { r.material }; });
        }
    }
}
