/// <summary>
/// Passed as the search radius of RoomManager.GetRoomThatContains: Active looks as far as the
/// default radius, like the other callers.
/// </summary>
public static class IncludeRooms
{
    public const int Active = 2;
}
