/*
 * Runs a plant module that grows a fruit through two timed stages and stores it, while decay
 * steadily reduces its output. Decay rises on two separate clocks: time spent unpowered or dirty,
 * and time passed without cleaning. Each level lowers efficiency. At level 2 the plant shows
 * "NeedsWater" and stalls at stage 0 until OnClean resets decay. Start checks active ObjectMorph
 * challenges. If one targets all objects or "GrabObject_Fruit", willMorph is set; the plant's
 * fruit mesh then stays hidden and the stored item is parented to it instead.
 */
using Photon.Pun;
using Sirenix.OdinInspector;
using UnityEngine;

public class ModuleHorta : Module
{

    [Tooltip("Time to decay level from 0, to 1, to 2.")]
    public int decayLevelDuration = 40;

    [Tooltip("Amount of eficiency reduced by each level of decay. Level 0, 1 and 2.")]
    public float reduceEficiencyByDecayLevel = .3f;

    [Tooltip("Time without power to increase Decay level by 1.")]
    public float decayUnpoweredTime = 10;

    public bool NeedsWater => decayLevel >= 2;

    public Animator animatorLeaves;
    public Animator animatorArms;
    public Renderer fruitMesh;

    protected override void Start()
    {
        base.Start();
        // The challenge check runs only when the morph delegate has subscribers and a morph
        // challenge is active. One matching challenge is enough to set willMorph.
        if (ChallengeManager.Instance.ObjectMorph != null && ChallengeManager.Instance.ObjectMorph.GetInvocationList().Length > 0 && ChallengeManager.Instance.HasActiveChallengeOfType(ChallengeType.ObjectMorph))
        {
            foreach (ChallengeObjectMorph item in ChallengeManager.Instance.GetAllActiveChallengesOfType(ChallengeType.ObjectMorph))
            {
                if (item.morphAll || (item.objectsToMorph.Find(go => go.name == "GrabObject_Fruit") != null))
                {
                    willMorph = true;
                }
            }
        }
    }

    public override void OnInitialize()
    {
        animator.SetInteger("Stages", 0);
        animatorLeaves.SetInteger("Stages", 0);
        animatorArms.SetInteger("Stages", 0);
        currStage = 0;
        decayLevel = 0;
        efficiency = 1;
        unwateredTimer = decayLevelDuration;
    }

    public override void OnStartProcessing()
    {
        // The process time is split over two stages and scaled by efficiency. Example: a process
        // time of 20 at currEfficiency 1 gives 10 seconds per stage; at 0.5 it gives 20 seconds.
        timePerStage = (GameValues.Instance.HortaProcessTime / currEfficiency) / 2;
        currentTimer = timePerStage;
        currStage = 0;
        animator.SetInteger("Stages", 0);
        animatorArms.SetInteger("Stages", 1);
    }
    public override void OnProcessing(float timer)
    {

        // Full decay freezes growth only before the first stage. A plant already past stage 0
        // keeps advancing.
        if (decayLevel >= 2 && currStage == 0)
        {
            return;
        }
        currentTimer -= Time.deltaTime;
        if (currentTimer <= 0)
        {
            currStage++;
            // Show fruit
            if (!willMorph)
            {
                fruitMesh.enabled = true;
            }
            else
            {
                fruitMesh.enabled = false;
            }
            // The animator stage follows currStage, and the stage countdown restarts for the next
            // step.
            animator.SetInteger("Stages", currStage); // To animation

            currentTimer = timePerStage;
            AudioManager.PlayOneShot("event:/06_Items/01_Shop_Items/03_Structural_Items/05_Horta/plant_general", transform.position);
        }

    }

    float currentTimer;
    int currStage;
    float timePerStage;

    int decayLevel;

    float armsTimer;
    int lastArmStage;

    float unpoweredTimer;
    float fruitSpoilTimer;

    float unwateredTimer;
    bool willMorph;

    protected override void Update()
    {
        if (Singleton<LoopManager>.Instance.GamePaused)
        {
            return;
        }

        // At full decay and stage 0, the method returns before base.Update, which freezes
        // processing until the plant is cleaned.
        if (decayLevel >= 2)
        {
            animatorArms.SetInteger("Stages", 0);
            tooltipBalloon.ShowBalloon("NeedsWater", 0);
            if (currStage == 0)
            {
                return;
            }
        }
        base.Update();
        if (hasStoredItem)
        {
            // Resets the stored fruit's shelf time every frame while it sits on the plant.
            storedItem.ResetShelfTime();
        }

        if (!IsProcessing || !isPowered || isDirty)
        {
            lastArmStage = 0;
            animatorArms.SetInteger("Stages", lastArmStage);
        }
        // Being unpowered or dirty adds up. Each time decayUnpoweredTime seconds pass, decay rises
        // by one level. Reaching level 2 restarts the growth cycle at stage 0.
        if (!isPowered || isDirty)
        {
            unpoweredTimer += Time.deltaTime;
            if (unpoweredTimer > decayUnpoweredTime)
            {
                unpoweredTimer = 0;
                IncreaseDecay();
                if (decayLevel == 2)
                {
                    currStage = 0;
                    animator.SetInteger("Stages", 0);
                    timer = GameValues.Instance.HortaProcessTime;
                    currentTimer = timePerStage;
                }
            }
        }
        else
        {
            unpoweredTimer = 0;
        }
        if (!isDirty)
        {
            // While clean, every decayLevelDuration seconds adds a decay level. Example: with 40,
            // level 1 comes at 40 s and level 2 at 80 s.
            unwateredTimer -= Time.deltaTime;
            if (unwateredTimer <= 0)
            {
                unwateredTimer = decayLevelDuration;
                IncreaseDecay();
            }
        }

    }

