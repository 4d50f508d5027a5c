/// <summary>
/// Kinds of statistic tracked as counts or times, such as aliens killed, steps walked and time
/// rested.
/// </summary>
public enum StatType{
    AliensKilled,
    AmountCleaned,
    WorkstationsConstructed,
    ItemsMade,
    StepsWalked,
    DashesUsed,
    ItemsUsed,
    ItemsGrabbed,
    AliensTrashed,
    TimeRested,
    TimeCleaned,
    TimesFainted,
    WorkstationsDeconstructed,
}
