/*
 * BucketEffect sits on a bucket splash and waits a set delay. Then, only on the client that owns
 * the thrower, it takes every collider in a sphere and works out which rooms the splash reaches.
 * It sends clean or dirty RPCs to the enemies, eggs, constructables, characters and doors it hits,
 * and paints floor patches. CheckAffectedRooms fills the rooms list that CleanGameObjects and
 * Paint then read, so it must run first. alreadyCleaned stops any object from being hit twice by
 * the same splash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class BucketEffect : MonoBehaviour 
{
	[Header("Workstation Cleaning")]
	[SerializeField] private float delay = 0;
	[SerializeField] private SphereCollider trigger;
	public GameObject whoIsUsing;

	[Header("Floor Cleaning")]
	public DirtType dirtType;
	public float paintDelay;
	public float minBrushSize;
	public float maxBrushSize;
	public float minExplosionNumber;
	public float maxExplosionNumber;
	public float minExplosionSize;
	public float maxExplosionSize;
	public bool randomRotation = true;

	private float randomExplosionNumber;
	private Vector3 randomExplosionSize;

	/// <summary>
	/// Names of the rooms the splash counts as reaching; it is rebuilt on each cleaning pass.
	/// </summary>
	private List<string> rooms = new List<string>();
	private List<GameObject> alreadyCleaned = new List<GameObject>();

	public void StartCleaning(Bucket bucket)
	{
		StartCoroutine(StartCleaningRoutine(bucket));
	}

	private IEnumerator StartCleaningRoutine(Bucket bucket)
	{
		yield return new WaitForSeconds(delay);

		// Only the thrower's own client runs the queries and sends the RPCs, so each effect is
		// sent once.
		if(whoIsUsing && whoIsUsing.GetPhotonView().IsMine)
		{
			// The sphere is centred one unit above the trigger's centre in world space and
			// includes trigger colliders.
			Collider[] colliders = Physics.OverlapSphere(transform.TransformPoint(trigger.center + Vector3.up), trigger.radius, Physics.AllLayers, QueryTriggerInteraction.Collide);	
			CheckAffectedRooms(colliders);
			// Clean water passes true and dirty water passes false.
			CleanGameObjects(colliders, !bucket.dirty);
			Paint(bucket);
		}

	}

	void OnDrawGizmos()
	{
		if(!whoIsUsing)
		   return;
		
		var forward = whoIsUsing.transform.forward*5+whoIsUsing.transform.position;
		Gizmos.DrawLine(transform.position, forward);
		Gizmos.color = Color.green;
	}

	private void CheckAffectedRooms(Collider[] colliders)
	{
		rooms.Clear();

		// The thrower's own room counts first, if there is one.
		var whoIsUsingRoom = whoIsUsing.GetComponent<Character>().GetCurrentRoom();
		if(whoIsUsingRoom)
			rooms.Add(whoIsUsingRoom.name);

		// A point 5 units ahead of the thrower is pulled back to the first navmesh edge hit, then
		// flattened to y = 0, to pick a second room; for example, facing an edge 3 units away,
		// that hit point is used.
		Vector3 position = whoIsUsing.transform.forward*5+whoIsUsing.transform.position;

		UnityEngine.AI.NavMeshHit hit;
		if (whoIsUsing.GetComponent<UnityEngine.AI.NavMeshAgent>().Raycast(position, out hit))
		{
			position = hit.position;
		}

        position.y = 0;

		ShipRoom room = Singleton<RoomManager>.Instance.GetRoomThatContains(position, 2);
		if (room && !rooms.Contains(room.name))
		{
			rooms.Add(room.name);
		}

		foreach (var collider in colliders)
		{
			if(collider.gameObject.GetComponent<GrabTrigger>() != null)
			   continue;

			var door = collider.gameObject.GetComponentInParent<ModuleDoor>();
			if(door)
			{
				// An open door touching a room already counted adds the rooms on its other sides;
				// a closed door adds nothing. Rooms added here can let a door met later in the
				// loop qualify.
				bool needToCheckAdjacentRooms = false;
				ShipRoom[] doorRooms = door.GetCurrentRoom();
				foreach (var doorRoom in doorRooms)
				{
					if(rooms.Contains(doorRoom.name))
					{
						needToCheckAdjacentRooms = true;
						break;
					}
				}
				if(needToCheckAdjacentRooms && door.IsOpened)
				{
					foreach (var doorRoom in doorRooms)
					{
						if(!rooms.Contains(doorRoom.name))
						{
							rooms.Add(doorRoom.name);
						}
					}
				}
			}
		}
	}

	private void CleanGameObjects(Collider[] colliders, bool clean)
	{
		List<ModuleDoor> doors = new List<ModuleDoor>();

		foreach (var collider in colliders)
		{
			if(collider.gameObject.GetComponent<GrabTrigger>() != null)
			   continue;

			ShipRoom room = null;
			bool makeEffect = false;
			var door = collider.gameObject.GetComponentInParent<ModuleDoor>();
			Character c = collider.gameObject.GetComponentInParent<Character>();
			EnemyAI enemyAI = collider.gameObject.GetComponentInParent<EnemyAI>();
			Egg egg = collider.gameObject.GetComponentInParent<Egg>();
			Constructable constructable = collider.gameObject.GetComponentInParent<Constructable>();

			// Pets are not treated as characters.
			if(c is Pet)
			{
				c = null;
			}

			// Priority goes enemy, egg, door, constructable that is not a door, then any character
			// other than the thrower; the first match decides the room.
			if (enemyAI)
			{
				room = enemyAI.GetCurrentRoom();
			}
			else if(egg)
			{
				// Eggs are always affected, whatever their room.
				makeEffect = true;
			}
			else if(door)
			{
				ShipRoom[] doorRooms = door.GetCurrentRoom();
				foreach (var doorRoom in doorRooms)
				{
					if(rooms.Contains(doorRoom.name))
					{
						// Doors are only collected here, if they touch an affected room, and are
						// handled after the loop.
						if(!doors.Contains(door))
							doors.Add(door);
					}
				}

				continue;
			}
			else if(constructable && !(constructable is ModuleDoor))
			{
				// Only the constructable's first room is checked.
				room = constructable.GetCurrentRoom()[0];
			}
			else if(c && whoIsUsing.GetComponentInParent<Character>() != c)
			{
				room = c.GetCurrentRoom();
				// A character with no room, or any character when no rooms were found, is hit
				// anyway.
				if(room == null || rooms.Count == 0) 
				{
					makeEffect = true;
				}
			}

			if(!makeEffect && room && rooms.Contains(room.name))
			{
				makeEffect = true;
			}

			if (makeEffect)
			{
				if (!alreadyCleaned.Contains(collider.gameObject))
				{
					alreadyCleaned.Add(collider.gameObject);

					if (enemyAI)
					{
						enemyAI.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, clean);
					}
					else if(egg)
					{
						egg.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, clean);
					}
					else if(constructable && !(constructable is ModuleDoor))
					{
						constructable.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, clean);
					}
					else if(c)
					{
						c.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, clean);
					}
				}
				
			}
		}


		// The door RPCs and the sizzle sound only happen for clean water, so dirty water leaves
		// doors unchanged.
		if(clean)
		{
			if(alreadyCleaned.Count > 0 || doors.Count > 0)
				AudioManager.PlayOneShot("event:/06_Items/02_Spaceship_Structural_Items/03_Bucket_Faucet/bucket_throw_goo_sizzle", transform.position);

			foreach (var door in doors)
			{
				door.photonView.RPC("CleanRPC", RpcTarget.AllViaServer, clean, true);
			}
		}

	}

	private void Paint(Bucket bucket)
	{
		// The paint centre is pulled back toward the thrower by a fifth of the distance; for
		// example, a splash 5 units ahead paints around 4 units ahead.
		Vector3 force = (transform.position - bucket.whoIsGrabbing.transform.position)/5;
		Vector3 position = transform.position-force;
		// The count is a float, so the loop runs for its rounded-up value; for example, 2.3 gives
		// 3 patches.
		randomExplosionNumber = Random.Range(minExplosionNumber, maxExplosionNumber);

		for (int i = 0; i < randomExplosionNumber; i++)
		{
			// The offset lies only on x and z, each within the min to max explosion size.
			randomExplosionSize = new Vector3(Random.Range(minExplosionSize, maxExplosionSize), 0, Random.Range(minExplosionSize, maxExplosionSize));
			float radius = Random.Range(minBrushSize, maxBrushSize);
			// The integer overload gives whole degrees from 0 to 359.
			float rotation = Random.Range(0, 360);
			if(randomRotation)
			{
				// A dirty bucket paints GooBlue, otherwise the configured dirtType; the patch goes
				// to all clients with the affected room names.
				PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.All, bucket.dirty ? DirtType.GooBlue : dirtType, position + randomExplosionSize, rotation, radius, true, bucket.transform.position, rooms.ToArray());
			}
			else
			{
				// Without random rotation, the patch uses the parent's yaw.
				PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.All, bucket.dirty ? DirtType.GooBlue : dirtType, position + randomExplosionSize, transform.parent.localEulerAngles.y, radius, true, bucket.transform.position, rooms.ToArray());
			}
		}
	}
}
