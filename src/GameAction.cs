/// <summary>
/// Rewired action ids used by name; the values match RewiredConsts.Action.
/// </summary>
public enum GameAction
{
    START = 7
}
