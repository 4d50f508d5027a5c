/// <summary>
/// Three room states: disabled, emergency or safe, valued 0 to 2.
/// </summary>
public enum RoomStatus{
    Disabled,
    Emergency,
    Safe
}
