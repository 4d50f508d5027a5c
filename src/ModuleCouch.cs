/*
 * Lets a character rest on a couch or armchair. The user's fatigue drops once per second by an
 * amount set by recoveryAmount, scaled up when the room holds a nightstand. OnStartProcessing
 * blocks input, adds a boost effect when that scaling applies, and runs WaitForStartAnimation,
 * which parks the character on storeTransform and starts the sleep animation. Finishing and
 * cancelling both run WaitForEndAnimation, which re-enables the character's NavMeshAgent, clears
 * the animation and releases whoIsUsing. Building the module raises the loop's bonus maximum
 * fatigue, and removing it lowers the bonus again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;
using Sirenix.OdinInspector;

public class ModuleCouch : Module
{
    [Title("COUCH")]
    public RecoveryAmount recoveryAmount;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string sitSFX;

    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")]
    private string getUpSFX;

    private float currentRecoveryTimer;
    private NavMeshAgent agent;

    private bool isMakingSounds;
    private float soundsCount;
    private float soundsCountLimit;

    private bool armchair;

    private GameObject efficiencyFX;


    public override void OnConstruct()
    {
        // Selects which animator bool, isSleepingArmchair or isSleepingCouch, the start and end
        // coroutines set.
        this.armchair = (ObjectId == "ArmChair");
        // OnDeconstruct subtracts the same int-cast value, so a build followed by a removal leaves
        // bonusMaxFatigue unchanged.
        LoopManager.Instance.bonusMaxFatigue += (int)GameValues.Instance.FatigueBonusPerCouch;
    }

    public override void OnDeconstruct()
    {
        LoopManager.Instance.bonusMaxFatigue -= (int)GameValues.Instance.FatigueBonusPerCouch;
    }

    public override void OnStartProcessing()
    {
        isProcessing = true;
        blockPlayerInput = true;

        // EffiencyImprovement exceeds 1 only when a nightstand shares the room and the configured
        // multiplier is above 1. The null check stops a repeated start from stacking effects.
        if (EffiencyImprovement() > 1f && efficiencyFX == null)
        {
            efficiencyFX = Instantiate(Resources.Load("FX_Passive_RestBoost_Player") as GameObject, modelReference);
            efficiencyFX.transform.localPosition = Vector3.down;
            efficiencyFX.transform.localScale = Vector3.one;
            efficiencyFX.transform.rotation = Quaternion.identity;
        }

        LoopManager.Instance.hasSleeped = true;

        // The coroutine contains no yield before yield break, so it runs to completion inside
        // StartCoroutine. StopAllCoroutines halts any other coroutine on this component first.
        StopAllCoroutines();
        StartCoroutine(WaitForStartAnimation());
    }

    public override void OnProcessing(float timer)
    {
        // A countdown gives one recovery tick per second of rest. At 60 frames per second, one
        // tick happens about every 60 frames.
        currentRecoveryTimer -= Time.deltaTime;
        if (currentRecoveryTimer <= 0 && whoIsUsing)
        {
            CheckForPlayerStamina();
            // The timer is reset before the tracking call, so (int)currentRecoveryTimer is always
            // 1 there, and TimeRested grows by one per tick.
            currentRecoveryTimer = 1;

            if (whoIsUsing is PlayerCharacter)
            {
                PlayerStatsManager.Instance.UpdateTracking((whoIsUsing as PlayerCharacter).playerIDLocal, StatType.TimeRested, (int)currentRecoveryTimer);
            }

            // Resting can only be finished after at least one recovery tick has been applied.
            canFinish = true;
        }
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        if (efficiencyFX != null)
        {
            Destroy(efficiencyFX);
        }

        StopAllCoroutines();
        StartCoroutine(WaitForEndAnimation());

        // Tension is added only when rest finishes normally, not when it is cancelled.
        LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerRestsTension);
    }

    public override void OnCancelProcessing(GrabObject input)
    {
        if (efficiencyFX != null)
        {
            Destroy(efficiencyFX);
        }
        // WaitForEndAnimation dereferences whoIsUsing, so a cancel with nobody seated only removes
        // the effect.
        if (whoIsUsing != null)
        {
            Debug.Log("Cancelou o sofa");
            StopAllCoroutines();
            StartCoroutine(WaitForEndAnimation());
        }
    }

    protected override void Update()
    {
        base.Update();

        // soundsCountLimit starts at 0, so the first resting sound plays on the first frame after
        // sitting. Later gaps come from the int overload of Random.Range(3, 7), which gives 3 to 6
        // seconds. soundsCount is not reset when resting stops.
        if (this.isMakingSounds)
        {
            this.soundsCount += Time.deltaTime;
            if (this.soundsCount > this.soundsCountLimit)
            {
                AudioManager.PlayOneShot("event:/04_Player/player_resting_sit", transform.position);
                this.soundsCount = 0;
                this.soundsCountLimit = UnityEngine.Random.Range(3, 7);
            }
        }
    }

    private IEnumerator WaitForStartAnimation()
    {
        Highlight(false);
        // The agent is cached for WaitForEndAnimation to re-enable, and it is disabled so it does
        // not drive the character's position while seated.
        this.agent = whoIsUsing.GetComponent<NavMeshAgent>();
        this.agent.enabled = false;

        if(this.armchair)
        {
            this.whoIsUsing.charAnimator.SetBool("isSleepingArmchair", true);
        }
        else
        {
            this.whoIsUsing.charAnimator.SetBool("isSleepingCouch", true);
        }
        this.isMakingSounds = true;

        // A zero-duration move snaps x and z onto storeTransform but keeps the character's own
        // height; the rotation eases in over 0.1 seconds.
        LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z), 0);
        LeanTween.rotate(whoIsUsing.gameObject, storeTransform.eulerAngles, 0.1f);

        // The first fatigue tick comes one second after sitting down.
        currentRecoveryTimer = 1;

        AudioManager.PlayOneShot(this.sitSFX, thisTransform.position);
        yield break;
    }

    private IEnumerator WaitForEndAnimation()
    {
        isProcessing = true;
        blockPlayerInput = true;

        // Only the owning client clears the sleep animator bool. isMakingSounds is reset only when
        // an agent was cached.
        if (agent != null)
        {
            agent.enabled = true;

            if (whoIsUsing.photonView.IsMine)
            {
                if (this.armchair)
                {
                    whoIsUsing.charAnimator.SetBool("isSleepingArmchair", false);
                }
                else
                {
                    whoIsUsing.charAnimator.SetBool("isSleepingCouch", false);
                }
            }
            this.isMakingSounds = false;
        }

        LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z), 0.1f);

        AudioManager.PlayOneShot(this.getUpSFX, thisTransform.position);

        blockPlayerInput = false;
        // ModuleInReach still needs the user, so whoIsUsing is cleared only after this call.
        whoIsUsing.ModuleInReach(this, false);
        isProcessing = false;
        whoIsUsing = null;

        yield break;
    }

    private void CheckForPlayerStamina()
    {

        if (isProcessing && whoIsUsing != null && whoIsUsing != null)
        {
            // Fatigue is changed only on the client that owns the PlayerStats photon view, so each
            // tick is applied once per player.
            PlayerStats stamina = whoIsUsing.GetComponent<PlayerStats>();

            if (stamina != null && stamina.photonView.IsMine)
            {
                UpdatePlayerFatigue(stamina);
            }
        }
    }

    private void UpdatePlayerFatigue(PlayerStats playerStamina)
    {
        // Reduction is the rounded base value times the multiplier, negated. Example: a medium
        // base of 10 with a multiplier of 1.5 gives UpdateFatigue(-15). An enum value not listed
        // changes nothing.
        switch (recoveryAmount)
        {
            case RecoveryAmount.Low:
                playerStamina.UpdateFatigue(-Mathf.RoundToInt((GameValues.Instance.LowFatigueReduction * EffiencyImprovement())));
                break;
            case RecoveryAmount.Medium:
                playerStamina.UpdateFatigue(-Mathf.RoundToInt((GameValues.Instance.MediumFatigueReduction * EffiencyImprovement())));
                break;
            case RecoveryAmount.High:
                playerStamina.UpdateFatigue(-Mathf.RoundToInt((GameValues.Instance.HighFatigueReduction * EffiencyImprovement())));
                break;
        }
    }

    /// <summary>
    /// Returns the nightstand multiplier if any constructable in the current room is a
    /// ModuleNightstand, and 1 when there is none or the room is null.
    /// </summary>
    private float EffiencyImprovement()
    {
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