    public override void OnFinishProcessing(GrabObject input)
    {
        animator.SetInteger("Stages", 2);

        if (!willMorph)
        {
            fruitMesh.enabled = true;
        }

        animatorArms.SetInteger("Stages", 0);
    }

    public override void OnProductCreated(GrabObject product)
    {
        base.OnProductCreated(product);
        if (!willMorph)
            photonView.RPC("HideFruit", RpcTarget.All);
    }

    [PunRPC]
    public void HideFruit()
    {
        storedItem.SetActiveRenderers(false);
    }

 
    public override void OnStoreItem(GrabObject input, int playerPhotonViewId)
    {
        if (willMorph)
        {
            // Keeps the item's previous local scale after reparenting, and centres it on the fruit
            // mesh so it takes the mesh's place.
            Vector3 oldScale = input.transform.localScale;
            input.transform.SetParent(fruitMesh.transform);
            input.transform.localPosition = Vector3.zero;
            input.transform.localScale = oldScale;
        }
        input.RemovePhysics(false);
        // The "Done" balloon and spawn sound are skipped at full decay.
        if (decayLevel < 2)
        {
            tooltipBalloon.ShowBalloon("Done", 0);
            AudioManager.PlayOneShot("event:/06_Items/01_Shop_Items/03_Structural_Items/05_Horta/plant_fruit_spawn", transform.position);
        }
    }

    public override void OnClean(bool clean)
    {
        if (clean)
        {
            ResetDecay();
            tooltipBalloon.HideBalloon(string.Empty);
            AudioManager.PlayOneShot("event:/06_Items/01_Shop_Items/03_Structural_Items/05_Horta/plant_general", transform.position);
        }
    }

    /// <summary>
    /// Picking up the fruit shows the item's renderers, hides the plant's fruit, and restarts
    /// growth from stage 0.
    /// </summary>
    public override void OnPickup(GrabObject storedItem)
    {
        storedItem.SetActiveRenderers(true);
        fruitMesh.enabled = false;
        animator.SetInteger("Stages", 0);
        currStage = 0;
        tooltipBalloon.HideBalloon("Done");
        StartProcessing();
        if (decayLevel >= 2)
        {
            tooltipBalloon.ShowBalloon("NeedsWater", 0);
        }
    }

    public override void OnDeconstruct() // Needs to destroy the fruit as well
    {
        // Destroys the stored fruit, then reruns OnStartProcessing to reset the stage timer and
        // animators.
        DestroyStoredItems();
        OnStartProcessing();
    }

    private void OnEnable()
    {
        animator.SetInteger("Stages", 0);
        animatorLeaves.SetInteger("Stages", decayLevel);
        currStage = 0;
        if (!willMorph)
        {
            fruitMesh.enabled = true;
        }
        StartProcessing();
    }

    void IncreaseDecay()
    {
        // Quarantine blocks all decay.
        if(InQuarantine)
        {
            return;
        }
        decayLevel++;
        // The sound plays on the steps to levels 1 and 2. A further call goes to 3, plays nothing,
        // and the branch below clamps it back to 2.
        if (decayLevel < 3)
        {
            AudioManager.PlayOneShot("event:/06_Items/01_Shop_Items/03_Structural_Items/05_Horta/plant_general", transform.position);
        }
        if (decayLevel < 2)
        {
            animatorLeaves.SetInteger("Stages", decayLevel);
            // Example: at level 1 with a reduction of 0.3, efficiency becomes 0.7. Efficiency is
            // recomputed only below level 2.
            efficiency = 1 - (decayLevel * reduceEficiencyByDecayLevel);
        }
        else
        {
            decayLevel = 2;
            tooltipBalloon.ShowBalloon("NeedsWater", 0);
            animatorLeaves.SetInteger("Stages", decayLevel);
            // At stage 0 the base timer and the stage countdown are reset, so growth restarts from
            // the beginning after watering.
            if (currStage == 0)
            {
                timer = GameValues.Instance.HortaProcessTime;
                currentTimer = timePerStage;
            }
        }
    }

    void ResetDecay()
    {
        // Restarts the timers only when leaving full decay, then restores full efficiency and a
        // fresh unwatered countdown.
        if (decayLevel >= 2)
        {
            timer = GameValues.Instance.HortaProcessTime;
            currentTimer = timePerStage;
        }
        decayLevel = 0;
        efficiency = 1;
        unwateredTimer = decayLevelDuration;

        animatorLeaves.SetInteger("Stages", 0);
    }

}
