/*
 * Walking state run by the owner. On entry the enemy gets a speed, an animation speed and a
 * destination: a flee point, a patrol step, a room across a door, or its target module. Each frame
 * it checks for stalls and for arrival. On arrival it re-flees while scared, fires ToggleHide when
 * it is close to a module it meant to hide in, or else fires Reset. A walking loop sound plays on
 * any client whose own player is near.
 */
using UnityEngine;

public class CockroachStateMove : StateMachineBehaviour
{
    Cockroach enemy;
    bool hide;
    float stoppingDistance;
    float timer;
    float lastDistance;
    int loopSFXWalk;
    bool playedSFX;
    bool mine;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy = animator.transform.GetComponentInParent<Cockroach>();
        mine = enemy.photonView.IsMine;

        if (!enemy || !mine)
        {
            return;
        }

        enemy.CheckStun();

        if (!enemy.Agent.enabled)
            enemy.Agent.enabled = true;

        if (enemy.Agent.isOnNavMesh)
        {
            // Cached so that OnStateExit can undo the increments the stall check adds to
            // stoppingDistance.
            stoppingDistance = enemy.Agent.stoppingDistance;
            SetSpeed();
            SetAnimationSpeed(animator);
            SetDestination();
        }
        else
            animator.SetTrigger("Reset");
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!enemy) // If enemy has been destroyed stop the update!
        {
            return;
        }

        PlayWalkingSFX();

        if (!mine) return;

        if (timer >= 0.2f)
        {
            timer = 0;


            float dis = Vector3.Distance(enemy.Agent.destination, enemy.transform.position);

            // Every 0.2 s, a change under 0.3 units in distance to the destination counts as a
            // stall. stoppingDistance then grows by 0.2 so the agent counts as arrived farther
            // out, and a stall once it already exceeds 2 units fires Reset.
            if (Mathf.Abs(dis - lastDistance) < 0.3f)
            {
                if (enemy.Agent.stoppingDistance > 2)
                    animator.SetTrigger("Reset");
                enemy.Agent.stoppingDistance += 0.2f;
            }

            else
                lastDistance = dis;
        }
        else
            timer += Time.deltaTime;

        // A module that can no longer become dirty is dropped: a new target and path are chosen on
        // each frame while this holds.
        if (enemy && enemy.TargetModule && !enemy.TargetModule.canBecomeDirty)
        {
            enemy.UpdateTarget();
            SetDestination();
        }

        if (enemy.Agent.enabled && enemy.Agent.isOnNavMesh) // If we are somewhere in the world
        {
            if (!enemy.Agent.pathPending) // If agent has finished caluclating the path 
            {
                if (enemy.Agent.remainingDistance <= enemy.Agent.stoppingDistance) // If remaining distance is smaller than the stopping distance
                {
                    // Arrival needs a computed path, a remaining distance within stoppingDistance,
                    // and either no path or a near-zero velocity.
                    if (!enemy.Agent.hasPath || enemy.Agent.velocity.sqrMagnitude < Mathf.Epsilon) // if character stops
                    {
                        // A scared enemy that isn't taunted picks a fresh flee point instead of
                        // stopping. hide is true only when SetDestination aimed at the module
                        // itself, and then the enemy must also be within 1.5 units of it.
                        if (enemy.scared > 0 && !enemy.taunted)
                        {
                            SetSpeed();
                            SetAnimationSpeed(animator);
                            SetDestination();
                        }
                        else if (enemy.hasTarget && hide && Vector3.Distance(enemy.transform.position, enemy.TargetModule.transform.position) < 1.5f)
                            animator.SetTrigger("ToggleHide");
                        else
                            animator.SetTrigger("Reset");
                    }
                }
            }
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        enemy.Agent.stoppingDistance = stoppingDistance;

        // Only the instance that started the loop stops it and frees its slot in the shared count.
        if (playedSFX)
        {
            AudioManager.StopLoop(loopSFXWalk);
            enemy.loopingSounds.Remove(loopSFXWalk);
            Cockroach.walkingSounds--;
            playedSFX = false;
        }
    }

    private void PlayWalkingSFX()
    {
        // walkingSounds is shared through the type, so at most two walking loops play at once
        // across all cockroaches. A loop starts only when a locally owned player is within 5
        // units.
        if (!playedSFX && Cockroach.walkingSounds < 2)
        {
            foreach (PlayerCharacter player in MultiplayerManager.instance.playerCharacters)
            {
                if (Vector3.Distance(player.transform.position, enemy.transform.position) < 5f && player.photonView.IsMine)
                {
                    Cockroach.walkingSounds++;
                    playedSFX = true;
                    loopSFXWalk = AudioManager.PlayLoop("event:/05_Enemies/basic_enemy_walk", enemy.transform);
                    enemy.loopingSounds.Add(loopSFXWalk);
                    break;
                }
            }
        }
    }

    public void SetSpeed()
    {
        // The flee speed is used only when scared and not taunted; both other branches use the
        // move speed.
        if (enemy.scared > 0 && !enemy.taunted)
        {
            enemy.Agent.speed = enemy.alienFleeSpeed;
        }
        else if (enemy.hasTarget)
        {
            enemy.Agent.speed = enemy.alienMoveSpeed;
        }
        else
            enemy.Agent.speed = enemy.alienMoveSpeed;
    }

    public void SetAnimationSpeed(Animator animator)
    {
        if (enemy.scared > 0 && !enemy.taunted)
        {
            animator.SetFloat("AnimationSpeed", 4);
        }
        else if (enemy.hasTarget)
        {
            animator.SetFloat("AnimationSpeed", 2);
        }
        else
            animator.SetFloat("AnimationSpeed", 2);
    }

    public void SetDestination()
    {
        // Cleared first, so that only the branch heading for the module position turns it on.
        hide = false;

        if (enemy.Agent && !enemy.Agent.isOnNavMesh) // If we are not somewhere in the world
        {
            // Off the NavMesh, only the height is set to 0.1, and no destination is chosen.
            enemy.transform.position = new Vector3(enemy.transform.position.x, 0.1f, enemy.transform.position.z); // Set position to the same position but put it a bit higher (this is overkill but makes sure enemy spawns and can get back to the navmesh)
        }
        else
        {
            enemy.Agent.ResetPath();
            enemy.enemyMesh.SetActive(true);

            if (enemy.scared > 0 && !enemy.taunted)
            {
                Vector3 randomPoint = enemy.GetFleePosition(enemy.GetNearestPlayerTransform().position, GameValues.Instance.FleeDistance);
                enemy.Agent.SetDestination(randomPoint);
            }
            else if (enemy.TargetModule == null || !enemy.TargetModule.canBecomeDirty)
            {
                Vector3 posToGoTo = Vector3.zero;
                if (enemy.lastRoom) posToGoTo = enemy.lastRoom.GetRandomPosInsideRoom();

                // A zero vector counts as no room position, and a random point within 1 unit on x
                // and z is used instead.
                if (posToGoTo == Vector3.zero) posToGoTo = enemy.transform.position + new Vector3(Random.Range(-1.0f, 1.0f), 0f, Random.Range(-1.0f, 1.0f));

                Vector3 dir = posToGoTo - enemy.transform.position; // Get direction towards random position
                // For example, a point 8 units away with a PatrolDistance of 3 gives a 3-unit
                // step, while a point 2 units away gives the full 2.
                Vector3 posToGo = enemy.transform.position + Vector3.ClampMagnitude(dir.normalized * GameValues.Instance.PatrolDistance, dir.magnitude); // Step along the direction by the patrol distance, clamped so it doesn't overshoot the chosen point

                enemy.Agent.SetDestination(posToGo);
            }
            else if (enemy.TargetModule.GetCurrentRoom().Length == 2 && enemy.animator.GetBool("CrossDoor"))
            {
                // Heads into whichever of the door's two rooms is not lastRoom. If both differ
                // from it, the later room in the array wins.
                foreach (ShipRoom room in enemy.TargetModule.GetCurrentRoom())
                {
                    if (room != enemy.lastRoom)
                    {
                        enemy.Agent.SetDestination(room.GetRandomPosInsideRoom());
                        enemy.animator.SetBool("CrossDoor", false);
                    }
                }
            }
            else
            {
                foreach (ShipRoom room in enemy.TargetModule.GetCurrentRoom())
                {
                    // A module in a single room other than lastRoom is approached by first walking
                    // into that room, which leaves hide false. Otherwise the agent goes to the
                    // module and hide is set.
                    if (enemy.TargetModule.GetCurrentRoom().Length == 1 && room != enemy.lastRoom)
                        enemy.Agent.SetDestination(room.GetRandomPosInsideRoom());
                    else
                    {
                        enemy.Agent.SetDestination(enemy.TargetModulePosition);
                        hide = true;
                    }
                }
            }
        }
    }
}
