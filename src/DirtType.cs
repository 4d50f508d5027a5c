/// <summary>
/// Six dirt kinds, Broom through GooBlue, with default values from 0.
/// </summary>
public enum DirtType {Broom, Alien, Grenade, Roomba, Water, GooBlue}
