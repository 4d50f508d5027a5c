/*
 * Egg that hides an existing Cockroach rather than spawning a new enemy. SetRoachInEgg must run
 * before Initialize, which shrinks the roach to a third over 0.3 s and then deactivates it. On
 * hatch, every client shows the explosion effect. The master waits 1.3 s, then spreads and paints
 * dirt, adds tension, sends Fly to the roach and destroys the egg. Cleaning the egg instead
 * releases the roach stunned.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class EggCockroachFlying : Egg
{
    public Cockroach roach;
    private Vector3 oldScale;

    public GameObject eggMesh;

    public override void Initialize(float spawnTimer, Cell gridPosition)
    {
        base.Initialize(spawnTimer, gridPosition);

        oldScale = roach.transform.localScale;

        // Undoes the 0.75 shrink from Egg.Awake, since 0.75 / 0.75 = 1.
        transform.localScale /= 0.75f;

        // Sets the local y to zero, placing the egg at its parent's height.
        transform.localPosition -= new Vector3(0, transform.localPosition.y, 0);

        LeanTween.scale(roach.gameObject, Vector3.one / 3f, 0.3f);

        StartCoroutine(Disable());
    }

    /// <summary>
    /// Runs after the 0.3 s shrink tween. Unit scale is restored while the roach is hidden, so Fly
    /// and OnClean start from full size.
    /// </summary>
    private IEnumerator Disable()
    {
        yield return new WaitForSeconds(0.3f);

        roach.gameObject.SetActive(false);
        roach.transform.localScale = Vector3.one;
    }

    [PunRPC]
    protected override void Hatch()
    {
        eggMesh.SetActive(false);
        fx = Instantiate(eggExplosionPrefab, thisTransform.position, thisTransform.rotation);

        AudioManager.PlayOneShot("event:/05_Enemies/basic_enemy_egg_hatch", thisTransform.position);

        // Only the master paints dirt and finishes the hatch. Other clients show only the effect
        // and sound.
        if (PhotonNetwork.IsMasterClient)
        {
            GameObject explosion = Instantiate(eggExplosionPainterPrefab, thisTransform.position, thisTransform.rotation);
            if(door != null)
            {
                explosion.GetComponent<CreateExplosionDirtBelowOnce>().explosionDislocation = new Vector3(0, 1.5f, 0);
            }
            StartCoroutine(HatchDelay(explosion.GetComponent<CreateExplosionDirtBelowOnce>()));
        }
    }

    private IEnumerator HatchDelay(CreateExplosionDirtBelowOnce explosion)
    {
        yield return new WaitForSeconds(1.3f);

        explosion.SpreadDirt(room);
        explosion.Paint();
        Destroy(explosion);

        Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.eggExplodesTension);

        // Fly reaches every client before the egg is destroyed on the next line.
        roach.photonView.RPC("Fly", RpcTarget.AllViaServer);

        PhotonNetwork.Destroy(photonView);
    }

    [PunRPC]
    public void SetRoachInEgg(int roachID)
    {
        roach = PhotonView.Find(roachID).gameObject.GetComponent<Cockroach>();
        roach.insideEgg = true;
    }

    [PunRPC]
    public void InitializeRPC(float spawnTimer, short xPos, short yPos)
    {
        Initialize(spawnTimer, new Cell(xPos, yPos));
    }

    protected override void OnClean(bool clean)
    {
        roach.insideEgg = false;
        // Stops a pending Disable or hatch delay, so the roach isn't hidden again or made to fly.
        StopAllCoroutines();

        roach.gameObject.SetActive(true);
        LeanTween.scale(roach.gameObject, Vector3.one, 0.2f);
        // A cleaned egg leaves the roach stunned instead of flying.
        roach.Vulnerable.Stun(true);
    }
}
