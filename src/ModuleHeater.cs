/*
 * Cooks a stored item. The door opens when a character comes in reach and closes when they leave,
 * except while processing or constructing. Starting processing closes the door, starts the cooking
 * sounds and hides the stored item. Finishing shows a "Done" balloon, stops the cooking loop
 * through the ID saved at start, and updates the loop's cooking flags. A cooked input whose
 * ObjectId contains "Enemy" also sets hasKilled and counts toward an achievement. Created products
 * lose their physics.
 */
using UnityEngine;
using FMODUnity;
using Sirenix.OdinInspector;

public class ModuleHeater : Module
{
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string openSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string closeEmptySFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string closeFoodSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string doneSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string cookStartSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string plateSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string cookLoopSFX;

    private int cookLoopSFXId;

    public override void OnStartProcessing()
    {
        Close();

        AudioManager.PlayOneShot(this.cookStartSFX, thisTransform.position);
        // The loop ID is kept so OnFinishProcessing can stop this exact loop.
        this.cookLoopSFXId = AudioManager.PlayLoop(this.cookLoopSFX, this.thisTransform);

        animator.SetBool("HasItem", true);

        // The input is hidden while cooking; the animator's HasItem bool shows the stored item
        // instead.
        storedItem.gameObject.SetActive(false);
    }

    public override void OnProductCreated(GrabObject product)
    {
        base.OnProductCreated(product);
        product.RemovePhysics();
    }

    public override void OnProcessing(float timer)
    {
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        tooltipBalloon.ShowBalloon("Done", 0);

        AudioManager.PlayOneShot(this.doneSFX, thisTransform.position);
        AudioManager.StopLoop(this.cookLoopSFXId);
        animator.SetBool("HasItem", false);

        LoopManager.Instance.timesCookedToOfferStorage += 1;
        LoopManager.Instance.hasCooked = true;

        // Substring match, so any ObjectId containing "Enemy" counts as an alien for hasKilled and
        // the CookAliens achievement.
        if (input.ObjectId.Contains("Enemy"))
        {
            LoopManager.Instance.hasKilled = true;
            AchievementsManager.Instance.AddValueAchievement("CookAliens", 1);
        }
    }

    public override void OnModuleReached(Character player, bool enter)
    {
        if (isProcessing || isConstructing)
            return;

        if (enter)
            Open();
        else
            Close();
    }

    public override void OnStoreItem(GrabObject input, int playerPhotonViewId)
    {
        AudioManager.PlayOneShot(this.plateSFX, thisTransform.position);
    }

    public override void OnPickup(GrabObject storedItem)
    {
        AudioManager.PlayOneShot(this.plateSFX, thisTransform.position);
    }

    private void Open()
    {
        // Opening needs power and no quarantine. The stage check stops the open sound from
        // replaying while the door is already open.
        if (isPowered && !InQuarantine && animator.GetInteger("Stages") != 1)
        {
            animator.SetInteger("Stages", 1);
            AudioManager.PlayOneShot(this.openSFX, thisTransform.position);
        }
    }

    private void Close()
    {
        // Closing always resets the stage. The sound depends on isProcessing: a food sound while
        // cooking, an empty sound otherwise.
        animator.SetInteger("Stages", 0);

        if (isProcessing)
        {
            AudioManager.PlayOneShot(this.closeFoodSFX, thisTransform.position);
        }
        else
        {
            AudioManager.PlayOneShot(this.closeEmptySFX, thisTransform.position);
        }
    }

}
