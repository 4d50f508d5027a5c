/*
 * Handles the flying roach's spit attack. On entering, every client clears the Spit trigger and
 * the roach's canSpit flag. The owner then runs a coroutine that waits one second of unpaused
 * time, plays the spit particles everywhere by RPC, and waits 0.4 s more. Next it paints alien
 * dirt one unit ahead and dirties whatever is there. After another unpaused second it sets canSpit
 * again. SpreadDirt dirties constructables and players inside a 0.5-unit sphere.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class CockroachFlyingStateSpit : StateMachineBehaviour
{
    EnemyAI enemy;
    bool mine;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<EnemyAI>();
        animator.ResetTrigger("Spit");
        (enemy as Cockroach).canSpit = false;
        mine = enemy.photonView.IsMine;

        if (!enemy)
            return;

        enemy.Agent.enabled = true;
        enemy.gameObject.layer = 18;

        if (!mine)
            return;

        // A StateMachineBehaviour can't run coroutines, so this one runs on the enemy and keeps
        // going after the state exits.
        enemy.StartCoroutine(Spit(animator));
    }

    private IEnumerator Spit(Animator animator)
    {
        float totalTimer = 0;
        // Paused time isn't counted: each 0.1 s wait adds 0.1 only while unpaused, so a one-second
        // phase takes about ten unpaused ticks.
        while (totalTimer < 1f)
        {
            yield return new WaitForSeconds(0.1f);

            if (!Singleton<LoopManager>.Instance.GamePaused)
            {
                totalTimer += 0.1f;
            }
        }

        enemy.photonView.RPC("Spit", RpcTarget.All);

        AudioManager.PlayOneShot("event:/05_Enemies/basic_enemy_death", enemy.transform.position);

        totalTimer = 0;
        while (totalTimer < 0.4f)
        {
            yield return new WaitForSeconds(0.1f);

            if (!Singleton<LoopManager>.Instance.GamePaused)
            {
                totalTimer += 0.1f;
            }
        }

        // AllBuffered keeps the painted dirt for clients that join later.
        PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllBuffered, DirtType.Alien, enemy.transform.position + enemy.transform.forward, 0f, 0.05f, true);
        SpreadDirt();

        totalTimer = 0;
        while (totalTimer < 1f)
        {
            yield return new WaitForSeconds(0.1f);

            if (!Singleton<LoopManager>.Instance.GamePaused)
            {
                totalTimer += 0.1f;
            }
        }

        (enemy as Cockroach).canSpit = true;
    }

    private void SpreadDirt()
    {
        // Same point as the painted dirt, one unit in front of the roach.
        Collider[] overlaps = Physics.OverlapSphere(enemy.transform.position + enemy.transform.forward, 0.5f, 513);

        foreach (Collider overlap in overlaps)
        {
            Constructable constructable = overlap.GetComponentInParent<Constructable>();
            // Doors are never dirtied, and neither are faucets marked porchSink.
            if (constructable != null && !(constructable is ModuleDoor))
            {
                if (!(constructable is ModuleFaucet) || !(constructable as ModuleFaucet).porchSink)
                {
                    constructable.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, false);
                }
            }

            Character character = overlap.GetComponent<Character>();
            // Only players who are out of quarantine and can be hit right now get dirt. Each gets
            // a third of the per-check increase, truncated, so 10 gives 3.
            if (character != null && character.playerStamina != null && character is PlayerCharacter && !(character as PlayerCharacter).InQuarantine && character.playerStamina.CanGetHit())
            {
                character.playerStamina.photonView.RPC("UpdateDirt", RpcTarget.AllViaServer, (int)(GameValues.Instance.DirtinessIncreasePerCheck / 3f), false, false);
            }
        }
    }
}
