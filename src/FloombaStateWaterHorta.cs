/*
 * Drives a Floomba through one watering run while the animator is in this state. It picks the
 * nearest free bucket, walks to it and grabs it, and fills it at the faucet unless it is already
 * full. It then carries the bucket to the powered horta nearest its home base that needs water and
 * throws the water there. OnStateEnter only caches references and starts the run as a coroutine.
 * Every run passes through EndRoutine, which drops any held item and clears the animator's
 * Watering flag.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class FloombaStateWaterHorta : StateMachineBehaviour
{
	/// <summary>
	/// Cached in OnStateEnter; both UpdateRoutine and EndRoutine read these fields.
	/// </summary>
	Floomba floomba;
	Bucket bucket;
	Animator animator;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		floomba = animator.GetComponent<Floomba>();

		this.animator = animator;

		// StateMachineBehaviour has no StartCoroutine of its own, so the Floomba component hosts
		// the routine.
		floomba.StartCoroutine(UpdateRoutine());
	}

	private System.Collections.IEnumerator UpdateRoutine()
	{
		Vector3 floombaPos = floomba.transform.position;

		if (Bucket.buckets != null && Bucket.buckets.Count > 0)
		{
			// Copies the shared list, so removing grabbed buckets leaves Bucket.buckets untouched.
			List<Bucket> availableBuckets = new List<Bucket>(Bucket.buckets);
			availableBuckets.RemoveAll(obj => obj.isBeingGrabbed);

			if (availableBuckets != null && availableBuckets.Count > 0)
			{
				// Orders buckets by distance from the Floomba. Adding 1000 when x is full makes
				// that comparison positive, so a full x is placed after y whatever their
				// distances.
				availableBuckets.Sort((x, y) => (Vector3.Distance(floombaPos, x.transform.position).CompareTo(Vector3.Distance(floombaPos, y.transform.position)) + (x.IsFull ? 1000 : 0)));

				bucket = availableBuckets[0];

				Vector3 bucketPos = bucket.transform.position;

				floomba.navMeshAgent.SetDestination(bucketPos);

				while (!floomba.AgentArrived)
				{
					// Re-paths only when the bucket has drifted more than 0.2 units from the last
					// destination, rather than setting a new path every frame.
					if (Vector3.Distance(bucketPos, bucket.transform.position) > 0.2f)
					{
						bucketPos = bucket.transform.position;
						floomba.navMeshAgent.SetDestination(bucketPos);
					}
					// Another character took the bucket, so the whole run is abandoned.
					if (bucket.isBeingGrabbed)
					{
						EndRoutine();
						yield break;
					}
					// Yielding a plain value waits one frame.
					yield return 1;
				}

				if (Vector3.Distance(floomba.transform.position, bucket.transform.position) < 2)
				{
					// A bucket held by a storage module is taken through that module's PickItem
					// RPC instead of being grabbed directly.
					if (bucket.IsBeingStored)
					{
						floomba.transform.forward = bucket.transform.position - floomba.transform.position;
						bucket.whatIsStoring.photonView.RPC("PickItem", RpcTarget.All, floomba.photonView.ViewID);
						floomba.charAnimator.SetBool("isGrabbing", true);
					}
					else
					{
						bucket.photonView.RPC("Grab", RpcTarget.AllViaServer, floomba.photonView.ViewID);
						floomba.charAnimator.SetBool("isGrabbing", true);
						// Waits until the Floomba holds the bucket, the bucket reports being
						// grabbed, or 2 seconds pass (about 120 frames at 60 fps).
						float grabWait = 2f;
						while (floomba.grabbing != bucket && !bucket.isBeingGrabbed && (grabWait -= Time.deltaTime) > 0f)
						{
							yield return 1;
						}
					}
				}

				// A bucket that is already full skips the faucet and goes straight to watering.
				if (bucket == floomba.grabbing && !bucket.IsFull)
				{
					ModuleFaucet faucet = ModuleFaucet.Instance;

					floomba.navMeshAgent.SetDestination(faucet.transform.position);
					while (!floomba.AgentArrived)
					{
						yield return 1;
					}

					if (Vector3.Distance(floomba.transform.position, faucet.transform.position) < 2 && faucet.canStoreItem)
					{
						floomba.transform.forward = faucet.transform.position - floomba.transform.position;
						faucet.photonView.RPC("StoreItem", RpcTarget.All, bucket.photonView.ViewID);
						floomba.charAnimator.SetBool("isGrabbing", false);

						// Waits without a timeout, so this only ends once the faucet fills the
						// bucket, loses power or no longer holds it.
						while (!bucket.IsFull && faucet.isPowered && faucet.StoredItem == bucket)
						{
							yield return 1;
						}

						// The bucket is taken back only if it filled; otherwise EndRoutine drops
						// what is held.
						if (faucet.StoredItem != null && (faucet.StoredItem as Bucket).IsFull)
						{
							floomba.transform.forward = faucet.transform.position - floomba.transform.position;
							faucet.photonView.RPC("PickItem", RpcTarget.All, floomba.photonView.ViewID);
							floomba.charAnimator.SetBool("isGrabbing", true);
						}
						else
							EndRoutine();
					}
				}

				// Rechecks what the Floomba actually holds, since the grab and pick RPCs may not
				// have taken effect.
				bucket = floomba.grabbing as Bucket;
				if (bucket == null || !bucket.IsFull)
				{
					EndRoutine();
					yield break;
				}

				// Candidates are active, powered horta modules sorted by distance from the home
				// base, so the closest one that needs water becomes the target.
				List<Module> hortas = Singleton<ModuleManager>.Instance.Modules.FindAll(obj => obj.isActiveAndEnabled && obj is ModuleHorta && obj.isPowered);

				Vector3 homeBasePos = floomba.homeBase.transform.position;
				hortas.Sort((x, y) => Vector3.Distance(homeBasePos, x.transform.position).CompareTo(Vector3.Distance(homeBasePos, y.transform.position)));

				if (hortas.Count > 0)
				{
					foreach (var hort in hortas)
					{
						ModuleHorta ha = hort as ModuleHorta;
						if (ha.NeedsWater)
						{
							floomba.targetHorta = ha;
							floomba.navMeshAgent.SetDestination(ha.transform.position);
							break;
						}
					}

					while (!floomba.AgentArrived)
					{
						yield return 1;
					}

					if (Vector3.Distance(floomba.transform.position, floomba.targetHorta.transform.position) < 2)
					{
						floomba.transform.forward = floomba.targetHorta.transform.position - floomba.transform.position;
						// The throw uses the Floomba's current position and rotation, which was
						// just turned toward the horta.
						bucket.photonView.RPC("ThrowWaterRPC", RpcTarget.All, floomba.transform.position, floomba.transform.rotation);

						// Waits half a second after the throw and starts back toward the faucet,
						// then drops the bucket 2 seconds later while walking.
						yield return new WaitForSeconds(0.5f);
						floomba.navMeshAgent.SetDestination(ModuleFaucet.Instance.transform.position);
						yield return new WaitForSeconds(2);
						bucket.photonView.RPC("Ungrab", RpcTarget.AllViaServer);
						floomba.charAnimator.SetBool("isGrabbing", false);
					}
				}
			}
		}
		EndRoutine();
	}

	private void EndRoutine()
	{
		// Drops only what is actually held; the Watering parameter is cleared in every case.
		if (floomba.grabbing != null)
		{
			floomba.grabbing.photonView.RPC("Ungrab", RpcTarget.AllViaServer);
			floomba.charAnimator.SetBool("isGrabbing", false);
		}
		animator.SetBool("Watering", false);
	}
}
