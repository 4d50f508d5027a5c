/*
 * Tracks a networked player's hunger, fatigue and dirtiness, and turns them into UI balloons,
 * movement speed, sounds, tension changes, and forced sleep, pass-out or death. Only the owning
 * client advances the stats in Update. A repeating timer raises hunger and fatigue at random, and
 * standing on painted goo adds dirtiness after a short confirmation delay and outside a hit
 * cooldown. UpdateHunger, UpdateFatigue and UpdateDirt clamp the new value, classify its fraction
 * of the maximum against GameValues thresholds into a StatLevel, run that level's side effects,
 * and then raise their change event. Hunger, fatigue, their balloon timers and their statuses
 * reach other clients through OnPhotonSerializeView, which replays them through the same update
 * methods; dirtiness is not streamed and has RPC entry points instead.
 */
using System;
using Es.InkPainter;
using FMODUnity;
using Photon.Pun;
using Rewired;
using Rewired.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class PlayerStats : MonoBehaviourPun, IPunObservable
{
    /// <summary>
    /// Raw points, clamped between 0 and HungerMax, GetMaxFatigue or DirtinessMax; every status
    /// decision uses the fraction of the maximum, not these raw numbers.
    /// </summary>
    public int currentHunger;
    public int currentFatigue;

    public int currentDirtiness;

    /// <summary>
    /// currentUpdateTimer counts down to the next random hunger and fatigue tick. currentDirtTimer
    /// is the cooldown after a dirt hit: while it is above 0, goo does no damage and CanGetHit
    /// returns false.
    /// </summary>
    private float currentUpdateTimer;
    private float currentDirtTimer;
    /// <summary>
    /// Reset and recomputed by IsFloorDirty and IsBroomCleaningDirt on each call, and exposed
    /// through the two read-only properties.
    /// </summary>
    private bool isOverDirt;
    private bool isCleaningDirt;

    [SerializeField] private Renderer rendererToAnimateHit;
    [SerializeField] private Transform playerIdTransform;
    [SerializeField] private GooDirtyManager dirtyManager;
    /// <summary>
    /// Seconds each balloon stays visible. The owner clamps them to 0..2 every frame, so a larger
    /// added duration is cut to 2 and the -10 from the Hide methods lands at 0.
    /// </summary>
    private float hungerUITimer;
    private float fatigueUITimer;

    [SerializeField] private Color lowColor, highColor, criticalColor;
    [SerializeField] private Image hungerUI, fatigueUI;
    [SerializeField] public CanvasGroup hungerCanvasGroup, fatigueCanvasGroup;

    private Character player;
    private Transform playerTransform;
    /// <summary>
    /// Base speed captured in Start. Fatigue levels scale from it, and the Low level restores
    /// exactly this value.
    /// </summary>
    public float originalMoveSpeed;
    /// <summary>
    /// Handles of coroutines started on the Character; Clean needs sleepCoroutine to stop a forced
    /// sleep.
    /// </summary>
    private Coroutine sleepCoroutine;
    private Coroutine hungerCoroutine;
    private bool canPaintFloor;

    //UI Stuffs
    private enum StatLevel
    {
        /// <summary>
        /// Order matters: Update casts levels to int and lets a balloon hide only below Critical,
        /// so Low &lt; High &lt; Critical &lt; Full must stay in this order.
        /// </summary>
        Low,
        High,
        Critical,
        Full
    }

    private StatLevel hungerStatus = StatLevel.Low;
    private StatLevel fatigueStatus = StatLevel.Low;
    private StatLevel dirtinessStatus = StatLevel.Low;
    private PlayerFeedback playerFeedback;

    [FoldoutGroup("Audio", 1)] [SerializeField] [EventRef] private string dirtHitSFX;
    /// <summary>
    /// Id returned by AudioManager.PlayLoop. UpdateDirt stops it first on every call and restarts
    /// it only for Low-or-above dirt, so only the latest loop id is held.
    /// </summary>
    private int dirtyLoopSFXId;

    public bool IsSteppingOnGoo => isOverDirt;
    public bool IsCleaningGoo => isCleaningDirt;

    /// <summary>
    /// Raised after each change with (current value, maximum).
    /// </summary>
    public UnityAction<int, int> OnHungerUpdate;
    public UnityAction<int, int> OnFatigueUpdate;
    public UnityAction<int, int> OnDirtinessUpdate;

    /// <summary>
    /// Hides and shows the hunger and fatigue UI
    /// </summary>
    public static bool HideBalloons = false;

    /// <summary>
    /// Resets all stats to zero and hides both balloons. originalMoveSpeed must be read here,
    /// before any UpdateFatigue call changes player.moveSpeed. The stats timer starts full, so the
    /// first tick comes StatsUpdateTimer seconds in.
    /// </summary>
    private void Start()
    {
        player = GetComponent<Character>();
        playerTransform = GetComponent<Transform>();
        dirtyManager = GetComponentInChildren<GooDirtyManager>();
        playerFeedback = GetComponent<PlayerFeedback>();

        hungerCanvasGroup.alpha = 0;
        fatigueCanvasGroup.alpha = 0;

        currentHunger = 0;
        currentFatigue = 0;
        currentDirtiness = 0;

        canPaintFloor = false;
        hungerStatus = StatLevel.Low;
        fatigueStatus = StatLevel.Low;
        originalMoveSpeed = player.moveSpeed;

        currentUpdateTimer = GameValues.Instance.StatsUpdateTimer;
        currentDirtTimer = 0;
        isOverDirt = false;

        if (rendererToAnimateHit)
        {
            // Turns on the _Hit shader keyword whose float AnimateHit later changes.
            rendererToAnimateHit.material.EnableKeyword("_Hit");
        }
    }

    /// <summary>
    /// Registers with Photon's callback list only while enabled.
    /// </summary>
    private void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
    private void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

    /// <summary>
    /// Audio step counters. A sound plays when the stat's fraction, rounded up to tenths, equals
    /// the counter, and the counter then rises by one. Starting at 4, the first cue comes at a
    /// fraction in (0.3, 0.4]; for example, 0.35 gives ceil(3.5) = 4.
    /// </summary>
    private int hungerAudioSteps = 4;
    private int tiredAudioSteps = 4;

    /// <summary>
    /// Goo damage delay: 0 means idle, positive means counting down, and negative means the delay
    /// has run out.
    /// </summary>
    float damageConfirmationTimer;

    private void Update()
    {
        // A paused game freezes stats and balloon visibility; only the player id label below still
        // updates.
        if (!LoopManager.Instance.GamePaused)
        {
            // Only the owner simulates stats; other clients receive them through
            // OnPhotonSerializeView.
            if (photonView.IsMine)
            {
                bool wasOverDirt = isOverDirt;
                IsFloorDirty();

                // Trace: the first frame on goo with the cooldown over sets the delay to 0.2.
                // Later frames subtract deltaTime, and once the delay drops below 0 the damage
                // branch runs, so damage lands about 0.2 s after stepping in. Leaving the goo or
                // an active cooldown resets the delay to 0.
                if (isOverDirt && currentDirtTimer <= 0)
                {
                    if (damageConfirmationTimer == 0)
                    {
                        damageConfirmationTimer += 0.2f;
                    }   
                    else if(damageConfirmationTimer > 0)
                    {
                        damageConfirmationTimer -= Time.deltaTime;
                    }  
                    else
                    {
                        damageConfirmationTimer = 0;
                        // Adds dirt, which through UpdateDirt starts the cooldown. It then asks
                        // all clients, via the server, to paint Roomba dirt at the player's
                        // position, and plays the damage sound.
                        UpdateDirt((int)GameValues.Instance.DirtinessIncreasePerCheck);
                        PaintDirtManager.Instance.photonView.RPC("DirtFloor", RpcTarget.AllViaServer, DirtType.Roomba, gameObject.transform.position);
                        AudioManager.PlayOneShot("event:/04_Player/player_damage", transform.position);
                    }
                }
                else
                {
                    damageConfirmationTimer = 0;
                }

                currentDirtTimer -= Time.deltaTime;
                currentUpdateTimer -= Time.deltaTime;

                if (currentUpdateTimer <= 0)
                {
                    // On each tick, a roll above 0.66 doubles hunger and a roll in 0.33–0.66
                    // doubles fatigue; the remaining third of ticks change nothing. The cast
                    // truncates the per-check value before doubling, so 2.7 becomes 2 and then 4.
                    float rand = Random.Range(0f, 1f);

                    if (rand > 0.66f)
                    {
                        UpdateHunger((int)GameValues.Instance.HungerIncreasePerCheck * 2);
                        UpdateFatigue((int)GameValues.Instance.FatigueIncreasePerCheck);
                    }
                    else if (rand > 0.33f)
                    {
                        UpdateHunger((int)GameValues.Instance.HungerIncreasePerCheck);
                        UpdateFatigue((int)GameValues.Instance.FatigueIncreasePerCheck * 2);
                    }

                    currentUpdateTimer = GameValues.Instance.StatsUpdateTimer;
                }

                // Balloon timers decay here, on the owner only; remote copies take the owner's
                // values from the stream.
                fatigueUITimer = Mathf.Clamp(fatigueUITimer - Time.deltaTime, 0, 2f);
                hungerUITimer = Mathf.Clamp(hungerUITimer - Time.deltaTime, 0, 2f);
            }

            // Runs on every client, so remote players' bars follow the streamed values.
            UpdateUIValues();

            // The fatigue balloon hides when its timer is out and the level is Low or High, while
            // passed out, or when HideBalloons is set; Critical and Full keep it up. Tweens start
            // only from an alpha of exactly 1 or 0, so a fade in progress is not restarted each
            // frame. Showing is instant (a 0 s tween).
            if ((fatigueUITimer <= 0 && (int)fatigueStatus < (int)StatLevel.Critical) || (player.isPassedOut || HideBalloons))
            {
                if (fatigueCanvasGroup.alpha == 1f)
                {
                    LeanTween.alphaCanvas(fatigueCanvasGroup,0f, 0.2f);
                }
            }
            else
            {
                if (fatigueCanvasGroup.alpha == 0f)
                {
                    LeanTween.alphaCanvas(fatigueCanvasGroup, 1f, 0f);
                }
            }

            // Same rule as fatigue, except that sleeping, not passing out, hides the hunger
            // balloon.
            if ((hungerUITimer <= 0 && (int)hungerStatus < (int)StatLevel.Critical) || (player.isSleeping || HideBalloons))
            {
                if (hungerCanvasGroup.alpha == 1f)
                {
                    LeanTween.alphaCanvas(hungerCanvasGroup, 0f, 0.2f);
                }
            }
            else
            {
                if (hungerCanvasGroup.alpha == 0f)
                {
                    LeanTween.alphaCanvas(hungerCanvasGroup, 1f, 0f);
                }
            }
        }
        
        if (playerIdTransform != null)
        {
            // Set to a fixed world rotation every frame, even when paused, so the id label keeps
            // its orientation whichever way the player faces.
            playerIdTransform.rotation = Quaternion.Euler(90, 45, 0);
        }
    }
    
    private void ShowCriticalItemsUI(bool show = true)
    {
        foreach (var go in LoopManager.Instance.criticalItems)
        {
        }
    }

    /// <summary>
    /// Showing adds time to both balloon timers, each blocked while sleeping or passed out
    /// respectively. Hiding subtracts 10 s, so both timers fall to 0 after the owner's next clamp.
    /// </summary>
    public void ShowUI(bool show)
    {
        if (show)
        {
            ShowHungerUI();
            ShowFatigueUI();
            ShowCriticalItemsUI();
        }
        else
        {
            HideFatigueUI();
            HideHungerUI();
        }
    }

    private void UpdateUIValues()
    {
        // Fill is the fraction of the maximum; fatigue divides by GetMaxFatigue, so bonus capacity
        // makes the same fatigue fill less of the bar.
        hungerUI.fillAmount = (float)currentHunger / GameValues.Instance.HungerMax;
        fatigueUI.fillAmount = currentFatigue / (float)GetMaxFatigue();
    }

    /// <summary>
    /// Adds to the timer rather than setting it, so repeated calls stack up to the 2 s clamp.
    /// </summary>
    private void ShowHungerUI(float duration = 2f)
    {
        if (!player.isSleeping)
        {
            hungerUITimer += duration;
        }
    }

    private void ShowFatigueUI(float duration = 2f)
    {
        if (!player.isPassedOut)
        {
            fatigueUITimer += duration;
        }
    }

    public void HideFatigueUI()
    {
        fatigueUITimer -= 10;
    }

    public void HideHungerUI()
    {
        hungerUITimer -= 10;
    }

    /// <summary>
    /// Adds hunger, or sets it when setAbsolute is true, within 0..HungerMax, then picks Full,
    /// Critical, High or Low by comparing the fraction of HungerMax with HungerCritical and
    /// HungerHigh. Entering a level through an increase adds increase tension, and entering High or
    /// Low through a decrease adds decrease tension. The bar colour tweens over 1 s. Example with
    /// HungerMax 100 and HungerHigh 0.5: 40 + 15 = 55 gives 0.55, which is High.
    /// </summary>
    public void UpdateHunger(int hunger, bool setAbsolute = false)
    {
        // On the owner, StatUpdate challenge listeners are told first (false marks hunger), and
        // the update then proceeds as usual.
        if (photonView.IsMine && ChallengeManager.Instance.StatUpdate != null &&
            ChallengeManager.Instance.StatUpdate.GetInvocationList().Length > 0)
        {
            ChallengeManager.Instance.StatUpdate(this, false, hunger, setAbsolute);
        }

        // A negative change, such as eating, adds 2 s to the hunger balloon.
        if (hunger < 0)
            hungerUITimer += 2;

        if (setAbsolute)
        {
            currentHunger = Mathf.Clamp(hunger, 0, (int)GameValues.Instance.HungerMax);
        }
        else
        {
            currentHunger = Mathf.Clamp(currentHunger + hunger, 0, (int)GameValues.Instance.HungerMax);
        }

        float currentPercentage = (float)currentHunger / GameValues.Instance.HungerMax;

        if (currentPercentage >= 1f)
        {
            HideHungerUI();

            hungerStatus = StatLevel.Full;

            if (hungerUI.color != criticalColor)
            {
                LeanTween.color(hungerUI.gameObject, criticalColor, 1f).setFromColor(hungerUI.color).setOnUpdateColor((color) =>
                {
                    hungerUI.color = color;
                });
            }

            // Started on the Character; skipped when the player is already passed out.
            if (player && !player.isPassedOut)
            {
                hungerCoroutine = player.StartCoroutine(player.HungerPassOut());
            }
        }
        else if (currentPercentage >= GameValues.Instance.HungerCritical && currentPercentage < 1f)
        {
            // Tension is added only on entering Critical through an increase; staying in Critical
            // adds none.
            if (hungerStatus != StatLevel.Critical && hunger > 0)
            {
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerHungerIncreaseTension);
            }

            ShowHungerUI();

            hungerStatus = StatLevel.Critical;

            if (hungerUI.color != criticalColor)
            {
                LeanTween.color(hungerUI.gameObject, criticalColor, 1f).setFromColor(hungerUI.color).setOnUpdateColor((color) =>
                {
                    hungerUI.color = color;
                });
            }
        }
        else if (currentPercentage >= GameValues.Instance.HungerHigh && currentPercentage < GameValues.Instance.HungerCritical)
        {
            if (hungerStatus != StatLevel.High && hunger > 0)
            {
                // This 5 s request is cut to 2 s by the owner's clamp in Update.
                ShowHungerUI(5);
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerHungerIncreaseTension);
            }
            else if (hungerStatus != StatLevel.High && hunger < 0)
            {
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerHungerDecreaseTension);
            }

            hungerStatus = StatLevel.High;

            if (hungerUI.color != highColor)
            {
                LeanTween.color(hungerUI.gameObject, highColor, 1f).setFromColor(hungerUI.color).setOnUpdateColor((color) =>
                {
                    hungerUI.color = color;
                });
            }
        }
        else
        {
            if (hungerStatus != StatLevel.Low && hunger < 0)
            {
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerHungerDecreaseTension);
            }

            hungerStatus = StatLevel.Low;

            if (hungerUI.color != lowColor)
            {
                LeanTween.color(hungerUI.gameObject, lowColor, 1f).setFromColor(hungerUI.color).setOnUpdateColor((color) =>
                {
                    hungerUI.color = color;
                });
            }
        }

        // Hunger sound step; see the audio counters above.
        if (hungerAudioSteps == Mathf.CeilToInt(currentPercentage * 10))
        {
            hungerAudioSteps++;
            AudioManager.PlayOneShot("event:/04_Player/player_hungry", transform.position);
        }

        OnHungerUpdate?.Invoke(currentHunger, (int)GameValues.Instance.HungerMax);
    }

    /// <summary>
    /// Follows UpdateHunger's flow against GetMaxFatigue, FatigueCritical and FatigueHigh, and also
    /// sets movement and broom animation speed per level. setPercentage treats fatigue as a percent
    /// of the maximum using integer division: with max 250 and fatigue 10, 250 / 100 = 2 and 2 × 10
    /// = +20. Full keeps the current speed and forces sleep if awake. Returns early when no
    /// Character is attached.
    /// </summary>
    public void UpdateFatigue(int fatigue, bool setAbsolute = false, bool setPercentage = false, bool ignoreAura = false)
    {
        if (!player) return;
        if (photonView.IsMine && ChallengeManager.Instance.StatUpdate != null &&
            ChallengeManager.Instance.StatUpdate.GetInvocationList().Length > 0)
        {
            // true marks a fatigue change for challenge listeners.
            ChallengeManager.Instance.StatUpdate(this, true, fatigue, setAbsolute, setPercentage);
        }

        if (setAbsolute)
        {
            currentFatigue = Mathf.Clamp(fatigue, 0, GetMaxFatigue());
        }
        else if (setPercentage)
        {
            currentFatigue = Mathf.Clamp(currentFatigue + GetMaxFatigue() / 100 * fatigue, 0, GetMaxFatigue());
        }
        else
        {
            currentFatigue = Mathf.Clamp(currentFatigue + fatigue, 0, GetMaxFatigue());
        }

        float currentPercentage = (float)currentFatigue / (float)GetMaxFatigue();

        // Resting or an absolute set shows the balloon for 2 s, unless fatigue is now at or below
        // 1%.
        if (fatigue < 0 || setAbsolute)
        {
            if (currentPercentage > 0.01f)
            {
                fatigueUITimer += 2;
            }
        }

        if (currentPercentage >= 1f)
        {
            fatigueStatus = StatLevel.Full;

            if (fatigueUI.color != criticalColor)
            {
                LeanTween.color(fatigueUI.gameObject, criticalColor, 1f).setFromColor(fatigueUI.color).setOnUpdateColor((color) =>
                {
                    fatigueUI.color = color;
                });
            }

            if (player != null & !player.isSleeping)
            {
                sleepCoroutine = player.StartCoroutine(player.ForceSleep());
            }

        }
        else if (currentPercentage >= (float)GameValues.Instance.FatigueCritical && currentPercentage < 1f)
        {
            if (fatigueStatus != StatLevel.Critical && fatigue > 0)
            {
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerFatigueIncreaseTension);
            }

            ShowFatigueUI();

            fatigueStatus = StatLevel.Critical;

            if (fatigueUI.color != criticalColor)
            {
                LeanTween.color(fatigueUI.gameObject, criticalColor, 1f).setFromColor(fatigueUI.color).setOnUpdateColor((color) =>
                {
                    fatigueUI.color = color;
                });
            }

            // Critical slows movement by SpeedOnCriticalFatigue and leaves the broom animation
            // speed as it was.
            player.moveSpeed = originalMoveSpeed * GameValues.Instance.SpeedOnCriticalFatigue;
        }
        else if (currentPercentage >= (float)GameValues.Instance.FatigueHigh && currentPercentage < (float)GameValues.Instance.FatigueCritical)
        {
            if (fatigueStatus != StatLevel.High && fatigue > 0)
            {
                ShowFatigueUI(3f);
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerFatigueIncreaseTension);
            }

            fatigueStatus = StatLevel.High;

            if (fatigueUI.color != highColor)
            {
                LeanTween.color(fatigueUI.gameObject, highColor, 1f).setFromColor(fatigueUI.color).setOnUpdateColor((color) =>
                {
                    fatigueUI.color = color;
                });
            }

            player.moveSpeed = originalMoveSpeed * GameValues.Instance.SpeedOnHighFatigue;
            player.charAnimator.SetFloat("broomSpeed", (float)GameValues.Instance.BroomSpeedFatigueHigh);
        }
        else
        {
            fatigueStatus = StatLevel.Low;

            if (fatigueUI.color != lowColor)
            {
                LeanTween.color(fatigueUI.gameObject, lowColor, 1f).setFromColor(fatigueUI.color).setOnUpdateColor((color) =>
                {
                    fatigueUI.color = color;
                });
            }

            // Low restores the base speed and the low broom speed.
            player.moveSpeed = originalMoveSpeed;
            player.charAnimator.SetFloat("broomSpeed", (float)GameValues.Instance.BroomSpeedFatigueLow);
        }

        // Fatigue sound step, with the same counter rule as hunger.
        if (tiredAudioSteps == Mathf.CeilToInt(currentPercentage * 10))
        {
            tiredAudioSteps++;
            AudioManager.PlayOneShot("event:/04_Player/player_tired", transform.position);
        }

        OnFatigueUpdate?.Invoke(currentFatigue, GetMaxFatigue());
    }

    /// <summary>
    /// Runs on every client through UpdateDirt's RPC. It plays PlayerFeedback's hit effect, moves
    /// the _Hit material value part of the way toward 0 by a factor of deltaTime × 2, and plays the
    /// configured hit sound at the player.
    /// </summary>
    [PunRPC]
    private void AnimateHit()
    {
        playerFeedback.Hit(2, 2);

        if (rendererToAnimateHit)
        {
            var currentHit = rendererToAnimateHit.material.GetFloat("_Hit");
            rendererToAnimateHit.material.SetFloat("_Hit",
                Mathf.Lerp(currentHit, 0, Time.deltaTime * 2));
            AudioManager.PlayOneShot(dirtHitSFX, playerTransform.position);
        }
    }

    /// <summary>
    /// A much lighter feedback call than AnimateHit's (0.2 instead of 2).
    /// </summary>
    public void ResetHitAnimation()
    {
        playerFeedback.Hit(0.2f, 0.2f);
    }

    /// <summary>
    /// True once the post-hit cooldown started by UpdateDirt has run out.
    /// </summary>
    public bool CanGetHit()
    {
        return currentDirtTimer <= 0;
    }

    /// <summary>
    /// Sets the raw value only: no clamp, status, sound or event.
    /// </summary>
    [PunRPC]
    public void SetCurrentDirtness(int dirtiness)
    {
        currentDirtiness = dirtiness;
    }

    /// <summary>
    /// When Damage has challenge listeners and the call isn't flagged fromChallenge, the change is
    /// handed to them and nothing else happens here. Otherwise dirt is clamped to 0..DirtinessMax,
    /// and a relative increase starts the hit cooldown, animates the hit on all clients, adds
    /// tension and rumbles the pad when the rumble preference (default 1) is on. Full kills the
    /// player by RPC. Critical, High and Low set goo visuals 3, 2 and 1 and restart the dirty loop.
    /// Below DirtinessLow, visuals clear and the loop stays stopped.
    /// </summary>
    [PunRPC]
    public void UpdateDirt(int dirtiness, bool setAbsolute = false, bool fromChallenge = false)
    {
        if (ChallengeManager.Instance.Damage != null && ChallengeManager.Instance.Damage.GetInvocationList().Length > 0 &&
            !fromChallenge)
        {
            ChallengeManager.Instance.Damage(this, dirtiness, setAbsolute);
            return;
        }

        // Stopped up front so each level branch can start a fresh loop without stacking.
        AudioManager.StopLoop(dirtyLoopSFXId);

        if (setAbsolute)
        {
            currentDirtiness = Mathf.Clamp(dirtiness, 0, (int)GameValues.Instance.DirtinessMax);
        }
        else
        {
            currentDirtiness = Mathf.Clamp(currentDirtiness + dirtiness, 0, (int)GameValues.Instance.DirtinessMax);

            if (dirtiness > 0)
            {
                currentDirtTimer = GameValues.Instance.DirtUpdateTimer;
                photonView.RPC("AnimateHit", RpcTarget.All);

                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerGetsDirtyTension);

                if((player as PlayerCharacter).rewiredPlayer != null 
                    && PlayerPrefs.GetInt("rumble", 1) > 0)
                    (player as PlayerCharacter).rewiredPlayer.SetVibration(0, 0.5f, 0.3f);
            }
            else if (currentDirtiness == 0)
            {
                // A zero or negative change that leaves dirt at exactly 0 adds cleaned tension.
                LoopManager.Instance.AddTensionLevel(GameValues.Instance.playerIsCleanedTension);
            }
        }

        var currentPercentage = (float)currentDirtiness / GameValues.Instance.DirtinessMax;

        if (currentPercentage >= 1f)
        {
            dirtinessStatus = StatLevel.Full;
            dirtyLoopSFXId = AudioManager.PlayLoop("event:/04_Player/player_dirty", playerTransform);

            if (player)
                player.photonView.RPC("PlayerDie", RpcTarget.All);
        }
        else if (currentPercentage >= GameValues.Instance.DirtinessCritical && currentPercentage < 1f)
        {
            dirtinessStatus = StatLevel.Critical;
            dirtyLoopSFXId = AudioManager.PlayLoop("event:/04_Player/player_dirty", playerTransform);
            dirtyManager.ChangeDirt(3);
        }
        else if (currentPercentage >= GameValues.Instance.DirtinessHigh && currentPercentage < GameValues.Instance.DirtinessCritical)
        {
            dirtinessStatus = StatLevel.High;
            dirtyLoopSFXId = AudioManager.PlayLoop("event:/04_Player/player_dirty", playerTransform);

            dirtyManager.ChangeDirt(2);
        }
        else if (currentPercentage >= GameValues.Instance.DirtinessLow && currentPercentage < GameValues.Instance.DirtinessHigh)
        {
            // Both this branch and the last one use StatLevel.Low; they differ only in visuals and
            // the loop sound.
            dirtinessStatus = StatLevel.Low;
            dirtyLoopSFXId = AudioManager.PlayLoop("event:/04_Player/player_dirty", playerTransform);

            dirtyManager.ChangeDirt(1);
        }
        else
        {
            dirtinessStatus = StatLevel.Low;
            canPaintFloor = false;

            dirtyManager.ChangeDirt(0);
        }

        OnDirtinessUpdate?.Invoke(currentDirtiness, (int)GameValues.Instance.DirtinessMax);
    }

    /// <summary>
    /// For example, with a maximum of 100, 90 + 15 gives false; zero or negative amounts pass
    /// whenever fatigue is within its clamp.
    /// </summary>
    public bool CanIncreaseFatigue(int amount)
    {
        return currentFatigue + amount <= GetMaxFatigue();
    }

    [PunRPC]
    public void CleanRPC(bool clean) => Clean(clean);
    /// <summary>
    /// Does nothing when clean is false. Otherwise it spawns water FX at the player and subtracts
    /// DirtinessMax, so dirt clamps to 0, unless a challenge takes the change. A forced sleep in
    /// progress is stopped, the player wakes, and fatigue drops by 50. The owner then clears
    /// quarantine on all clients.
    /// </summary>
    public void Clean(bool clean)
    {
        if (clean)
        {
            // Created at the origin, then moved onto the player.
            GameObject go = Instantiate(Resources.Load<GameObject>("FX_WaterHit"), Vector3.zero, Quaternion.identity);
            go.transform.position = transform.position;

            UpdateDirt(-(int)GameValues.Instance.DirtinessMax);

            if (sleepCoroutine != null && player.isSleeping)
            {
                player.StopCoroutine(sleepCoroutine);
                sleepCoroutine = null;
                player.StartCoroutine(player.WakeUp());

                UpdateFatigue(-50);
            }

            if (player.photonView.IsMine)
            {
                (player as PlayerCharacter).photonView.RPC("SetQuarantineMaterial", RpcTarget.AllViaServer, 0f);
                (player as PlayerCharacter).photonView.RPC("SetQuarantine", RpcTarget.AllViaServer, false);
            }
        }
    }

    /// <summary>
    /// Read fresh on each call, so bonus changes apply at once; for example, a bonus of 20 plus a
    /// FatigueMax of 100 gives 120.
    /// </summary>
    public int GetMaxFatigue()
    {
        return LoopManager.Instance.bonusMaxFatigue + (int)GameValues.Instance.FatigueMax;
    }

    /// <summary>
    /// Resets isOverDirt, then returns false in quarantine, when dead, or while this player runs a
    /// cleaner or couch module. Otherwise PaintDirtManager checks the position first. Only if that
    /// check passes is a ray cast from 1 unit above the player straight down, up to 10 units,
    /// against the containing room's canvas collider; the hit point is then tested on that room's
    /// ink canvas.
    /// </summary>
    private bool IsFloorDirty()
    {
        isOverDirt = false;

        if ((player as PlayerCharacter).InQuarantine) return false;

        if (player.dead ||
            ((player.moduleInReach is ModuleCleaner || player.moduleInReach is ModuleCouch) &&
             (player.moduleInReach.IsProcessing && player.moduleInReach.WhoIsUsing == player)))
            return false;

        if (PaintDirtManager.Instance.IsDirty(transform.position))
        {
            RaycastHit hit;
            Ray paintRay = new Ray(transform.position + Vector3.up, Vector3.down);
            ShipRoom room = RoomManager.Instance.GetRoomThatContains(transform.position);

            if (room.canvasCollider.Raycast(paintRay, out hit, 10f))
            {
                isOverDirt = room.inkCanvas.IsPainted(new Brush(null, 0, Color.white), hit.point);
            }
        }

        return isOverDirt;
    }

    /// <summary>
    /// Uses the same dead and module gates as IsFloorDirty, but skips the quarantine and
    /// PaintDirtManager checks. The ray starts one unit in front of the player, and a missing room
    /// gives false.
    /// </summary>
    public bool IsBroomCleaningDirt()
    {
        isCleaningDirt = false;

        if (player.dead ||
            ((player.moduleInReach is ModuleCleaner || player.moduleInReach is ModuleCouch) &&
             (player.moduleInReach.IsProcessing && player.moduleInReach.WhoIsUsing == player)))
            return false;

        RaycastHit hit;
        Ray paintRay = new Ray(transform.position + Vector3.up + transform.forward, Vector3.down);
        ShipRoom room = RoomManager.Instance.GetRoomThatContains(transform.position);

        if (room != null && room.canvasCollider.Raycast(paintRay, out hit, 10f))
        {
            isCleaningDirt = room.inkCanvas.IsPainted(new Brush(null, 0, Color.white), hit.point);
        }
        
        return isCleaningDirt;
    }

    //Serializes to other clients. This way all clients have up to date UI values for each player.
    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Writes and reads must stay in the same order: hunger, fatigue, fatigue timer and status,
        // hunger timer and status.
        if (stream.IsWriting)
        {
            stream.SendNext(currentHunger);
            stream.SendNext(currentFatigue);
            stream.SendNext(fatigueUITimer);
            stream.SendNext(fatigueStatus);
            stream.SendNext(hungerUITimer);
            stream.SendNext(hungerStatus);
        }
        else
        {
            // Values go through the update methods with setAbsolute, so remote bars, colours,
            // speeds, sounds and events follow. The statuses and timers are then overwritten with
            // the owner's values.
            UpdateHunger((int)stream.ReceiveNext(), true);
            UpdateFatigue((int)stream.ReceiveNext(), true);
            fatigueUITimer = (float)stream.ReceiveNext();
            fatigueStatus = (StatLevel)stream.ReceiveNext();
            hungerUITimer = (float)stream.ReceiveNext();
            hungerStatus = (StatLevel)stream.ReceiveNext();
        }
    }
}
