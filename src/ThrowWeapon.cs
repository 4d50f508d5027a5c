/*
 * A grabbable bomb. Holding use charges a throw for up to inputForceTime seconds. Releasing early,
 * or reaching full charge, throws it along the holder's last facing with an upward lift. Only the
 * thrower's client schedules the explosion after explodeIn seconds. The explosion broadcasts the
 * visual RPC and then applies force and damage to non-trigger colliders within radius 7.
 */
using UnityEngine;
using Photon.Pun;
using Sirenix.OdinInspector;

public class ThrowWeapon : GrabObject
{
   
    [BoxGroup("Throw Weapon")]
    public float throwForce;

    [BoxGroup("Throw Weapon")]
    public float inputForceTime;
    [BoxGroup("Throw Weapon")]
    public float inputForceMultiplyer;

    [BoxGroup("Throw Weapon")]
    public float explodeIn;
    [BoxGroup("Throw Weapon")]
    public float explosionForce;
    [BoxGroup("Throw Weapon")]
    public int damage;
    [BoxGroup("Throw Weapon")]
    public GameObject explosionPrefab;

    [BoxGroup("Throw Weapon")]
    public Transform activateFXparent;

    private Vector3 lastDirection;
    private float timer;

    private void Awake()
    {
        // The activation effects stay hidden until the bomb is thrown.
        activateFXparent.gameObject.SetActive(false);
        timer = 0;
    }

    public override void Update()
    {
        // While the game is paused, the charge timer does not advance.
        if (!LoopManager.Instance.GamePaused)
        {
            if (isBeingUsed)
            {
                // The last known facing is kept, so a throw after the holder is gone still has a
                // direction.
                if (whoIsGrabbing) { lastDirection = whoIsGrabbing.transform.forward; }

                timer += Time.deltaTime;
                if (timer >= inputForceTime)
                {
                    // At full charge the throw uses direction times (1 + inputForceMultiplyer).
                    // Throw clears isBeingUsed, so later frames do not throw again.
                    Throw(lastDirection + lastDirection * inputForceMultiplyer);
                }
            }
        }
        base.Update();
    }


    [PunRPC]
    public override void StartUse(Vector3 direction, PhotonMessageInfo info)
    {

        
        base.StartUse(direction,info);
    }

    [PunRPC]
    public override void StopUse(PhotonMessageInfo info)
    {
        if (isBeingUsed)
        {
            if (timer > 0)
            {
                // Partial charge scales the bonus. With inputForceTime 2, timer 1 and multiplier
                // 3, the direction becomes d + d·0.5·3 = 2.5d.
                Throw(lastDirection + lastDirection * (timer / inputForceTime) * inputForceMultiplyer);
            }
        }
        base.StopUse(info);
    }

    private void Throw(Vector3 direction)
    {
        isBeingUsed = false;

        // The holder is captured before the Ungrab RPC runs, so the ownership check below still
        // knows who threw it.
        Character t = this.whoIsGrabbing;

        photonView.RPC("Ungrab", RpcTarget.AllViaServer);

        AddPhysics();

        // Half a unit of up is added before scaling. A 2.5 forward charge gives (0, 0.5, 2.5)
        // times throwForce.
        GetComponent<Rigidbody>().velocity = (direction + (Vector3.up / 2)) * throwForce;

        activateFXparent.gameObject.SetActive(true);
        FMODUnity.RuntimeManager.PlayOneShot("event:/06_Items/08_Bomb/Scan", transform.position);

        // Only the thrower's client (or, with no holder, the bomb's owner) schedules the explosion,
        // so damage and force are applied once.
        if (t != null ? t.photonView.IsMine : photonView.IsMine)
        {
            Invoke("Explode", explodeIn);
        }
    }
    private void Explode()
    {
        photonView.RPC("Explosion", RpcTarget.All, transform.position);

        // The overlap radius equals the explosion-force radius of 7.
        Collider[] affected = Physics.OverlapSphere(transform.position, 7);

        foreach (Collider collider in affected)
        {
            // Trigger colliders receive neither force nor damage.
            if (!collider.isTrigger)
            {
                if (collider.attachedRigidbody != null)
                {
                    collider.attachedRigidbody.AddExplosionForce(explosionForce, transform.position, 7);
                }

                // Vulnerable is looked up on the collider's own object only, not its parents.
                Vulnerable v = collider.GetComponent<Vulnerable>();
                if (v != null)
                {
                    v.photonView.RPC("TakeDamage", RpcTarget.All, new object[] { damage });
                }
            }
        }
    }
    [PunRPC]
    private void Explosion(Vector3 position, PhotonMessageInfo info)
    {

        // The prefab is loaded from Resources by the referenced prefab's name, so a prefab of that
        // name must exist in a Resources folder.
        Instantiate(Resources.Load<GameObject>(explosionPrefab.name), position, Quaternion.identity);

        EZCameraShake.CameraShaker.Instance.ShakeOnce(0.50f, 15f, 0.5f, 0.5f, Vector3.one, new Vector3(0f, 0f, 4f));

        // Each client destroys its own local copy of the bomb.
        Destroy(this.gameObject);

    }
}
