/*
 * Lets a character ride a bike module that pays credits on a timer at a cost in fatigue and
 * hunger. Starting disables navigation, spawns a boost effect when a bookshelf shares the room and
 * runs the start routine through PlayAnimation, which sets the riding animations, sound and tick
 * timer. Each tick changes the owner's stats, spawns coins, plays a cash sound and flags
 * FixedUpdate to raise a floating number. That number flies to the credits label before
 * RewardCurrency adds the credits. Finishing or cancelling stops the loop sound and releases the
 * rider through the end routine.
 */
using SelvoVik.OutOfSpace.UI;
using FMODUnity;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class ModuleBike : Module
{
    [Title("BIKE")]

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string sitSFX;

    [FoldoutGroup("Audio", 1), SerializeField, EventRef]
    string getUpSFX;

    private float currentRecoveryTimer;

    private NavMeshAgent agent;

    private float soundsCount;
    private float soundsCountLimit;

    private GameObject efficiencyFX;

    private int loopSound;

    private CurrencyUI currencyUI;

    private Coroutine animationRoutine;
    /// <summary>
    /// Set by a tick and cleared by the next FixedUpdate, which spawns one number showing
    /// numberToCreate; a second tick before then only overwrites the value.
    /// </summary>
    bool createNumberNextFixedUpdate;
    int numberToCreate;

    public override void OnInitialize()
    {
        currencyUI = FindObjectOfType<SelvoVik.OutOfSpace.UI.CurrencyUI>();
    }

    public override void OnStartProcessing()
    {
        isProcessing = true;
        blockPlayerInput = true;

        whoIsUsing.GetComponent<NavMeshAgent>().enabled = false;

        if (EffiencyImprovement() > 1 && efficiencyFX == null)
        {
            efficiencyFX = Instantiate(Resources.Load<GameObject>("FX_Passive_RestBoost_Player"), modelReference);
            efficiencyFX.transform.localPosition = Vector3.down;
            efficiencyFX.transform.localScale = Vector3.one;
            efficiencyFX.transform.rotation = Quaternion.identity;
        }

        PlayAnimation(WaitForStartAnimation());
    }

    public override void OnProcessing(float timer)
    {
        currentRecoveryTimer -= Time.deltaTime;
        if (currentRecoveryTimer <= 0 && whoIsUsing)
        {
            CheckForPlayerStamina();
            // The interval shrinks with the bookshelf multiplier while the payout stays the same;
            // e.g. a BikeTickRate of 3 and a multiplier of 1.5 pay every 2 seconds.
            currentRecoveryTimer = GameValues.Instance.BikeTickRate / EffiencyImprovement(); // seconds

            createNumberNextFixedUpdate = true;
            // Credits are not added here; they arrive after FixedUpdate spawns the number, its 1
            // second rise ends and RewardCurrency waits 0.2 seconds.
            numberToCreate = (int)GameValues.Instance.BikeCreditsTick;
  
            ShowCurrencyEffect();
            AudioManager.PlayOneShot("event:/02_UI/01_General_UI/cash", thisTransform.position);

            canFinish = true;
        }
    }

    public override void OnFinishProcessing(GrabObject input)
    {
        Debug.Log("finished a Bike");
        whoIsUsing.GetComponent<NavMeshAgent>().enabled = true;
        if (efficiencyFX != null)
        {
            Destroy(efficiencyFX);
        }
        PlayAnimation(WaitForEndAnimation());
    }

    public override void OnCancelProcessing(GrabObject input)
    {
        if (efficiencyFX != null)
        {
            Destroy(efficiencyFX);
        }
        Debug.Log("Cancelou a Bike");

        if (whoIsUsing != null)
        {
            PlayAnimation(WaitForEndAnimation());
        }
    }

    /// <summary>
    /// Stops only the pending start or end routine, not the reward that a payout number still owes.
    /// </summary>
    private void PlayAnimation(IEnumerator routine)
    {
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
        }
        // Both routines reach yield break on their first run, so StartCoroutine runs their whole
        // body before returning.
        animationRoutine = StartCoroutine(routine);
    }

    private IEnumerator WaitForStartAnimation()
    {
        Highlight(false, null);

        // Only the owner caches the agent here, so on other clients agent stays unset and the end
        // routine skips re-enabling it; OnFinishProcessing turns navigation back on itself.
        if (whoIsUsing.photonView.IsMine)
        {
            agent = whoIsUsing.GetComponent<NavMeshAgent>();
            agent.enabled = false;
        }
       
        whoIsUsing.charAnimator.SetBool("isBiking", true);
        animator.SetBool("isBiking", true);
        // A duration of 0 snaps the rider at once, keeping their own height and taking only x and
        // z from storeTransform.
        LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z), 0);
        LeanTween.rotate(whoIsUsing.gameObject, storeTransform.eulerAngles, 0.1f);
        // Uses the same formula as a tick, so the first payout waits one full interval.
        currentRecoveryTimer = GameValues.Instance.BikeTickRate / EffiencyImprovement();
        AudioManager.PlayOneShot(sitSFX, thisTransform.position);
        loopSound = AudioManager.PlayLoop("event:/06_Items/01_Shop_Items/03_Structural_Items/06_Bike/bike_loop", transform);
        yield break;
    }

    private IEnumerator WaitForEndAnimation()
    {
        isProcessing = true;
        blockPlayerInput = true;
        AudioManager.StopLoop(loopSound);
        if (agent != null)
        {
            agent.enabled = true;
        }
        whoIsUsing.charAnimator.SetBool("isBiking", false);
        animator.SetBool("isBiking", false);
        LeanTween.move(whoIsUsing.gameObject, new Vector3(storeTransform.position.x, whoIsUsing.transform.position.y, storeTransform.position.z), 0.1f);
        AudioManager.PlayOneShot(getUpSFX, thisTransform.position);
        blockPlayerInput = false;
        whoIsUsing.ModuleInReach(this, false);
        isProcessing = false;
        whoIsUsing = null;
        yield break;
    }

    protected override void Update()
    {
        // While paused, the bike's animator is off and base.Update is skipped for that frame.
        if (Singleton<LoopManager>.Instance.GamePaused)
        {
            animator.enabled = false;
            return;
        }
        else
        {
            animator.enabled = true;
        }

        base.Update();
    }

    private void CheckForPlayerStamina()
    {
        if (isProcessing && whoIsUsing != null && whoIsUsing != null)
        {
            PlayerStats playerStamina = whoIsUsing.GetComponent<PlayerStats>();
            if (playerStamina != null && playerStamina.photonView.IsMine && isProcessing)
            {
                UpdatePlayerStats(playerStamina);
            }
        }
    }

    private void UpdatePlayerStats(PlayerStats playerStamina)
    {
        // Tick values are applied with their stored sign and rounded; e.g. a BikeHungerTick of 2.5
        // becomes RoundToInt(2.5), which is 2.
        playerStamina.UpdateFatigue(Mathf.RoundToInt(GameValues.Instance.BikeFatigueTick), false, false);
        playerStamina.UpdateHunger(Mathf.RoundToInt(GameValues.Instance.BikeHungerTick), false);
    }

    private float EffiencyImprovement()
    {
        if (currentRoom != null)
        {
            if (currentRoom.constructablesInRoom.Exists(obj => obj is ModuleBookshelf))
            {
                return GameValues.Instance.bookshelfEffiencyMultiplier;
            }
        }

        return 1;
    }

    #region Currency
    protected void FixedUpdate()
    {
        if (createNumberNextFixedUpdate)
        {
            Vector3 srcScreenPosition = CameraManager.Instance.camera.WorldToScreenPoint(transform.position);
            ShowCurrencyNumber(numberToCreate, transform.position, srcScreenPosition);
            createNumberNextFixedUpdate = false;
        }
    }
    void ShowCurrencyEffect()
    {
        Instantiate(Resources.Load<GameObject>("FX_CoinSpawn"), thisTransform.position, thisTransform.rotation);
    }
    void ShowCurrencyNumber(int value, Vector3 worldPosition, Vector3 animatePos)
    {
        var currencyValue = Instantiate(currencyUI.labelFXPrefab, Vector3.zero, Quaternion.identity, currencyUI.transform.parent);
        currencyValue.rectTransform.anchorMin = Vector3.zero;
        currencyValue.rectTransform.anchorMax = Vector3.zero;
        currencyValue.color = value > 0 ? currencyUI.positiveColor : currencyUI.negativeColor;
        // The format shows 5 as +5, -5 as -5 and 0 as 0.
        currencyValue.text = value.ToString("+#;-#;0");

        const float duration = 1f;
        const float scale = 30f;

        //We calculate the position in the 3D world depending on the canvas reference resolution height.
        LeanTween.value(0, scale, duration).setEaseOutElastic().setOnUpdate((float floatValue) => {
            Vector3 pos = animatePos;
            var scaleFactor = currencyUI.transform.parent.GetComponent<Canvas>().scaleFactor;
            // Divides the screen point by the canvas scaleFactor and lifts it by a tenth of the
            // screen height; e.g. scaleFactor 2, point (400, 300) and a 1080-pixel screen give
            // (200, 258) plus the elastic value rising to 30.
            var offsetY = pos.y / scaleFactor + Screen.height * 0.1f;
            var offsetX = pos.x / scaleFactor;
            pos = new Vector2(offsetX, offsetY + floatValue);
            currencyValue.rectTransform.anchoredPosition = pos;
        }).setOnComplete(() => {
            CurrencyNumberToUI(currencyValue.gameObject, value);
        });
    }
    void CurrencyNumberToUI(GameObject go, int value)
    {
        var currencyLabel = currencyUI.playerCredits;

        // Over 0.4 seconds the number flies to the credits label, shrinks to nothing and spins;
        // the label punches toward 1.5 times its size after 0.3 seconds, and the number is
        // destroyed when that punch ends.
        LeanTween.move(go, currencyLabel.transform, 0.4f).setEaseInExpo();
        LeanTween.scale(go, Vector3.zero, 0.4f).setEaseInExpo();
        LeanTween.rotate(go, new Vector3(0, 0, 999), 0.4f).setEaseInExpo();

        // Resetting the scale first makes the punch target 1.5 rather than a multiple of a scale
        // left by an earlier punch.
        currencyLabel.transform.localScale = Vector3.one;
        LeanTween.scale(currencyLabel.gameObject, currencyLabel.transform.localScale * 1.5f, 1.0f).setEasePunch().setDelay(0.3f).setOnComplete(() =>
        {
            Destroy(go);
        });

        StartCoroutine(RewardCurrency(value));
    }
    IEnumerator RewardCurrency(int value)
    {
        // Credits land 0.2 seconds after the number starts flying, before it reaches the label.
        yield return new WaitForSeconds(0.2f);
        Singleton<LoopManager>.Instance.Credits += value;
    }
    #endregion
}
