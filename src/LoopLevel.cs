/// <summary>
/// Named by SpawnManager's using static; holds nothing it uses.
/// </summary>
public static class LoopLevel
{
}
