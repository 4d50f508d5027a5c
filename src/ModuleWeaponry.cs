/*
 * Only switches the "isWorking" animator bool on when processing starts and off when it finishes.
 */
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;

public class ModuleWeaponry : Module
{
    [SerializeField]
    private Transform deliveryPosition;

    public override void OnInitialize()
    {
    }

    public override void OnStartProcessing()
    {
        animator.SetBool("isWorking", true);
    }

    public override void OnProcessing(float timer)
    {
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        animator.SetBool("isWorking", false);
    }
}
