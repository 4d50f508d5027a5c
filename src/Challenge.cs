/*
 * The abstract base for challenge assets holds localization keys, a positive flag, optional
 * holiday textures with a date shown only when those are on, and a non-serialized random
 * generator. Subclasses supply Execute and their ChallengeType.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;

public abstract class Challenge : ScriptableObject
{
    public string TitleLocalizationKey;
    public string DescriptionLocalizationKey;

    public bool positive = false;
    public bool useHolidayTextures = false;

    [ShowIf("useHolidayTextures", true)]
    public AutoHolidayMaterial.HolidayDate HolidayDate;
    
    [System.NonSerialized]
    public System.Random randomGenerator;
    public abstract void Execute(object o);
    public abstract ChallengeType type { get; }
}
