/*
 * A ground enemy that can become a flying one. Evolve creates a networked egg, tells every client
 * which roach is inside, and starts the egg's timer at half the normal egg spawn time. When the
 * egg hatches it calls the Fly RPC, which reactivates the roach, swaps its material and sets the
 * Flying animator flag. Each frame, Update pauses or resumes the animator and nav agent along with
 * the game, and while flying it runs one looping sideways sway tween that is cancelled during
 * stuns or pauses. Spit plays the particle systems cached from spitObj at Start.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class Cockroach : EnemyAI
{
    /// <summary>
    /// OnDestroy passes each ID in this list to AudioManager.StopLoop, so any loop added here stops
    /// when the roach is destroyed.
    /// </summary>
    public List<int> loopingSounds = new List<int>();

    public static int walkingSounds;

    public bool flying;
    public bool insideEgg;

    public GameObject eggFlyingPrefab;
    public bool canSpit = true;

    public Material flyingCockroachMaterial;

    private ParticleSystem[] particles;

    private int framesToEvolve;

    private int moveTweenId;
    private bool movingSideways;

    public ParticleSystem hidingParticles;

    protected override void Start()
    {
        base.Start();

        // Cached once, so Spit plays only the systems that exist under spitObj when Start runs.
        particles = spitObj.GetComponentsInChildren<ParticleSystem>();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        foreach (int loopID in loopingSounds)
            AudioManager.StopLoop(loopID);
    }

    public void Evolve()
    {
        // A roach that is already flying never creates another egg.
        if (!flying)
        {
            CreateEgg();
        }
    }

    [PunRPC]
    public void Fly()
    {
        insideEgg = false;
        // Right after hatching, the roach gets one second of invulnerability and is kept active
        // for four seconds.
        Vulnerable.invulnerableTimer = 1f;
        keepActiveTimer = 4f;
        gameObject.SetActive(true);
        Agent.enabled = true;

        gameObject.layer = 18;
        inactive = false;

        hidingParticles.gameObject.SetActive(false);

        // Tweens to unit scale, the same scale the egg gives the roach while it is hidden.
        LeanTween.scale(gameObject, Vector3.one, 0.2f);

        flying = true;
        animator.SetBool("Flying", true);
        // The agent no longer turns the roach while it flies; the Move state turns it with LookAt
        // only when it spits.
        Agent.updateRotation = false;

        foreach (var renderer in enemyMesh.transform.Find("Enemy").GetComponentsInChildren<Renderer>())
            renderer.material = flyingCockroachMaterial;

        // Removes the CreateDirtBelow component so it stops running on the flying roach.
        if (GetComponent<CreateDirtBelow>())
            Destroy(GetComponent<CreateDirtBelow>());
    }

    private void CreateEgg()
    {
        // InstantiateSceneObject makes the egg a room object instead of one owned by this roach's
        // client.
        EggCockroachFlying egg = PhotonNetwork.InstantiateSceneObject(eggFlyingPrefab.name, transform.position, transform.rotation).GetComponent<EggCockroachFlying>();
        // SetRoachInEgg must arrive before InitializeRPC, because the egg's Initialize reads
        // roach; both are sent to all clients in this order.
        egg.photonView.RPC("SetRoachInEgg", RpcTarget.All, photonView.ViewID);

        Cell gridPosition = PaintDirtManager.Instance.WorldToDirtGridPos(transform.position);
        // Half the normal egg timer. For example, a 10 s timer gives 5 s, which the egg splits
        // into three stages of about 1.67 s each.
        egg.photonView.RPC("InitializeRPC", RpcTarget.All, GameValues.Instance.GetEggSpawnTimer() / 2f, gridPosition.x, gridPosition.y);
    }

    public override void Die()
    {
        base.Die();
    }

    protected override void Update()
    {
        // While the game is paused, the animator is frozen and a valid agent is stopped. The else
        // branch undoes both.
        if (Singleton<LoopManager>.Instance.GamePaused)
        {
            animator.enabled = false;
            if (Agent && Agent.enabled && Agent.isOnNavMesh)
            {
                Agent.isStopped = true;
            }
        }
        else
        {
            if (Agent && Agent.enabled && Agent.isOnNavMesh)
            {
                Agent.isStopped = false;
            }
            animator.enabled = true;
        }

        base.Update();

        if (flying)
        {
            // Set again every frame so the flag stays on even if the animator was reset, such as
            // after it was disabled during a pause.
            if (!animator.GetBool("Flying"))
                animator.SetBool("Flying", true);

            if (!Vulnerable.isStunned && !Singleton<LoopManager>.Instance.GamePaused)
            {
                // movingSideways keeps a second looping tween from starting on every frame.
                if (!movingSideways)
                {
                    // Ping-pongs between -0.02 and 0.02 over half a second and adds each value to
                    // the position along transform.right, so the roach sways left and right.
                    moveTweenId = LeanTween.value(-0.02f, 0.02f, 0.5f).setLoopPingPong().setEaseInOutCubic().setOnUpdate((value) =>
                    {
                        // The tween can outlive the roach, so it cancels itself once the object is
                        // destroyed.
                        if (!this)
                        {
                            LeanTween.cancel(moveTweenId);
                            return;
                        }

                        transform.position += transform.right * value;
                    }).id;

                    movingSideways = true;
                }
            }
            else
            {
                // A stun or pause stops the sway. Clearing the flag lets a fresh tween start when
                // flight resumes.
                if (movingSideways)
                {
                    LeanTween.cancel(moveTweenId);
                }

                movingSideways = false;
            }
        }
    }

    [PunRPC]
    public void Spit()
    {
        // Sent to all clients by the Spit state, so every client shows the particles.
        foreach (var particle in particles)
        {
            particle.Play();
        }
    }
}
