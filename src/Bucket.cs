/*
 * Bucket is a grabbable water container kept in sync over the network. It adds itself to a static
 * list of buckets and to the loop manager's critical items. Each frame it runs a throw cooldown
 * and a reuse timer, shows a location balloon when left alone, and adds up the time it is carried
 * empty. ThrowWater, run by the owner of a full bucket, sends ThrowWaterRPC to every client. That
 * RPC spawns a splash whose BucketEffect does the cleaning, then empties the bucket. isFull and
 * canBeUsed are streamed from the owner, while the dirty flag travels by RPC.
 */
using UnityEngine;
using System.Linq;
using Photon.Pun;
using FMODUnity;
using System.Collections.Generic;
using Sirenix.OdinInspector;

public class Bucket : GrabObject, IPunObservable 
{
	public override int grabPriority { get { return 1; } }

	public Material cleanWaterMaterial;
	public Material dirtyWaterMaterial;
	public Renderer waterRenderer;
	[SerializeField] private float usageMaxTimer;
	public static GameObject waterHitEffect;
	public bool isFull;
	public bool canBeUsed;
	private Transform ownerTransform;
	private Animator animator;
	[SerializeField] [EventRef, FoldoutGroup("Audio", 1)] private string useSFX;

	/// <summary>
	/// Shared by all buckets: Awake creates the list on first use and adds each instance, and
	/// OnDestroy removes it.
	/// </summary>
	public static List<Bucket> buckets = null;
	private float thrownTimer;
	private bool recentlyThrown;
	public Color balloonColor;
	private float balloonTimer;

	public bool IsFull
	{
		get { return isFull; }
		set { isFull = value; }
	}
	private bool _dirty = false;
	/// <summary>
	/// Setting this also swaps the water material, so the look always follows the flag;
	/// waterRenderer must be assigned before any set.
	/// </summary>
	public bool dirty 
	{ 
		get 
		{ 
			return _dirty; 
		} 
		set 
		{ 
			_dirty = value;
            if (_dirty) 
            {
            	 waterRenderer.material = dirtyWaterMaterial;
            } else 
            {
            	waterRenderer.material = cleanWaterMaterial;
            }
			 
		} 
	}

	/// <summary>
	/// Static, so the carry time of every bucket adds into one total.
	/// </summary>
	public static float timeBeingCarriedEmpty;

	void Awake ()
	{
		ownerTransform = GetComponent<Transform>();
		animator = GetComponentInChildren<Animator>();
		// The reuse countdown starts at its full length.
		usageTimer = usageMaxTimer;
		isFull = false;
		if (buckets == null)
		{
			buckets = new List<Bucket>();
		}
		buckets.Add(this);
    }

	public override void Start()
	{
		base.Start();
		
		// A bucket that starts in storage loses its physics, and Update repeats this every frame
		// while it stays stored.
		if (whatIsStoring != null)
		{
			RemovePhysics();
		}
		Singleton<LoopManager>.Instance.criticalItems.Add(this);
	}

	public override void Update()
	{
		base.Update();
		
		if (whatIsStoring != null)
		{
			RemovePhysics();
		}

		if (isBeingGrabbed || IsBeingStored == true)
		{
			tooltipBalloon.HideBalloon("BucketLocation");
			balloonTimer = 0;
		}
		else if (balloonTimer > 10)
		{
			balloonTimer = 0;
			tooltipBalloon.HideBackground();
			tooltipBalloon.SetScale(new Vector3(2.5f, 2.5f, 2.5f));
			tooltipBalloon.SetArrowColor(balloonColor);
			tooltipBalloon.ShowBalloon("BucketLocation", 0);
		}
		else
		{
			balloonTimer += Time.deltaTime;
		}

		// Throw cooldown: 2 seconds after UseBucket, recentlyThrown clears and the next throw is
		// allowed.
		if (thrownTimer > 0)
		{
			thrownTimer -= Time.deltaTime;
		}
		else
		{
			thrownTimer = 0;
			recentlyThrown = false;
		}

		// Counts down every frame; once it reaches zero or less while the bucket is unusable, it
		// refills to usageMaxTimer and use is enabled again.
		usageTimer -= Time.deltaTime;

		if (usageTimer <= 0 && !canBeUsed)
		{
			usageTimer = usageMaxTimer;
			canBeUsed = true;
		}

		if (isBeingGrabbed && !IsFull)
		{
			timeBeingCarriedEmpty += Time.deltaTime;
		}
		UpdateHighlight();

		// Falling below y = -20 counts as lost, and isLostInSpace stops a repeat call.
		if (transform.position.y < -20 && !isLostInSpace)
		{
			LostInSpace();
		}
    }

