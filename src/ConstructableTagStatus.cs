/// <summary>
/// Passed as the search radius of RoomManager.GetRoomThatContains: a built piece looks as far as
/// the default radius, so a cell on a wall still finds its room.
/// </summary>
public static class ConstructableTagStatus
{
    public const int Built = 2;
}
