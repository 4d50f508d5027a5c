/*
 * Forwards events raised on this object to the Character in PlayerParent and to whatever it is
 * grabbing: a melee hit, a broom attack, a bucket throw, the end of the death sequence, and
 * footsteps. Each tool handler checks the grabbed object's type first, so an event meant for
 * another tool does nothing.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class AnimationAttackEventDummy : MonoBehaviour
{
    public Character PlayerParent;
    EventInstance walkEvent;
    EventInstance broomCleanEvent;

    void OnAnimationAttack()
    {
        if (PlayerParent != null && PlayerParent.grabbing != null)
        {
            if (PlayerParent.grabbing is MeleeWeapon)
            {
                ((MeleeWeapon)PlayerParent.grabbing).Hit();
            }
        }
    }

    void BroomAttack()
    {
        if (PlayerParent != null && PlayerParent.grabbing != null)
        {
            if (PlayerParent.grabbing is Broom)
            {
                ((Broom)PlayerParent.grabbing).Attack();
            }
        }
    }

    void OnBucketUse()
    {
        if (PlayerParent != null && PlayerParent.grabbing != null)
        {
            // Handling the case where water is released
            (PlayerParent.grabbing as Bucket)?.Invoke("ThrowWater", 0f);
        }
    }

    void OnDeathFinished()
    {
        PlayerParent.Die();
    }

    void BroomAttackSound(string path)
    {
    }

    void PlayWalkChar(string path)
    {
        // One footstep instance is created on first use and reused, attached to this object so the
        // sound follows it.
        if (!walkEvent.isValid())
        {
            walkEvent = RuntimeManager.CreateInstance("event:/04_Player/player_footsteps");
            RuntimeManager.AttachInstanceToGameObject(walkEvent, GetComponent<Transform>(), GetComponent<Rigidbody>());
        }

        // Goo is 1 while the player stands on goo and 0 otherwise, refreshed before every start.
        walkEvent.setParameterValue("Goo", PlayerParent.playerStamina.IsSteppingOnGoo ? 1 : 0);
        walkEvent.start();
    }

}
