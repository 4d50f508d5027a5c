/*
 * Runs a timed recipe in a loop, split into three animation stages. Each time a stage's share of
 * TimeToProcess runs out, it fires "NextStage" and restarts the timer; finishing fires one more
 * stage and starts processing again. The plant sound plays once per cycle, at the first stage
 * change.
 */
using UnityEngine;

public class ModuleResourceGenerator : Module
{
    float currentTimer;
    float timePerStage;
    bool firstStage;
    int stages = 3;

    public override void OnInitialize()
    {
        animator.SetTrigger("ResetStage");
    }

    public override void OnStartProcessing()
    {
        // Float divided by int gives a float, e.g. TimeToProcess 9 with 3 stages gives 3 seconds
        // per stage.
        timePerStage = currentRecipe.TimeToProcess / stages;
        currentTimer = timePerStage;

        firstStage = false;
    }

    public override void OnProcessing(float timer)
    {
        currentTimer -= Time.deltaTime;
        if (currentTimer <= 0)
        {
            animator.SetTrigger("NextStage");
            currentTimer = timePerStage;

            if(!firstStage)
            {
                FMODUnity.RuntimeManager.PlayOneShot("event:/06_Items/07_Power_Plant_Vase/Plant_Animation", transform.position);
                firstStage = true;
            }
        }
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        animator.SetTrigger("NextStage");
        StartProcessing();
    }

    private void OnEnable()
    {
        animator.SetTrigger("ResetStage");
        StartProcessing();
    }
}
