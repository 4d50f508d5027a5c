using UnityEngine;

/// <summary>
/// Used to keep track of where wires should spawn
/// </summary>
public class WirePosition
{
    public Vector2 from;
    public Vector2 to;

    /// <summary>
    /// Start and end points of one wire run, in map coordinates.
    /// </summary>
    public WirePosition(Vector2 from, Vector2 to)
    {
        this.from = from;
        this.to = to;
    }
}
