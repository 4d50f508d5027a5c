/*
 * Makes a stunned enemy carriable: it keeps the enemy still and hidden from navigation while
 * stored, then turns itself off once the enemy is no longer stunned.
 */
using UnityEngine;
using UnityEngine.AI;

public class GrabObjectEnemy : GrabObject
{
    Animator enemyAnimator;
    NavMeshAgent agent;

    public EnemyAI enemy;

    public override int grabPriority { get { return (int)Priorities.Enemy; } }

    public override void Start()
    {
        base.Start();
        enemy = GetComponent<Cockroach>();
        enemyAnimator = enemy.animator;
        agent = GetComponent<NavMeshAgent>();

        AddPhysics();
    }

    public override void Update()
    {
        base.Update();

        // Stored enemies hide their stun effect and stop navigating. Once out of storage, the
        // hidden effect signals the return, so rotation is frozen upright, the stun timer restarts
        // and the effect comes back.
        if (IsBeingStored)
        {
            if (enemyAnimator.GetInteger("StunStages") > 0)
            {
                enemyAnimator.transform.Find("StunFX").gameObject.SetActive(false);
            }
            if (agent)
            {
                if (agent.enabled) agent.enabled = false;
            }
        }

        else
        {
            if(enemyAnimator.transform.Find("StunFX").gameObject.activeInHierarchy == false)
            {
                OnUngrab();
                GetComponent<Vulnerable>().ResetStunTimer();
                enemyAnimator.transform.Find("StunFX").gameObject.SetActive(true);
            }
        }

        // Switches this component off once the stun ends.
        if (enemy.Vulnerable.isStunned == false)
        {
            this.enabled = false;
        }
    }

    /// <summary>
    /// Strips physics only while the enemy is held or stored, and then always disables colliders
    /// whatever the argument.
    /// </summary>
    public override void RemovePhysics(bool disableColliders = true)
    {
        if (IsBeingStored || isBeingGrabbed)
        {
            base.RemovePhysics(true);
        }
    }

    /// <summary>
    /// Also runs from base.Start first; the second call here skips the base work because physics is
    /// already on, but still sets drag to 1.
    /// </summary>
    public override void AddPhysics()
    {
        base.AddPhysics();

        if (rbody != null)
        {
            rbody.drag = 1;
        }
    }

    protected override void OnGrab()
    {
        Rigidbody rbody = GetComponent<Rigidbody>();
        if (rbody != null)
        {
            rbody.constraints = RigidbodyConstraints.None;
        }

        // Grabbing an unstunned enemy stuns it with a one-stage limit, then restores the enemy's
        // own limit.
        if (enemy.Vulnerable.isStunned == false)
        {
            int save = enemy.Vulnerable.maxStunStages;
            enemy.Vulnerable.maxStunStages = 1;
            enemy.Vulnerable.Stun(true);
            enemy.Vulnerable.maxStunStages = save;
        }
    }

    protected override void OnUngrab()
    {
        Rigidbody rbody = GetComponent<Rigidbody>();
        if (rbody != null)
        {
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            rbody.constraints = RigidbodyConstraints.FreezeRotation;
        }
    }

    /// <summary>
    /// Empty, so an enemy that falls is neither flagged nor returned.
    /// </summary>
    protected override void LostInSpace()
    {
    }
}
