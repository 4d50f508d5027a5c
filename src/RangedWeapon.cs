/*
 * Fires networked shots for a held weapon. Update runs only on the holder's own client. There it
 * adjusts aim through AimAssist, refills an empty clip after reloadTime, and starts the Shoot
 * coroutine when the fire cooldown, clip and holder stamina allow. Shoot sends the Burst RPC to
 * every client once per round. Burst spawns scatter projectiles through Projectile and plays the
 * effects everywhere, while only the owning client vibrates the controller and spends a round. The
 * timer field serves as both fire cooldown and reload clock, and recoilIncrement grows with each
 * trigger cycle until StopUse resets it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Rewired;
using Sirenix.OdinInspector;
using UnityEngine;

public class RangedWeapon : GrabObject
{
    [BoxGroup("Weapon")] public int staminaSpentShooting = 3;
    [BoxGroup("Weapon")] public int damage = 1;
    /// <summary>
    /// Shots per second: Update waits 1 / fireRate seconds after a burst ends, so 2 gives 0.5 s.
    /// </summary>
    [BoxGroup("Weapon")] public float fireRate = 2f;

    /// <summary>
    /// Rounds per trigger cycle; each round is one Burst RPC, and rounds are spaced 1 / burstRate
    /// seconds apart.
    /// </summary>
    [Title("BURST and SCATTER", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")]
    public int burst = 1;

    [BoxGroup("Weapon")] public float burstRate = 1f;
    /// <summary>
    /// Passed to the projectile; above zero, impact damages every Vulnerable in a sphere of this
    /// radius instead of only the collider hit.
    /// </summary>
    [Title("AREA ATTACK", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")] public float damageAreaSize;
    /// <summary>
    /// Maximum random yaw, in degrees either way, added to each projectile; scatter is how many
    /// projectiles one Burst spawns.
    /// </summary>
    [BoxGroup("Weapon")] public float scatterSpread;
    [BoxGroup("Weapon")] public int scatter = 1;

    /// <summary>
    /// Rounds per clip; currClip counts down on the owning client and Update refills it after
    /// reloadTime.
    /// </summary>
    [Title("CLIP AND RELOAD", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")]
    public int clip = 1;

    [BoxGroup("Weapon")] public float reloadTime;

    [Title("BULLET", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")]
    public float range = 5f;

    [BoxGroup("Weapon")] public float bulletSpeed = 0.1f;

    /// <summary>
    /// Extra yaw spread per accumulated trigger cycle, capped by recoilClampMax.
    /// </summary>
    [Title("RECOIL", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")]
    public float recoil;

    [BoxGroup("Weapon")] public float recoilClampMax = 10f;

    /// <summary>
    /// Lerp factor and trigger radius handed to the projectile's homing component, used only in
    /// projectile mode.
    /// </summary>
    [Title("PLAYER AID", null, TitleAlignments.Left, true, true)] [Range(0, 1)] [BoxGroup("Weapon")]
    public float homingAid = 0.05f;

    [BoxGroup("Weapon")] public float homingAidTriggerSize = 1f;
    /// <summary>
    /// Fraction of the way the aim turns toward the locked target; 0 turns AimAssist off entirely.
    /// </summary>
    [Range(0, 1)] [BoxGroup("Weapon")] public float aimAssist = 1f;
    [BoxGroup("Weapon")] public float aimAssistTriggerSize = 1f;

    [Title("VIBRATION", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")]
    public int motorIndex;

    [BoxGroup("Weapon")] public float motorLevel = 1f;
    [BoxGroup("Weapon")] public float duration = 0.1f;

    [Title("REFERENCES", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")]
    public bool useProjectileAsParticle;

    [BoxGroup("Weapon")] public GameObject projectile;
    [BoxGroup("Weapon")] public Transform projectileSpawnPoint;
    [BoxGroup("Weapon")] public Light shootingLight;
    [BoxGroup("Weapon")] public GameObject weaponMuzzle;
    [BoxGroup("Weapon")] public Transform weaponModel;
    [Title("AUDIO", null, TitleAlignments.Left, true, true)] [BoxGroup("Weapon")] [FMODUnity.EventRef] public string shotSoundEvent;

    /// <summary>
    /// Spawn rotation set by AimAssist on the owning client; other clients fire along
    /// transform.rotation instead.
    /// </summary>
    private Quaternion aim;
    private Vulnerable closestTarget;
    /// <summary>
    /// Seconds since the last burst ended; serves as both the fire cooldown and the reload clock.
    /// </summary>
    private float timer;
    private int currClip;
    /// <summary>
    /// True while Shoot runs, so Update cannot start an overlapping burst.
    /// </summary>
    private bool isShooting;
    /// <summary>
    /// Trigger cycles since the last StopUse, which feeds the recoil spread.
    /// </summary>
    private int recoilIncrement;

    // Start is called before the first frame update
    public override void Start()
    {
        base.Start();
        timer = 0;
        // Begins with a full clip, and the flash and muzzle stay hidden until the first Burst.
        currClip = clip;
        isShooting = false;
        recoilIncrement = 0;

        if (shootingLight != null)
        {
            shootingLight.enabled = false;
        }

        if (weaponMuzzle != null)
        {
            weaponMuzzle.SetActive(false);
        }
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
        timer += Time.deltaTime;

        // Firing decisions are made only where the holder's PhotonView is mine; other clients only
        // receive Burst RPCs.
        if (whoIsGrabbing && whoIsGrabbing.photonView.IsMine)
        {
            if (aimAssist > 0)
            {
                AimAssist();
            }

            if (isBeingUsed && !isShooting)
            {
                // Reload needs an empty clip and reloadTime seconds since the last burst ended,
                // because Shoot resets timer at the end.
                if (currClip <= 0 && timer >= reloadTime)
                {
                    timer = 0;
                    currClip = clip;
                }

                if (currClip > 0 && timer >= 1 / fireRate && whoIsGrabbing.playerStamina.CanIncreaseFatigue(staminaSpentShooting))
                {
                    recoilIncrement++;

                    StartCoroutine(Shoot());
                    // Stamina is charged once per trigger cycle, not once per round of a burst.
                    whoIsGrabbing.playerStamina.UpdateFatigue(staminaSpentShooting, ignoreAura: false);
                }
            }
        }
    }

    public void LateUpdate()
    {
    }

    protected override void OnGrab()
    {
    }

    protected override void OnUngrab()
    {
    }

    [PunRPC]
    public override void StartUse(Vector3 direction, PhotonMessageInfo info)
    {
        // As an RPC handler this sets the attack animation on every client.
        whoIsGrabbing.charAnimator.SetBool("isAttacking", true);
        
        base.StartUse(direction, info);
    }

    [PunRPC]
    public override void StopUse(PhotonMessageInfo info)
    {
        whoIsGrabbing.charAnimator.SetBool("isAttacking", false);

        // Clears accumulated recoil, so the next trigger press starts with only scatterSpread.
        recoilIncrement = 0;
        base.StopUse(info);
    }

    IEnumerator Shoot()
    {
        isShooting = true;

        whoIsGrabbing.charAnimator.SetTrigger("Recoil");
        for (var i = 0; i < burst; i++)
        {
            // Each round goes to all clients, so every client spawns the projectiles and effects.
            base.photonView.RPC(nameof(Burst), RpcTarget.All);

            // Burst decrements currClip on the owner, so running out mid-burst ends the loop
            // early.
            if (currClip <= 0)
            {
                break;
            }

            if (burst > 1)
            {
                // Example: burst 3 with burstRate 10 spaces the rounds 0.1 s apart.
                yield return new WaitForSeconds(1 / burstRate);
            }
        }

        // The cooldown for the next cycle counts from the end of the burst, not from its start.
        timer = 0;
        isShooting = false;
    }

    [PunRPC]
    void Burst()
    {

        for (int i = 0; i < scatter; i++)
        {
            Projectile();
        }

        EZCameraShake.CameraShaker.Instance.ShakeOnce(1, 20, 0, 0.3f, new(.25f, .25f, .25f), new(.2f, .2f, .2f));

        StartCoroutine(BlinkLight());
        StartCoroutine(WeaponMuzzle());

        // Only the owning client vibrates and spends ammo, so currClip is kept only there.
        if (whoIsGrabbing.photonView.IsMine)
        {
            if (whoIsGrabbing is PlayerCharacter)
            {
                (whoIsGrabbing as PlayerCharacter).rewiredPlayer.SetVibration(motorIndex, motorLevel, duration);
            }

            currClip--;
        }
    }

    void Projectile()
    {
        var spawnRotation = whoIsGrabbing && whoIsGrabbing.photonView.IsMine && aimAssist > 0 ? aim : transform.rotation;
        // Loads the prefab of the same name from Resources, so the projectile asset must be stored
        // there.
        var proj = Instantiate(Resources.Load(projectile.name) as GameObject, projectileSpawnPoint.position, spawnRotation);

        // The sound plays once per projectile, so a scatter of 5 plays it 5 times.
        if (!string.IsNullOrEmpty(shotSoundEvent))
        {
            FMODUnity.RuntimeManager.PlayOneShot(shotSoundEvent, transform.position);
        }

        var angle = proj.transform.eulerAngles;
        // The yaw offset is up to ±scatterSpread plus up to ±min(recoilIncrement × recoil,
        // recoilClampMax). For example, recoil 2 after 7 cycles gives 14, which is clamped to ±10
        // degrees.
        angle.y += Random.Range(-1f, 1f) * scatterSpread + Random.Range(-1f, 1f) * Mathf.Min(recoilIncrement * recoil, recoilClampMax);
        proj.transform.eulerAngles = angle;

        RangedWeaponProjectile weaponProjectile = proj.GetComponent<RangedWeaponProjectile>();

        if (useProjectileAsParticle)
        {
            weaponProjectile.InitializeAsProjectile(this, damage, range, bulletSpeed, damageAreaSize, homingAid, homingAidTriggerSize);
        }
        else
        {
            Collider hitCol;
            Vector3 dest;
            // Hitscan along the layer mask up to range; on a miss the shot goes to the full-range
            // point with no collider.
            if (Physics.Raycast(proj.transform.position, proj.transform.forward, out RaycastHit hit, range, -11781))
            {
                hitCol = hit.collider;
                dest = hit.point;
            }
            else
            {
                hitCol = null;
                dest = proj.transform.position + proj.transform.forward * range;
            }

            weaponProjectile.InitializeAsParticle(this, damage, dest, bulletSpeed, damageAreaSize, hitCol);
        }
    }

    void AimAssist()
    {
        if (whoIsGrabbing && whoIsGrabbing.photonView.IsMine)
        {
            // Aims half a unit above the target's pivot.
            var objectPositionOffset = Vector3.up * 0.5f;

            Vector3 start = whoIsGrabbing.transform.position + whoIsGrabbing.transform.forward;
            Vector3 dir = whoIsGrabbing.transform.forward;
            Ray r = new(start, dir);
            // Sphere cast of radius aimAssistTriggerSize, starting one unit ahead of the holder
            // and running along its forward. The hits are sorted nearest first, so the first
            // visible Vulnerable wins.
            var hits = Physics.SphereCastAll(r, aimAssistTriggerSize, range, -44549)
                .OrderBy(h => h.distance).ToList();
            r1 = r;
            closestTarget = null;

            foreach (var h in hits)
            {
                Vulnerable vulnerable = h.collider.GetComponent<Vulnerable>();
                if (vulnerable != null)
                {
                    // The line-of-sight ray starts at the cast start but takes the
                    // holder-to-target direction. The target is accepted if the masked ray hits
                    // nothing within the hit distance plus one unit.
                    var dirToTarget = (vulnerable.transform.position - whoIsGrabbing.transform.position).normalized;
                    r = new(start, dirToTarget);
                    r2 = r;
                    if (!Physics.Raycast(r, h.distance + 1, 4096))
                    {
                        closestTarget = vulnerable;
                        break;
                    }
                }
            }

            if (closestTarget != null)
            {
                var pos = closestTarget.transform.position + objectPositionOffset;

                // Turns from the spawn point's rotation toward the target by aimAssist: 1 points
                // straight at it, 0.5 goes halfway.
                aim = Quaternion.Lerp(projectileSpawnPoint.transform.rotation,
                    Quaternion.LookRotation(pos - projectileSpawnPoint.transform.position), aimAssist);
            }
            else
            {
                // With no target, shots follow the weapon's own rotation.
                aim = transform.rotation;
            }
        }
    }

    /// <summary>
    /// Last cast rays, kept only for OnDrawGizmos.
    /// </summary>
    Ray r1;
    Ray r2;

    /// <summary>
    /// Editor gizmos: spheres at the start, middle and end of the aim-assist cast, the cast line,
    /// and the line of sight to the chosen target.
    /// </summary>
    void OnDrawGizmos()
    {
        if (whoIsGrabbing)
        {
            Gizmos.DrawWireSphere(whoIsGrabbing.transform.position + whoIsGrabbing.transform.forward, aimAssistTriggerSize);
            Gizmos.DrawWireSphere(whoIsGrabbing.transform.position + (whoIsGrabbing.transform.forward * range / 2),
                aimAssistTriggerSize);
            Gizmos.DrawWireSphere(whoIsGrabbing.transform.position + (whoIsGrabbing.transform.forward * range),
                aimAssistTriggerSize);

            Gizmos.DrawLine(r1.origin, whoIsGrabbing.transform.position +
                                       (whoIsGrabbing.transform.forward * range));

            if (closestTarget)
            {
                Gizmos.DrawLine(r2.origin, closestTarget.transform.position);
            }
        }
    }

    IEnumerator BlinkLight()
    {
        if (shootingLight)
        {
            // Lights the flash for a single frame.
            shootingLight.enabled = true;
            yield return null;
            shootingLight.enabled = false;
        }
    }

    IEnumerator WeaponMuzzle()
    {
        if (weaponMuzzle)
        {
            // Turning it off first re-enables a muzzle still showing from a shot less than 0.2 s
            // earlier, so its enable logic runs again.
            weaponMuzzle.SetActive(false);
            weaponMuzzle.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            weaponMuzzle.SetActive(false);
        }
    }
}
