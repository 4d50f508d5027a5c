using System.Collections;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Drives the mixer visuals through four stages selected by Stages(int): reset, add a fruit,
/// process into battery charge, deliver the battery.
/// </summary>
public class MixerAnimation : MonoBehaviour
{
    public GameObject liquid;
    public GameObject inputObjects;
    public GameObject battery;
    public GameObject batteryEnergy;
    public GameObject blades;
    public GameObject workstation;

    [HideInInspector]
    public float liquidUpTimer;

    public float liquidDownTimer;
    public float inputTimer;
    public float inputObjectDropTimer;
    public float batteryTimer;
    public float bladesTimer;

    private float bladesSpeed;
    private float liquidSpeed;

    private int inputCount;

    private Color startBatteryEnergyColor;
    private Color endBatteryEnergyColor;

    private int inputMax;

    public bool isProcessingInput;

    private void Start()
    {
        // The fill is divided into inputMax equal segments, so this must be at least 1 or the
        // per-segment sizes divide by zero.
        inputMax = (int) GameValues.Instance.MixerFruitsNeeded;
        liquidUpTimer = 3;
        liquidDownTimer = 10;
        inputTimer = 0.5f;
        inputObjectDropTimer = 1;
        batteryTimer = 2;
        bladesTimer = 5;
        startBatteryEnergyColor = new Color(0, 0, 0, 1);
        endBatteryEnergyColor = new Color(0f, 0.61f, 1f, 1);
        bladesSpeed = 50f;
        liquidSpeed = 500f;

        isProcessingInput = false;

        // Started by name so StopCoroutine("ResetMixer") could target it; renaming the method
        // silently breaks every string-based start in this class.
        StartCoroutine("ResetMixer");
    }

    private void Update()
    {
        blades.transform.Rotate(Vector3.up, bladesSpeed * Time.deltaTime);
        liquid.transform.Rotate(Vector3.up, liquidSpeed * Time.deltaTime);
    }

    private IEnumerator DissolveInput()
    {
        yield return new WaitForSeconds(inputObjectDropTimer);
        LeanTween.moveLocalY(inputObjects, -1.4f, inputObjectDropTimer * 2).setEaseInSine();
    }

    private IEnumerator AddInput()
    {
        // Stops any earlier drop or dissolve on the input objects so the new drop starts from a
        // clean position.
        LeanTween.cancel(inputObjects);
        yield return new WaitForEndOfFrame();
        LeanTween.scale(inputObjects, Vector3.one, 0); //inputObject at scale 0.66 ouside of shredder
        LeanTween.moveLocalY(inputObjects, 0.16f, 0); // center the inputObject above the shredder
        LeanTween.scaleY(batteryEnergy, 0.01f, 0); // rest the battery
        LeanTween.moveLocalY(battery, 0.77f, 1).setEaseOutSine(); //exoose the battery above the machine

        inputObjects.SetActive(true);

        if (inputCount == 0)
        {
            LeanTween.moveLocalY(inputObjects, -0.5f, inputObjectDropTimer).setEaseOutBounce();
        }
        else
        {
            LeanTween.moveLocalY(inputObjects, -0.5f, inputObjectDropTimer).setEaseOutBack();
        }

        StartCoroutine("DissolveInput");

        // Ping-pong with one loop runs 50 to 700 and back, so the blades return to idle speed
        // after liquidUpTimer seconds in total.
        LeanTween.value(50f, 700f, liquidUpTimer / 2) //start the blades fast
            .setLoopPingPong(1)
            .setEaseInOutSine()
            .setOnUpdate((float obj) => { bladesSpeed = obj; }); // blades acceleration
        // Liquid spin grows 30% across a full mixer, e.g. with inputMax 3 the second fruit tweens
        // 600 to 650.
        LeanTween.value(500f * (1 + ((float) inputCount / inputMax * 0.3f)), 500f * (1 + ((float) (inputCount + 1) / inputMax * 0.3f)),
                liquidUpTimer / 1.8f)
            .setEaseInOutSine()
            .setOnUpdate((float obj) => { liquidSpeed = obj; }); //  liquid acceleration

        // Each fruit adds 1.15/inputMax of height and 0.3/inputMax of width, reaching 1.16 high
        // and 1.0 wide when full.
        float segmentScaleY = 1.15f / inputMax;
        float segmentScaleXZ = 0.7f + (inputCount * (0.3f / inputMax));

        // Clamped so repeated adds past the maximum keep the liquid at full size.
        if (inputCount < inputMax)
        {
            inputCount++;
        }

        segmentScaleXZ = 0.7f + (inputCount * (0.3f / inputMax));
        LeanTween.scale(liquid, new Vector3(segmentScaleXZ, ((segmentScaleY * inputCount) + 0.01f), segmentScaleXZ),
            liquidUpTimer).setEaseInOutSine(); //fill the mixer like in a cylindre

        yield return new WaitForSeconds(liquidUpTimer);

        inputObjects.SetActive(false);
        // Only the owner of a networked object may destroy it, so each client removes just its own
        // fruit.
        foreach (GrabObject grabObject in inputObjects.GetComponentsInChildren<GrabObject>())
        {
            if (grabObject.photonView.IsMine) PhotonNetwork.Destroy(grabObject.gameObject);
        }
    }

