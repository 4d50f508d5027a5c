/*
 * Turns using a grabbed object into a melee attack by setting the holder's animator flag
 * "isAttacking", gated on the holder's stamina. Both use entry points are Photon RPCs that finish
 * by calling the base class.
 */
using Photon.Pun;
using UnityEngine;

public class MeleeWeapon : GrabObject
{
    [SerializeField]
    protected int damage = 0;

    [PunRPC]
    public override void StartUse(Vector3 direction, PhotonMessageInfo info)
    {
        if (whoIsGrabbing.playerStamina.CanIncreaseFatigue(1))
        {
            Attack();
        }
        else
        {
            StopAttacking();
        }
        base.StartUse(direction, info);
    }

    [PunRPC]
    public override void StopUse(PhotonMessageInfo info)
    {
        StopAttacking();
        base.StopUse(info);
    }

    void Attack()
    {
        whoIsGrabbing.charAnimator.SetBool("isAttacking", true);
    }

    void StopAttacking()
    {
        // Null-checked, so stopping does nothing when there is no holder or the holder has no
        // animator.
        if (whoIsGrabbing && whoIsGrabbing.charAnimator)
        {
            whoIsGrabbing.charAnimator.SetBool("isAttacking", false);
        }
    }

    public virtual void Hit()
    {
    }
}
