/*
 * Fills a stored bucket in one of two modes chosen by porchSink. A porch sink calls FillBucket as
 * soon as a bucket is stored. Otherwise Update starts processing while the module is powered and
 * holds a bucket that is not full, and OnStartProcessing does the fill. wasFull carries the
 * bucket's IsFull from one fill to the next and decides whether the looping sound starts.
 * Cancelling or an unclean state stops the delayed loop and ejects the item.
 */
using System.Collections;
using UnityEngine;

public class ModuleFaucet : Module
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened faucet.
    /// </summary>
    public static ModuleFaucet Instance;
    bool wasFull;
    [SerializeField] [FMODUnity.EventRef] [Sirenix.OdinInspector.FoldoutGroup("Audio", 1)] string startSFX;
    [SerializeField] [FMODUnity.EventRef] [Sirenix.OdinInspector.FoldoutGroup("Audio", 1)] string loopSFX;
    [SerializeField] [FMODUnity.EventRef] [Sirenix.OdinInspector.FoldoutGroup("Audio", 1)] string endFX;
    int loopSFXId;
    Coroutine loopRoutine;

    public bool porchSink = true;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    protected override void Update()
    {
        base.Update();

        // The isProcessing check keeps StartProcessing from being called again on every frame once
        // it is running.
        if (porchSink == false)
        {
            if (isPowered && storedItem && storedItem is Bucket)
                if ((storedItem as Bucket).IsFull == false)
                    if (isProcessing == false)
                        StartProcessing();
        }

    }

    public override void OnStoreItem(GrabObject input, int playerPhotonViewId)
    {
        Debug.Log("Bucket Stored!");

        if (porchSink && storedItem is Bucket)
        {
            // The old wasFull is passed to FillBucket as the previous state, and wasFull takes
            // IsFull as read before this fill.
            bool previous = wasFull;
            wasFull = ((Bucket)storedItem).IsFull;
            ((Bucket)storedItem).FillBucket(true, previous);
        }
    }

    public override void OnStartProcessing()
    {
        Debug.Log("OnStartProcessing ModuleFaucet");
        if (porchSink == false && storedItem is Bucket)
        {
            bool previous = wasFull;
            wasFull = ((Bucket)storedItem).IsFull;
            ((Bucket)storedItem).FillBucket(true, previous);
        }

        animator.SetInteger("Stages", 1);

        AudioManager.PlayOneShot(startSFX, thisTransform.position);

        // A bucket already full when read resets the timer and gets no loop sound.
        if (wasFull)
        {
            timer = 0;
        }
        else
        {
            // The handle is kept so cancel and OnClean can stop the loop even before its delayed
            // start.
            loopRoutine = StartCoroutine(PlayLoop());
        }
    }

    IEnumerator PlayLoop()
    {
        yield return new WaitForSeconds(0.6f);
        loopSFXId = AudioManager.PlayLoop(loopSFX, thisTransform);
    }

    public override void OnProcessing(float timer)
    {
    }

    public override void OnCancelProcessing(GrabObject input)
    {
        Debug.Log("OnCancelProcessing ModuleFaucet");
        // Stopping the coroutine first keeps a pending PlayLoop from starting a loop after
        // StopLoop runs.
        if (loopRoutine != null) StopCoroutine(loopRoutine);
        AudioManager.StopLoop(loopSFXId);
        ExpurgeStoredItems();
    }

    public override void OnPickup(GrabObject storedItem)
    {
        // Removes every "-Full" from the id; an id without it stays unchanged.
        storedItem.ObjectId = storedItem.ObjectId.Replace("-Full", string.Empty);
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        Debug.Log("OnFinishProcessing ModuleFaucet");
        tooltipBalloon.ShowBalloon("Done", 0);
        animator.SetInteger("Stages", 0);
        AudioManager.StopLoop(loopSFXId);
        AudioManager.PlayOneShot("event:/06_Items/02_Spaceship_Structural_Items/03_Bucket_Faucet/bucket_fill_end", thisTransform.position);
    }

    public override void OnClean(bool clean)
    {
        base.OnClean(clean);
        // Only an unclean state resets the module, and the "-Full" tag is stripped before the item
        // is ejected.
        if (!clean)
        {
            isProcessing = false;
            animator.SetInteger("Stages", 0);
            if (loopRoutine != null) StopCoroutine(loopRoutine);
            AudioManager.StopLoop(loopSFXId);

            if (storedItem)
                storedItem.ObjectId = storedItem.ObjectId.Replace("-Full", string.Empty);

            ExpurgeStoredItems();
        }
    }
}
