/*
 * Makes the dog face its target, bark once, and stun that target over the network, then after
 * three seconds returns it to DogStateMoveAroundPlayer. OnStateEnter turns the dog toward the
 * target and, if the target is not being grabbed, lines up the bark particles with the dog's
 * rotation. The first update that has a target records it and calls Bark. Bark starts two
 * coroutines on the dog: one plays the bark sound twice, and the other runs the stun, the action
 * delay, the particles and the energy cost.
 */
using System.Collections;
using Photon.Pun;
using static SimpleStateMachine;
using UnityEngine;

public class DogStateActionBark : State
{
    private Dog dog;
    private float timer;
    private bool barked;
    private Transform barkedAt;

    public override void OnStateEnter()
    {
        timer = 0f;
        dog = (Dog)stateMachine.obj;
        dog.transform.LookAt(dog.target.transform);
        // Only the yaw is kept, so looking at a target that is higher or lower does not tilt the
        // dog.
        Vector3 yOnly = new Vector3(0f, dog.transform.rotation.eulerAngles.y, 0f);
        dog.transform.rotation = Quaternion.Euler(yOnly);

        if (dog.target != null && !dog.target.GetComponent<GrabObject>().isBeingGrabbed)
        {
            var mainBig = dog.fx.transform.Find("Bark").GetComponent<ParticleSystem>().main;
            var mainSmall = dog.fx.transform.Find("Bark").Find("Bark2").GetComponent<ParticleSystem>().main;

            // startRotationZ is in radians, so the negated Z angle in degrees is converted first.
            mainBig.startRotationZ = -dog.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
            mainSmall.startRotationZ = -dog.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
        }
    }

    public void Bark()
    {
        // The coroutines run on the dog's component, because the state itself starts none.
        dog.StartCoroutine(BarkAudio());
        dog.StartCoroutine(BarkLogic());
    }

    private IEnumerator BarkLogic()
    {
        yield return new WaitForSeconds(0.1f);

        if (!(bool)dog?.target?.GetComponent<EnemyAI>()?.Vulnerable) yield break;

        dog.charAnimator.SetTrigger("Bark");
        dog.target.GetComponent<EnemyAI>().Vulnerable.photonView.RPC("Stun", RpcTarget.All, true);
        dog.actionDelay = GameValues.Instance.dogActionDelay;
        dog.fx.GetComponentInChildren<ParticleSystem>().Play();

        // Energy cannot drop below zero: with 5 energy and a cost of 8 it becomes 0, not -3.
        dog.currentEnergy = Mathf.Max(dog.currentEnergy - (int)GameValues.Instance.dogEnergySpentWhileBarking, 0);

        yield return 1;
    }

    private IEnumerator BarkAudio()
    {
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_alien", dog.transform.position);
        yield return new WaitForSeconds(0.25f);
        AudioManager.PlayOneShot("event:/06_Items/03_Minor_Items/05_Dog/dog_alien", dog.transform.position);
    }

    public override void OnStateUpdate()
    {
        if (timer < 3f)
        {
            if (dog.target != null)
            {
                // Once a bark has happened, the dog keeps facing the barked-at transform even if
                // dog.target changes later.
                if(barkedAt)
                    dog.transform.LookAt(barkedAt);
                else
                    dog.transform.LookAt(dog.target.transform);

                Vector3 yOnly = new Vector3(0f, dog.transform.rotation.eulerAngles.y, 0f);
                dog.transform.rotation = Quaternion.Euler(yOnly);

                // barked limits each state instance to one bark.
                if (!barked)
                {
                    barked = true;
                    barkedAt = dog.target.transform;
                    Bark();
                }
            }

            timer += Time.deltaTime;
        }
        else
        {
            timer = 0f;
            StartState(new DogStateMoveAroundPlayer());
        }
    }
}
