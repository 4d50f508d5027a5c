/// <summary>
/// Five audio snapshot names, from MainMenu to Gameplay, with default values.
/// </summary>
public enum AudioSnapshot {MainMenu, Loading, GameOver, GameMenu, Gameplay}
