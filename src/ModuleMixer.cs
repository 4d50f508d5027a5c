/*
 * Blends several inputs into one output. Each stored input tints the liquid, and the tint depends
 * on its type. Cockroach inputs lose their NavMeshAgent and Cockroach components, and battery
 * inputs are hidden. Each start of processing counts one input. Below MixerFruitsNeeded it resets
 * the timer; on reaching the count it schedules the processing animation. When processing finishes
 * with the full count, the owning client spawns the output and stores it on every client through
 * an RPC. CannotBeDeconstructed stays set from storing until pickup, or until a processing run
 * ends short of the count.
 */
using FMODUnity;
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;

public class ModuleMixer : Module
{
    [Title("Mixer")]
    [ObjectFromFolderPopup("", "prefab")] public GameObject output;
    public GameObject liquidObject;
    private Material liquid;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixNoWaterSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixWaterSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixFillStartSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixFillLoopSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixFillEndSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixDoneStartSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixDoneLoopSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string mixDoneEndSFX;

    private int mixFillLoopSFXId;
    private int mixDoneLoopSFXId;

    private float fillLoopTimer;

    private int fruitsAdded;
    public MixerAnimation mixerAnimation;

    protected override void Awake()
    {
        mixerAnimation = GetComponent<MixerAnimation>();
        base.Awake();
    }

    public override void OnInitialize()
    {
        fruitsAdded = 0;
        mixerAnimation.Stages(0);
        // The material copy lets LeanTween tint this mixer's liquid without changing other objects
        // that share the original material.
        liquid = Instantiate(liquidObject.GetComponent<MeshRenderer>().material);
        liquidObject.GetComponent<MeshRenderer>().material = liquid;
    }

    public override void OnStartProcessing()
    {
        fruitsAdded++;
        mixerAnimation.Stages(1);

        // Example with MixerFruitsNeeded at 3: the first and second inputs reset the timer, and
        // the third schedules the processing animation after the liquid-up time.
        if (fruitsAdded < GameValues.Instance.MixerFruitsNeeded)
        {
            timer = 0;
        }
        else
        {
            // Invoke looks the method up by name, so renaming CallProcessingAnimation stops it
            // from running without any compile error.
            Invoke("CallProcessingAnimation", mixerAnimation.liquidUpTimer);
        }

        AudioManager.PlayOneShot(this.mixFillEndSFX, thisTransform.position);

        fillLoopTimer = currentRecipe.TimeToProcess;
    }

    private void CallProcessingAnimation()
    {
        // Higher efficiency shortens the liquid-down time. An efficiency of 1.5 gives 15 / 1.5 =
        // 10.
        mixerAnimation.liquidDownTimer = 15 / currEfficiency;
        mixerAnimation.Stages(2);

        AudioManager.PlayOneShot(this.mixDoneEndSFX, thisTransform.position);
    }

    public override void OnStoreItem(GrabObject input, int playerPhotonViewId)
    {
        // This is a substring match, so any ObjectId containing "Battery" only has its renderers
        // hidden and leaves the liquid untouched.
        if (input.ObjectId.Contains("Battery"))
        {
            input.SetActiveRenderers(false);
        }
        else
        {
            if (input.ObjectId.Contains("Fruit"))
            {
                LeanTween.color(liquidObject, new Color(1, 0.6f, 0), 0.5f);
            }
            else if (input.GetComponent<Cockroach>())
            {
                if (input.GetComponent<Cockroach>().flying)
                {
                    LeanTween.color(liquidObject, new Color(1, 0.47f, 1), 0.5f);
                }
                else
                {
                    LeanTween.color(liquidObject, new Color(0.93f, 0.22f, 0.49f), 0.5f);
                }
            }
            else if (input.ObjectId.Contains("Chicken"))
            {
                LeanTween.color(liquidObject, new Color(1, 0.66f, 0.42f), 0.5f);
            }
            else if (input.ObjectId.Contains("Salad"))
            {
                LeanTween.color(liquidObject, new Color(0.28f, 0.73f, 0.3f), 0.5f);
            }

            // Unity destroys these components at the end of the frame, leaving the stored
            // cockroach as a plain grabbed object.
            if (input.GetComponent<Cockroach>() != null)
            {
                Debug.Log("Mixer Input is Alien");
                Destroy(input.GetComponent<UnityEngine.AI.NavMeshAgent>());
                Destroy(input.GetComponent<Cockroach>());
            }
        }

        CannotBeDeconstructed = true;
    }

    public override void OnFinishedProcessing(Character whoWasUsing)
    {
        // The output is made only when the count equals the threshold exactly; any other finish
        // only allows deconstruction again.
        if (fruitsAdded == GameValues.Instance.MixerFruitsNeeded)
        {

            if (photonView.IsMine)
            {
                // The output spawns at deliveryTransform if set, otherwise at storeTransform.
                GameObject output = PhotonNetwork.InstantiateSceneObject(this.output.name, deliveryTransform ? deliveryTransform.position : storeTransform.position, storeTransform.rotation, 0, null);

                GrabObject newItem = output.GetComponent<GrabObject>();

                // RpcTarget.All runs StoreItem on every client, including this one, so each client
                // records the new item.
                this.photonView.RPC("StoreItem", RpcTarget.All, newItem.photonView.ViewID);
            }

            tooltipBalloon.ShowBalloon("Done", 0);
        }
        else
        {
            CannotBeDeconstructed = false;
        }
    }

    public override void OnPickup(GrabObject storedItem)
    {
        // Picking up the item restarts the cycle: animation stage 3, a zero count, and renderers
        // shown again for any battery hidden on store.
        mixerAnimation.Stages(3);
        fruitsAdded = 0;
        storedItem.SetActiveRenderers(true);
        CannotBeDeconstructed = false;
    }
}
