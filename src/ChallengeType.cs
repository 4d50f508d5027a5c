/// <summary>
/// Eight challenge kinds, Deconstruct to FillDirtyBucket, with default sequential values.
/// </summary>
public enum ChallengeType { Deconstruct, Damage, Shop, StatUpdate, MoreShafts, PlayerSpeed, ObjectMorph, FillDirtyBucket }
