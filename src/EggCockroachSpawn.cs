/*
 * Egg that spawns a new enemy from the prefab named alienPrefabName. Hatch shows a 0.75-scaled
 * explosion on every client. After 1.3 s the master spreads and paints dirt and adds tension. It
 * then either hands the spawn to an active ObjectMorph challenge, or instantiates the enemy as a
 * scene object and reports it through OnEggDestroyed. Finally it clears that callback and destroys
 * the egg over the network.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class EggCockroachSpawn : Egg
{
    public string alienPrefabName;

    [PunRPC]
    protected override void Hatch()
    {
        fx = Instantiate(eggExplosionPrefab, thisTransform.position, thisTransform.rotation);
        fx.transform.localScale *= 0.75f;
        AudioManager.PlayOneShot("event:/05_Enemies/basic_enemy_egg_hatch", thisTransform.position);

        if (PhotonNetwork.IsMasterClient)
        {
            GameObject explosion = Instantiate(eggExplosionPainterPrefab, thisTransform.position, thisTransform.rotation);
            if (door != null)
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
        Destroy(explosion.gameObject);
        Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.eggExplodesTension);

        bool willMorph = false;
        // Morphing needs an ObjectMorph listener and at least one active ObjectMorph challenge.
        if (ChallengeManager.Instance.ObjectMorph != null && ChallengeManager.Instance.ObjectMorph.GetInvocationList().Length > 0
            && ChallengeManager.Instance.HasActiveChallengeOfType(ChallengeType.ObjectMorph))
        {
            foreach (ChallengeObjectMorph challenge in ChallengeManager.Instance.GetAllActiveChallengesOfType(ChallengeType.ObjectMorph))
            {
                // One matching challenge is enough: either it has morphAll set, or it lists an
                // object whose name matches the prefab. Find's result is read as a Unity bool, so
                // a missing entry counts as false.
                if (challenge.morphAll || challenge.objectsToMorph.Find((go) => go.name == alienPrefabName))
                {
                    willMorph = true;
                }
            }
        }

        if (willMorph)
        {
            // The spawn point is half a unit above the egg, plus two units along its up axis when
            // it sits on a door. For example, an egg at y 0 on a door with up equal to Vector3.up
            // spawns at y 2.5.
            ChallengeManager.Instance.ObjectMorph.Invoke(this, alienPrefabName,
                new Vector3(thisTransform.position.x, thisTransform.position.y + 0.5f, thisTransform.position.z) +
                (door != null ? transform.up * 2f : Vector3.zero),
                Quaternion.identity);
        }
        else
        {
            EnemyAI enemy = PhotonNetwork.InstantiateSceneObject(alienPrefabName,
                new Vector3(thisTransform.position.x, thisTransform.position.y + 0.5f, thisTransform.position.z) +
                (door != null ? transform.up * 2f : Vector3.zero),
                Quaternion.identity).GetComponent<EnemyAI>();

            // Only this branch invokes OnEggDestroyed, passing the new enemy.
            if (OnEggDestroyed != null)
            {
                OnEggDestroyed.Invoke(this, enemy);
            }
        }
        // Cleared so a Clean that arrives before the network destroy finishes can't call listeners
        // again.
        OnEggDestroyed = null;

        PhotonNetwork.Destroy(photonView);
    }
}
