/// <summary>
/// Grid cell kinds, with Empty first so that it is the default value 0.
/// </summary>
public enum Tile{
    Empty,
    Floor,
    Wall,
	Door,
	Generator,
	Outlet,
}
