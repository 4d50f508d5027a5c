/// <summary>
/// Module tiers with fixed values, from Middle at 0 to Outlets at 3.
/// </summary>
public enum ModuleTier {Middle = 0, Bottom = 1, Wall = 2, Outlets = 3}