    private IEnumerator ProcessingInput()
    {
        isProcessingInput = true;
        // 40 loops of 0.2 s shake for about 8 s, shorter than the 10 s drain; the cancel below
        // also ends it if timings change.
        LeanTween.moveLocalZ(workstation, 0.005f, 0.2f).setEaseShake().setLoopCount(40); //shake body for extra movement feel
        LeanTween.rotateAroundLocal(workstation, Vector3.forward, 0.7f, 0.2f).setEaseShake().setLoopCount(40); //shake body for extra movement feel

        LeanTween.scaleY(batteryEnergy, 0.01f, 0); //rest battery
        LeanTween.color(batteryEnergy, startBatteryEnergyColor, 0); // charge only capsule face
        LeanTween.color(liquid, new Color(0f, 0.898f, 1f), 0.5f); // charge liquid
        LeanTween.scaleY(batteryEnergy, 1, liquidDownTimer); // charge only capsule face
        LeanTween.color(batteryEnergy, endBatteryEnergyColor, liquidDownTimer); // charge only capsule face

        LeanTween.scale(liquid, new Vector3(0.7f, 0.01f, 0.7f), liquidDownTimer).setEaseInOutSine(); //empty the mixer like in a cylindre but faster than fill

        yield return new WaitForSeconds(liquidDownTimer);
        LeanTween.cancel(workstation); // cancel all tweens on workstation so it stops shaking

        isProcessingInput = false;
    }

    private IEnumerator DeliverInput()
    {
        inputCount = 0;

        LeanTween.scale(inputObjects, Vector3.one, 0); //inputObject at scale 0.66 ouside of shredder
        LeanTween.moveLocalY(battery, 0.2f, 0); // put the battery back in

        inputObjects.SetActive(false);

        yield return new WaitForSeconds(0.3f);
        LeanTween.cancel(batteryEnergy); // cancel the battery motions so it doesnt glitch into the energy animation

        LeanTween.scaleY(batteryEnergy, 0.01f, 0); //rest battery
        LeanTween.moveLocalY(battery, 0.77f, 1).setEaseOutSine(); //expose the battery above the machine

        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Puts every visual back to the empty state; the end-of-frame wait lets the zero-duration
    /// tweens above apply before all tweens on this object are cancelled.
    /// </summary>
    private IEnumerator ResetMixer()
    {
        LeanTween.scale(inputObjects, Vector3.one, 0); //inputObject at scale 0.66 ouside of shredder
        inputObjects.SetActive(false);

        LeanTween.scaleY(batteryEnergy, 0.01f, 0); //reset battery

        yield return new WaitForEndOfFrame();
        LeanTween.cancel(gameObject); // cancel all tweens in the mixer prefab

        bladesSpeed = 50f;
        liquidSpeed = 500f;

        LeanTween.scale(liquid, new Vector3(0.7f, 0.01f, 0.7f), 0);

        inputCount = 0; //reset segment count so the next segment starts from the bottom
    }

    /// <summary>
    /// 0 reset, 1 add fruit (ignored once full), 2 process, 3 deliver; other values do nothing.
    /// </summary>
    public void Stages(int i)
    {
        switch (i)
        {
            case 0:
                StartCoroutine("ResetMixer");
                inputCount = 0;
                break;
            case 1:
                if (inputCount < inputMax)
                {
                    StartCoroutine("AddInput");
                }

                break;
            case 2:
                StartCoroutine("ProcessingInput");
                break;
            case 3:
                StartCoroutine("DeliverInput");
                break;
        }
    }
}
