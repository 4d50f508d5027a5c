/// <summary>
/// Four directions with explicit values, in order Up 0, Right 1, Down 2, Left 3.
/// </summary>
public enum Direction {Up = 0, Right = 1, Down = 2, Left = 3}
