/// <summary>
/// Grabbable object whose only change is reporting a grab priority of 5.
/// </summary>
public class Battery : GrabObject
{
    public override int grabPriority => 5;
}
