/*
 * Moves and resolves one shot spawned by RangedWeapon. The mode depends on which Initialize method
 * the weapon calls right after Instantiate. As a particle it has no physics: Update slides it
 * toward a precomputed destination and applies damage on arrival. As a projectile its Rigidbody
 * moves it forward in FixedUpdate and its collider arms after a short distance; a trigger contact
 * or passing range ends it. Hits go through Damage, which sends the damage RPC only from the
 * owner's client; the Destroy coroutine then strips the visuals and removes the object a second
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;

public class RangedWeaponProjectile : MonoBehaviour
{
    private int damage = 1;
    private float range = 5f;
    private float speed = 15f;

    /// <summary>
    /// Until the shot is this far from its spawn point, its collider and homing stay off.
    /// </summary>
    private float ignoreCollision = 0.3f;
    private Vector3 initialPos = Vector3.zero;

    /// <summary>
    /// Damage radius; above zero, every non-trigger collider in the sphere is handled at impact.
    /// </summary>
    private float area;

    public HomingProjectile homing;
    public ParticleSystem hitParticle;
    public MeshRenderer meshRenderer;
    public Rigidbody rgbody;
    public Collider col;
    public GameObject bulletMesh;
    
    [Title("Audio", null, TitleAlignments.Left, true, true)] 
    [SerializeField, FMODUnity.EventRef] private string gooHitSoundEvent;
    [SerializeField, FMODUnity.EventRef] private string wallHitSoundEvent;
    
    private bool isProjectile;
    private Vector3 destination;
    private Collider hitSomething;
    /// <summary>
    /// Set at the start of Destroy, so Update, FixedUpdate and OnTriggerEnter stop acting during
    /// the one-second teardown.
    /// </summary>
    private bool destroyed;
    private RangedWeapon owner;

    public void Start()
    {
        // Start runs after the Initialize call made in the same frame as Instantiate, so this
        // records the spawn point used for range and arming distance.
        initialPos = transform.position;
    }

    public void InitializeAsParticle(RangedWeapon owner, int damage, Vector3 destination, float speed, float area, Collider hitSomething)
    {
        isProjectile = false;

        this.owner = owner;
        this.damage = damage;
        this.speed = speed;
        this.area = area;
        this.destination = destination;
        this.hitSomething = hitSomething;

        // Particle mode needs no physics, so the Rigidbody and collider are removed.
        if (rgbody != null)
        {
            Destroy(rgbody);
        }

        if (col != null)
        {
            Destroy(col);
        }

        hitParticle.gameObject.SetActive(false);
    }

    public void InitializeAsProjectile(RangedWeapon owner, int damage, float range, float speed, float area, float homingAid, float homingTriggerSize)
    {
        isProjectile = true;

        this.owner = owner;
        this.damage = damage;
        this.range = range;
        this.speed = speed;
        this.area = area;
        this.hitSomething = null;

        homing.lerp = homingAid;
        homing.GetComponent<CapsuleCollider>().radius = homingTriggerSize;
        // Homing starts disabled and is switched on together with the collider once the arming
        // distance is passed.
        homing.gameObject.SetActive(false);

        rgbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        col.enabled = false;

        hitParticle.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!destroyed)
        {
            if (isProjectile)
            {
                // The col null check covers the collider having been destroyed.
                if (col != null && !col.enabled && Vector3.Distance(initialPos, transform.position) > ignoreCollision)
                {
                    col.enabled = true;
                    homing.gameObject.SetActive(true);
                }

                if (!destroyed && Vector3.Distance(initialPos, transform.position) > range)
                {
                    StartCoroutine(Destroy());
                }
            }
            else
            {
                var dir = destination - transform.position;
                // ClampMagnitude stops each step at the destination: with 0.05 left and a step of
                // 0.3 it moves exactly 0.05, so the 0.1 check below is met rather than overshot.
                var translation = Vector3.ClampMagnitude(dir.normalized * speed * Time.deltaTime, dir.magnitude);
                transform.Translate(translation, Space.World);

                if (Vector3.Distance(transform.position, destination) < 0.1f)
                {
                    // hitSomething is null after a miss, which sends Damage down the area path.
                    Damage(hitSomething);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (isProjectile && !destroyed && rgbody != null)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so speed is in units per
            // second.
            rgbody.MovePosition(transform.position + transform.forward * speed * Time.deltaTime);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Particles resolve on arrival, not on contact; trigger colliders such as homing zones are
        // ignored.
        if (!isProjectile) { return; }

        if (destroyed)
        {
            return;
        }

        if (other.isTrigger)
        {
            return;
        }
        
        Damage(other);
    }


    void Damage(Collider other = null)
    {
        // The area path handles area attacks and particle shots that hit no collider.
        if (area > 0 || other == null)
        {
            var cols = Physics.OverlapSphere(transform.position, area);

            foreach (var col in cols)
            {
                if (!col.isTrigger)
                {
                    Vulnerable vulnerable = col.GetComponent<Vulnerable>();
                    if (vulnerable != null)
                    {
                        if (!string.IsNullOrEmpty(gooHitSoundEvent))
                        {
                            FMODUnity.RuntimeManager.PlayOneShot(gooHitSoundEvent, transform.position);
                        }
                        
                        // Every client runs this, but only the client owning the holder, or the
                        // weapon itself when no one holds it, sends the RPC. Damage is therefore
                        // applied once, while the sounds play on every client.
                        if (owner.whoIsGrabbing != null ? owner.whoIsGrabbing.photonView.IsMine : owner.photonView.IsMine)
                        {
                            vulnerable.photonView.RPC(nameof(vulnerable.TakeDamage), RpcTarget.All, damage);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(wallHitSoundEvent))
                        {
                            FMODUnity.RuntimeManager.PlayOneShot(wallHitSoundEvent, transform.position);
                        }
                    }
                }
            }
        }
        else
        {
            var vulnerable = other.GetComponent<Vulnerable>();
            if (vulnerable != null)
            {
                if (!string.IsNullOrEmpty(gooHitSoundEvent))
                {
                    FMODUnity.RuntimeManager.PlayOneShot(gooHitSoundEvent, transform.position);
                }
                
                if (owner.whoIsGrabbing != null ? owner.whoIsGrabbing.photonView.IsMine : owner.photonView.IsMine)
                {
                    vulnerable.photonView.RPC(nameof(vulnerable.TakeDamage), RpcTarget.All, damage);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(wallHitSoundEvent))
                {
                    FMODUnity.RuntimeManager.PlayOneShot(wallHitSoundEvent, transform.position);
                }
            }
        }

        hitParticle.gameObject.SetActive(true);
        
        StartCoroutine(Destroy());
    }

    IEnumerator Destroy()
    {
        // Visuals and physics go at once and the object a second later, so the hit particle has
        // time to play.
        destroyed = true;

        Destroy(col);
        Destroy(rgbody);
        Destroy(homing);
        Destroy(meshRenderer);
        Destroy(bulletMesh);
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
}
