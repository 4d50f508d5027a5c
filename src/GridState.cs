/// <summary>
/// Grid cell states with fixed values: Empty 0, Outlet 1, Occupied 2.
/// </summary>
public enum GridState {Empty = 0, Outlet = 1, Occupied = 2}
