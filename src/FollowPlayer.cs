/*
 * Each frame, steers the NavMeshAgent toward a PlayerCharacter found in the scene, and does
 * nothing while none exists.
 */
using UnityEngine;
using UnityEngine.AI;

public class FollowPlayer : MonoBehaviour
{
	private NavMeshAgent navMeshAgent;

	private PlayerCharacter target;

	private void Awake()
	{
		navMeshAgent = GetComponent<NavMeshAgent>();
	}

	private void Update()
	{
		target = (PlayerCharacter) FindObjectOfType(typeof(PlayerCharacter));

		if (target != null)
		{
			navMeshAgent.SetDestination(target.transform.position);
		}
	}
}
