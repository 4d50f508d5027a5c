using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Takes the hits, stuns and damage dealt to an alien. Each stun adds a stage up to maxStunStages
/// (a full stun goes straight to the top); every StunTimer seconds one stage wears off. activeTime
/// counts the seconds since the last stun ended and stays 0 while stunned.
/// </summary>
public class Vulnerable : MonoBehaviourPun
{
    public bool isStunned;
    public bool stunnable = true;
    public int stunStage;
    public int maxStunStages = 3;
    public float activeTime;
    public float invulnerableTimer;

    [SerializeField] private int health = 3;

    private float stunTimer;
    private EnemyAI enemy;

    private void Awake()
    {
        enemy = GetComponent<EnemyAI>();
    }

    private void Update()
    {
        if (Singleton<LoopManager>.Instance.GamePaused)
        {
            return;
        }

        if (invulnerableTimer > 0)
        {
            invulnerableTimer -= Time.deltaTime;
        }

        if (!isStunned)
        {
            activeTime += Time.deltaTime;
            return;
        }

        stunTimer -= Time.deltaTime;
        if (stunTimer <= 0)
        {
            SetStunStage(stunStage - 1);
            ResetStunTimer();
        }
    }

    public void Stun()
    {
        Stun(false);
    }

    [PunRPC]
    public void Stun(bool fullStun)
    {
        if (!stunnable || invulnerableTimer > 0)
        {
            return;
        }

        bool wasStunned = isStunned;
        SetStunStage(fullStun ? maxStunStages : Mathf.Min(stunStage + 1, maxStunStages));
        ResetStunTimer();

        if (!wasStunned && isStunned && enemy != null)
        {
            NavMeshAgent agent = enemy.Agent;
            if (agent != null && agent.enabled)
            {
                agent.enabled = false;
            }
            // GrabObjectEnemy turns itself off when the stun ends; a new stun makes it grabbable again.
            GrabObjectEnemy grabObject = GetComponent<GrabObjectEnemy>();
            if (grabObject != null)
            {
                grabObject.enabled = true;
            }
            enemy.CheckStun();
        }
    }

    [PunRPC]
    public void TakeDamage(int damage)
    {
        if (invulnerableTimer > 0 || health <= 0)
        {
            return;
        }

        health -= damage;
        // Every client counts the damage; only the owner destroys the networked alien.
        if (health <= 0 && enemy != null && photonView.IsMine)
        {
            enemy.Die();
        }
        else if (health > 0 && enemy != null && !isStunned)
        {
            enemy.WasHit();
        }
    }

    /// <summary>
    /// Restarts the countdown of the current stun stage.
    /// </summary>
    public void ResetStunTimer()
    {
        stunTimer = GameValues.Instance.StunTimer;
    }

    private void SetStunStage(int stage)
    {
        stunStage = Mathf.Max(stage, 0);
        isStunned = stunStage > 0;
        if (isStunned)
        {
            activeTime = 0;
        }
        if (enemy != null && enemy.animator != null)
        {
            enemy.animator.SetInteger("StunStages", stunStage);
        }
    }
}
