/*
 * Lets a character lie on a bed module to regain fatigue, and raises the loop's maximum fatigue
 * while the bed stays built. Starting disables the user's NavMeshAgent, tweens them onto
 * storeTransform and arms a one-second timer. Each tick of OnProcessing lowers fatigue on the
 * owning client, records rest time and adds tension. Finishing or cancelling runs
 * WaitForEndAnimation, which turns the agent cached at start back on and releases whoIsUsing, so a
 * start must come first. A nightstand in the same room scales the recovery and decides whether the
 * boost effect appears.
 */
using SelvoVik.OutOfSpace.UI;
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;

public class ModuleBed : Module
{
    [Title("BED")]

    public RecoveryAmount recoveryAmount;

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string sitSFX;

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string getUpSFX;

    private float currentRecoveryTimer;

    private NavMeshAgent agent;

    private GameObject efficiencyFX;

    public override void OnConstruct()
    {
        // Added once per construction and removed in OnDeconstruct, so the pair keeps
        // bonusMaxFatigue balanced.
        Singleton<LoopManager>.Instance.bonusMaxFatigue += (int)GameValues.Instance.FatigueBonusPerCouch;
    }

    public override void OnDeconstruct()
    {
        Singleton<LoopManager>.Instance.bonusMaxFatigue -= (int)GameValues.Instance.FatigueBonusPerCouch;
    }

    public override void OnStartProcessing()
    {
        isProcessing = true;
        blockPlayerInput = true;

        // Without a nightstand the multiplier is 1 and no effect spawns; the null check stops a
        // repeated start from stacking a second one.
        if (EffiencyImprovement() > 1 && efficiencyFX == null)
        {
            efficiencyFX = Instantiate(Resources.Load<GameObject>("FX_Passive_RestBoost_Player"), modelReference);
            efficiencyFX.transform.localPosition = Vector3.down;
            efficiencyFX.transform.localScale = Vector3.one;
            efficiencyFX.transform.rotation = Quaternion.identity;
        }

        Singleton<LoopManager>.Instance.hasSleeped = true;
        WaitForStartAnimation();
    }

    public override void OnProcessing(float timer)
    {
        // When the countdown reaches zero with a user present, one tick runs and the timer
        // restarts at 1, so fatigue drops about once per second.
        currentRecoveryTimer -= Time.deltaTime;
        if (currentRecoveryTimer <= 0 && whoIsUsing)
        {
            CheckForPlayerStamina();
            currentRecoveryTimer = 1; // 1 second
            if (whoIsUsing is PlayerCharacter)
            {
                // The timer was just reset to 1, so each tick records 1 unit of TimeRested.
                Singleton<PlayerStatsManager>.Instance.UpdateTracking((whoIsUsing as PlayerCharacter).playerIDLocal, StatType.TimeRested, (int)currentRecoveryTimer);
            }
            canFinish = true;
            Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerRestsTension);
        }
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        if(efficiencyFX != null)
        {
            Destroy(efficiencyFX);
        }
        WaitForEndAnimation();
        Singleton<LoopManager>.Instance.AddTensionLevel(GameValues.Instance.playerRestsTension);
    }

    public override void OnCancelProcessing(GrabObject input)
    {
        if (efficiencyFX != null)
        {
            Destroy(efficiencyFX);
        }
        if (whoIsUsing)
        {
            WaitForEndAnimation();
        }
    }

    private void WaitForStartAnimation()
    {
        Highlight(false, null);

        agent = whoIsUsing.GetComponent<NavMeshAgent>();
        agent.enabled = false;

        whoIsUsing.charAnimator.SetBool("isSleepingBed", true);
        LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, storeTransform.transform.position.y, storeTransform.position.z), 0.2f);
        LeanTween.rotate(whoIsUsing.gameObject, storeTransform.eulerAngles, 0.2f);
        currentRecoveryTimer = 1;
        AudioManager.PlayOneShot(sitSFX, thisTransform.position);
    }

    private void WaitForEndAnimation()
    {
        isProcessing = true;
        blockPlayerInput = true;

        LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, storeTransform.transform.position.y, storeTransform.position.z), 0.1f);
        AudioManager.PlayOneShot(getUpSFX, thisTransform.position);
        agent.enabled = true;
        // Only the owning client clears the sleep flag; the rest of the getting-up step runs
        // wherever this is called.
        if (whoIsUsing.photonView.IsMine)
        {
            whoIsUsing.charAnimator.SetBool("isSleepingBed", false);
        }
        
        blockPlayerInput = false;
        isProcessing = false;
        if (whoIsUsing)
        {
            whoIsUsing.ModuleInReach(this, false);
            whoIsUsing = null;
        }
    }

    private void CheckForPlayerStamina()
    {
        if (isProcessing && whoIsUsing != null && whoIsUsing != null)
        {
            PlayerStats playerStamina = whoIsUsing.GetComponent<PlayerStats>();
            if (playerStamina != null && playerStamina.photonView.IsMine && isProcessing)
            {
                UpdatePlayerFatigue(playerStamina);
            }
        }
    }

    private void UpdatePlayerFatigue(PlayerStats playerStamina)
    {
        switch (recoveryAmount)
        {
            case RecoveryAmount.Low:
                // Scaling happens before rounding; e.g. a reduction of 5 with a multiplier of 1.5
                // gives -RoundToInt(7.5), which is -8.
                playerStamina.UpdateFatigue(-Mathf.RoundToInt(GameValues.Instance.LowFatigueReduction * EffiencyImprovement()), false, true);
                break;
            case RecoveryAmount.Medium:
                playerStamina.UpdateFatigue(-Mathf.RoundToInt(GameValues.Instance.MediumFatigueReduction * EffiencyImprovement()), false, true);
                break;
            case RecoveryAmount.High:
                playerStamina.UpdateFatigue(-Mathf.RoundToInt(GameValues.Instance.HighFatigueReduction * EffiencyImprovement()), false, true);
                break;
            default:
                break;
        }
    }

    private float EffiencyImprovement()
    {
        // Returns the nightstand multiplier when any constructable in the room is a
        // ModuleNightstand, else 1, and 1 when the bed has no room.
        if (currentRoom != null)
        {
            if (currentRoom.constructablesInRoom.Exists(obj => obj is ModuleNightstand))
            {
                return GameValues.Instance.nightstandRecoverMultiplier;
            }
        }
        
        return 1;
    }
}
