/*
 * Runs a shower that cleans a character over time or fills a bucket placed in it.
 * OnStartProcessing picks the user: a stored dead-player object supplies its character, a bucket
 * clears the user and fills after two seconds, and otherwise the activating character showers.
 * Ticks in OnProcessing lower dirtiness on the owning client, revive a dead player once dirtiness
 * is 50 or less, and finish for everyone by RPC at zero. Finishing or cancelling goes through
 * WaitForEndAnimation, which resets the animator, whistle sound, highlight and navigation, then
 * drops the obstacle a frame later.
 */
using FMODUnity;
using Photon.Pun;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class ModuleCleaner : Module
{
    /// <summary>
    /// Turned on during the first processing frame and off by the end routine after a one-frame
    /// wait.
    /// </summary>
    public GameObject colliderObstacleWhenUsing;

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string enterSFX;

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string exitSFX;

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string showerLoopSFX;

    private float currentRecoveryTimer;
    private int showerSoundId;

    /// <summary>
    /// -1 means no whistle is looping; CheckForPlayerStamina starts it once, and the end routine
    /// stops it and sets -1 again.
    /// </summary>
    private int whistleLoopSFX = -1;

    public override void OnInitialize()
    {
        colliderObstacleWhenUsing.SetActive(false);
    }

    [PunRPC]
    public override void StoreItem(int itemViewID)
    {
        needsItem = true; // Para que essa funcao nao chame o itemFunction e entre em loop
        needsPlayerActivation = false;
        needsPlayerAllTime = false;
        needsPlayerInputToFinish = false;
        
        base.StoreItem(itemViewID);

        // After the base call the shower needs a player to activate it and for the whole run,
        // while needsPlayerInputToFinish stays false.
        needsPlayerAllTime = true;
        needsPlayerActivation = true;
        needsItem = false;
    }

    public override void OnStartProcessing()
    {
        if(hasStoredItem)
        {
            isProcessing = true;
            // A stored item alone leaves input unblocked; only a character user below blocks it.
            blockPlayerInput = false;
            
            if (storedItem is PlayerDeadObject)
            {
                whoIsUsing = (storedItem as PlayerDeadObject).playerCharacter;
            }
            else if (storedItem is Bucket) // boto no chuveiro
            {
                whoIsUsing = null;

                if((storedItem as Bucket).isFull)
                {
                    // A full bucket cancels at once and returns before the animator and shower
                    // loop start.
                    CancelProcessing();
                    return;
                }

                StartCoroutine(FillBucket((Bucket)storedItem));
            }
        }

        if (whoIsUsing != null)
        {
            isProcessing = true;
            blockPlayerInput = true;
            Singleton<LoopManager>.Instance.hasShowered = true;
            whoIsUsing.charAnimator.SetBool("isMoving", false);
            whoIsUsing.charAnimator.SetFloat("movementSpeed", 0);
            whoIsUsing.transform.position = new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z);
            whoIsUsing.GetComponent<NavMeshAgent>().enabled = false;
            WaitForStartAnimation();
        }

        animator.SetBool("Processing", true);

        AudioManager.PlayOneShot(enterSFX, thisTransform.position);
        showerSoundId = AudioManager.PlayLoop(showerLoopSFX, thisTransform);
    }

    IEnumerator FillBucket(Bucket bucket)
    {
        // The bucket fills after a fixed 2 seconds, apart from the recovery timer.
        yield return new WaitForSeconds(2);
        ((Bucket)storedItem).FillBucket(true, (storedItem as Bucket).isFull);
    }

    public override void OnProcessing(float timer)
    {
        if (!colliderObstacleWhenUsing.activeSelf)
        {
            colliderObstacleWhenUsing.SetActive(true);
        }

        if (!whoIsUsing)
        {
            return;
        }

        whoIsUsing.transform.position = new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z);

        this.timer = 2f; // eh setado pelo time.deltaTime no update de modulo, mas precisa ser sempre acima de 0 para terminar
        currentRecoveryTimer -= Time.deltaTime;
        // Ticks only on the client that owns the showering character, once per
        // CleanerRecoveryTimer seconds.
        if (currentRecoveryTimer <= 0 && whoIsUsing.photonView.IsMine)
        {
            bool stopActivity = CheckForPlayerStamina();
            currentRecoveryTimer = GameValues.Instance.CleanerRecoveryTimer;
            if (whoIsUsing is PlayerCharacter)
            {
                Singleton<PlayerStatsManager>.Instance.UpdateTracking((whoIsUsing as PlayerCharacter).playerIDLocal, StatType.TimeCleaned, (int)GameValues.Instance.CleanerRecoveryTimer);
            }
            canFinish = true;
            // Dirt is reduced before this check; e.g. starting at 60 with a reduction of 10, the
            // first tick reaches 50 and revives. Clearing dead locally keeps later ticks from
            // sending the RPC again.
            if (storedItem is PlayerDeadObject && whoIsUsing.playerStamina.currentDirtiness <= 50 && whoIsUsing.dead)
            {
                whoIsUsing.dead = false;
                photonView.RPC("RevivePlayer", RpcTarget.AllViaServer);
            }

            // Zero dirtiness lifts quarantine on every client and finishes the shower for all
            // through the server.
            if (stopActivity)
            {
                whoIsUsing.photonView.RPC("SetQuarantineMaterial", RpcTarget.AllViaServer, 0f);
                whoIsUsing.photonView.RPC("SetQuarantine", RpcTarget.AllViaServer, false);
                photonView.RPC("FinishProcessing", RpcTarget.AllViaServer);
            }
        }
    }

    [PunRPC]
    public void RevivePlayer()
    {
        (storedItem as PlayerDeadObject).RevivePlayer(this);
        // Drops the stored dead-player object so the shower no longer holds it.
        storedItem = null;
    }

    public override void OnFinishProcessing(GrabObject input)
    {  
        AudioManager.PlayOneShot(exitSFX, thisTransform.position);
        AudioManager.StopLoop(showerSoundId);

        if (whoIsUsing != null)
        {
            if (whoIsUsing.photonView.IsMine)
            {
                // The owner's dirt is set to 0, and fatigue and hunger each drop by a tenth of
                // their maximum; e.g. a FatigueMax of 100 removes 10.
                whoIsUsing.playerStamina.UpdateDirt(0, true);
                whoIsUsing.GetComponent<PlayerStats>().currentFatigue -= (int)((float)GameValues.Instance.FatigueMax * 0.1f);
                whoIsUsing.GetComponent<PlayerStats>().currentHunger -=  (int)((float)GameValues.Instance.HungerMax * 0.1f);
            }
        }

        StartCoroutine(WaitForEndAnimation());

        if (input is Bucket)
        {
            // The bucket is set down 1.2 units in front of storeTransform, shown again and
            // released.
            Vector3 targetPos = storeTransform.position + transform.forward * 1.2f;
            LeanTween.move(storedItem.gameObject, targetPos, .5f);
            storedItem.SetActiveRenderers(true);
            storedItem.Ungrab();
            storedItem = null;
        }
    }

    public override void OnCancelProcessing(GrabObject input)
    {
        AudioManager.StopLoop(showerSoundId);
        if (hasStoredItem)
        {
            // Any stored item is ejected before the end routine runs.
            ExpurgeStoredItems();
        }
        StartCoroutine(WaitForEndAnimation());
    }

    private void WaitForStartAnimation()
    {
        if (whoIsUsing != null)
        {
            whoIsUsing.isShowering = true;
            whoIsUsing.GetComponent<NavMeshAgent>().enabled = false;
            LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z), 0.2f);
            LeanTween.rotate(whoIsUsing.gameObject, storeTransform.eulerAngles, 0.2f);
            currentRecoveryTimer = GameValues.Instance.CleanerRecoveryTimer;
            Highlight(false, whoIsUsing);
            highlighter.enabled = false;
        }
    }

    private IEnumerator WaitForEndAnimation()
    {
        animator.SetBool("Processing", false);

        if(whistleLoopSFX != -1)
        {
            AudioManager.StopLoop(whistleLoopSFX);
            whistleLoopSFX = -1;
        }

        highlighter.enabled = true;

        blockPlayerInput = false;

        if (whoIsUsing)
        {
            whoIsUsing.isShowering = false;
            whoIsUsing.ModuleInReach(this, false);
            whoIsUsing.GetComponent<NavMeshAgent>().enabled = true;
        }

        isProcessing = false;
        whoIsUsing = null;

        // Yielding waits one frame, so the obstacle stays active until then.
        yield return 1; // saves updates
        colliderObstacleWhenUsing.SetActive(false);
    }

    private bool CheckForPlayerStamina()
    {
        if(isProcessing && whoIsUsing != null)
        {
            // The whistle plays only for a living character and only if none is already looping.
            if(storedItem is PlayerDeadObject == false && whistleLoopSFX == -1)
            {
                whistleLoopSFX = AudioManager.PlayLoop("event:/04_Player/player_showering", whoIsUsing.transform);
            }

            PlayerStats playerStamina = whoIsUsing.GetComponent<PlayerStats>();
            if (playerStamina != null && playerStamina.photonView.IsMine)
            {
                playerStamina.UpdateDirt(-(int)GameValues.Instance.CleanerDirtynessReduction);
                // True once dirtiness is 0 or less, which makes OnProcessing finish the shower;
                // other clients always get false.
                if (playerStamina.currentDirtiness <= 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
