using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the weekly challenge: the week's seed picks one positive and one negative Challenge from
/// Resources/Challenges, and each active challenge hooks itself into the delegates below through
/// its Execute. The game code calls a hook instead of its normal behaviour while one is set.
/// </summary>
public class ChallengeManager : Singleton<ChallengeManager>
{
    public delegate void StatUpdateHandler(PlayerStats stats, bool isFatigue, int value, bool setAbsolute, bool setPercentage = false);

    public bool isOn;
    public int challengeSeed;
    public List<Challenge> challenges = new List<Challenge>();

    public bool usingHolidayTextures;
    public AutoHolidayMaterial.HolidayDate holidayDate;

    public Action<Constructable> Deconstruct;
    public Action<PlayerStats, int, bool> Damage;
    public Action<List<ConstructableShopData>> Shop;
    public StatUpdateHandler StatUpdate;
    public Action<Spaceship> MoreShafts;
    public Action<PlayerCharacter> PlayerSpeed;
    public Action<MonoBehaviour, string, Vector3, Quaternion> ObjectMorph;
    public Action<Bucket> FillDirtyBucket;

    protected override void Awake()
    {
        base.Awake();
        DontDestroySingleton();
    }

    /// <summary>
    /// Picks this week's challenges and, when active, lets each of them hook in. Turning off
    /// unhooks them all.
    /// </summary>
    public void ActivateChallenges(bool active)
    {
        Deconstruct = null;
        Damage = null;
        Shop = null;
        StatUpdate = null;
        MoreShafts = null;
        PlayerSpeed = null;
        ObjectMorph = null;
        FillDirtyBucket = null;
        usingHolidayTextures = false;

        isOn = active;
        challengeSeed = WeeklySeed(DateTime.Now);
        challenges = PickChallenges(challengeSeed);

        if (!isOn)
        {
            return;
        }

        foreach (Challenge challenge in challenges)
        {
            challenge.randomGenerator = new System.Random(challengeSeed);
            if (challenge.useHolidayTextures)
            {
                usingHolidayTextures = true;
                holidayDate = challenge.HolidayDate;
            }
            challenge.Execute(this);
        }
    }

    public string GetWeeklyChallengeTitle()
    {
        List<string> titles = new List<string>();
        foreach (Challenge challenge in challenges)
        {
            titles.Add(Localization.Instance.Get(challenge.TitleLocalizationKey));
        }
        return string.Join(" + ", titles);
    }

    public string GetWeeklyChallengeText()
    {
        List<string> texts = new List<string>();
        foreach (Challenge challenge in challenges)
        {
            texts.Add(Localization.Instance.Get(challenge.DescriptionLocalizationKey));
        }
        return string.Join("\n", texts);
    }

    public bool HasActiveChallengeOfType(ChallengeType type)
    {
        return isOn && challenges.Exists(c => c.type == type);
    }

    public List<Challenge> GetAllActiveChallengesOfType(ChallengeType type)
    {
        if (!isOn)
        {
            return new List<Challenge>();
        }
        return challenges.FindAll(c => c.type == type);
    }

    /// <summary>
    /// Whole weeks since Monday 3 January 2000, so every day of a week gives the same seed.
    /// </summary>
    private static int WeeklySeed(DateTime now)
    {
        return (int)((now.Date - new DateTime(2000, 1, 3)).TotalDays / 7);
    }

    private static List<Challenge> PickChallenges(int seed)
    {
        List<Challenge> all = new List<Challenge>(Resources.LoadAll<Challenge>("Challenges"));
        // Sorted by name so the pick does not depend on load order.
        all.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

        System.Random random = new System.Random(seed);
        List<Challenge> picked = new List<Challenge>();
        List<Challenge> positives = all.FindAll(c => c.positive);
        List<Challenge> negatives = all.FindAll(c => !c.positive);
        if (positives.Count > 0)
        {
            picked.Add(positives[random.Next(positives.Count)]);
        }
        if (negatives.Count > 0)
        {
            picked.Add(negatives[random.Next(negatives.Count)]);
        }
        return picked;
    }
}