	private void UseBucket()
	{
		if (recentlyThrown) return;

		recentlyThrown = true;
		thrownTimer = 2;
		
		// Only the client that owns the grabbing character sets the animation trigger.
		if (whoIsGrabbing && whoIsGrabbing.photonView.IsMine)
		{
			whoIsGrabbing.charAnimator.SetTrigger("UseBucket");
		}
	}

	[PunRPC]
    public void MakeDirty(bool dirty)
    {
        this.dirty = dirty;
    }

	[PunRPC]
	public void ThrowWaterRPC(Vector3 pos, Quaternion rotation)
	{
		// The splash is placed at floor height, y = 0, under the thrower.
		var correctedPosition = new Vector3(pos.x, 0, pos.z);
        // The prefab name gains "Dirty-" for dirty water, which picks between two resource
        // prefabs; the splash is destroyed after 8 seconds.
        var splash = Instantiate(Resources.Load<GameObject>("FX_Bucket-" + (dirty ? "Dirty-" : string.Empty) + "Water-Splash"), correctedPosition, rotation);
		splash.GetComponentInChildren<BucketEffect>().whoIsUsing = whoIsGrabbing.gameObject;
		splash.GetComponentInChildren<BucketEffect>().StartCleaning(this);
		Destroy(splash, 8);
		// This runs on every client, so each one empties its own copy.
		FillBucket(false);
		AudioManager.PlayOneShot(useSFX, transform.position);

		// Fatigue is charged only when the grabber has a stamina component.
		whoIsGrabbing.playerStamina?.UpdateFatigue((int)GameValues.Instance.BucketFatigueCost, false, false);
	}

	private void ThrowWater()
	{
		// Only the owner of a full bucket sends the RPC, so one throw gives one RPC to all
		// clients, itself included.
		if (isFull && photonView.IsMine)
		{
			photonView.RPC("ThrowWaterRPC", RpcTarget.All, whoIsGrabbing.transform.position, whoIsGrabbing.transform.rotation);
		}
	}

	[PunRPC]
	public void FillBucket(bool fill, bool wasFull = false)
	{
		//Being filled with dirty water "paints" it dirty
		if (fill && ChallengeManager.Instance.FillDirtyBucket != null && ChallengeManager.Instance.FillDirtyBucket.GetInvocationList().Length > 0)
		{
            // With a challenge handler subscribed, only the owner runs it, then broadcasts the
            // resulting dirty flag so every client agrees.
            if(photonView.IsMine)
            {
                ChallengeManager.Instance.FillDirtyBucket(this);
                photonView.RPC("MakeDirty", RpcTarget.AllViaServer, dirty);
            }
		}

		isFull = fill;
		if (wasFull)
		{
			animator.SetTrigger("StartFull");
		}
		else
		{
			animator.SetTrigger("StartEmpty");
		}
		// Stages is 1 when full and 0 when empty.
		animator.SetInteger("Stages", fill ? 1 : 0); 

	}

	[PunRPC]
	public override void StartUse(Vector3 direction, PhotonMessageInfo info)
	{
		base.StartUse(direction, info);
		
		// Use needs a full bucket and an expired reuse timer; clearing canBeUsed starts the reuse
		// wait in Update.
		if (canBeUsed && isFull)
		{
			UseBucket();
			canBeUsed = false;
		}
	}

	[PunRPC]
	public override void StopUse(PhotonMessageInfo info)
	{
		base.StopUse(info);
	}

	[PunRPC]
	protected override void OnGrab()
	{
		Rigidbody rigidBody = GetComponent<Rigidbody>();
		if (rigidBody != null)
		{
			rigidBody.constraints = RigidbodyConstraints.None;
		}
	}

	[PunRPC]
	protected override void OnUngrab()
	{
		Rigidbody rigidBody = GetComponent<Rigidbody>();
		if (rigidBody != null)
		{
			// On release, tilt is removed and only yaw is kept, then rotation is frozen so the
			// bucket stays upright.
			gameObject.transform.rotation = Quaternion.Euler(0f, gameObject.transform.rotation.eulerAngles.y, 0f);
			rigidBody.constraints = RigidbodyConstraints.FreezeRotation;
		}
	}

	void OnDestroy()
	{
		buckets.Remove(this);
	}

	void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// The owner writes isFull and then canBeUsed; readers must read them back in the same
		// order.
		if (stream.IsWriting)
		{
			stream.SendNext(isFull);
			stream.SendNext(canBeUsed);
		}
		else
		{
			isFull = (bool)stream.ReceiveNext();
			canBeUsed = (bool)stream.ReceiveNext();
		}
	}
}
