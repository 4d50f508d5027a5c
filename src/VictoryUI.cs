/// <summary>
/// Victory screen: shown for a won match and handled like the game-over screen, which it extends.
/// </summary>
public class VictoryUI : GameOverUI
{
}
