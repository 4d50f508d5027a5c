using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that keeps track of which cells are occupied or not, with a bi-dimensional matrix .
/// </summary>
[DefaultExecutionOrder(-10)]
public class ConstructionGrid : Singleton<ConstructionGrid> {
    public Dictionary<ModuleTier, Dictionary<Cell, GridState>> matrix;

    /// <summary>
    /// Gets GridState at cell coordinate.
    /// </summary>
    /// <param name="cell">Cell coordiante.</param>
    public GridState GetGridState(ModuleTier tier, Cell cell) {
        if (matrix[tier].ContainsKey(cell))
            return matrix[tier][cell];
        // A cell outside the tier's map counts as Occupied, so nothing can be built off the room
        // floor.
        return GridState.Occupied;
    }

    /// <summary>
    /// Changes the GridState at a cell.
    /// </summary>
    /// <param name="cell">Cell coordinate.</param>
    /// <param name="state">GridState to change.</param>
    public void SetGridState(ModuleTier tier, Cell cell, GridState state) {
        // The indexer throws if the tier was not added by Initialize.
        matrix[tier][cell] = state;
    }

    /// <summary>
    /// Marks the GridState of a cell to Occupied.
    /// </summary>
    /// <param name="cell">Cell coordinate.</param>
    public void MarkAsOccupied(ModuleTier tier, Cell cell) {
        SetGridState(tier, cell, GridState.Occupied);
    }

    /// <summary>
    /// Marks the GridState of a cell to Empty.
    /// </summary>
    /// <param name="cell">Cell coordinate.</param>
    public void UnmarkAsOccupied(ModuleTier tier, Cell cell) {
        // A freed cell reverts to Outlet if its room marks it as one, and to Empty otherwise.
        var room = Singleton<RoomManager>.Instance.GetRoomThatContains(GridToWorld(cell), ConstructableTagStatus.Built);

        bool isOutlet = false;
        if (room != null) {
            isOutlet = room.outletsCells != null && room.outletsCells.Contains(cell);
        }

        SetGridState(tier, cell, isOutlet ? GridState.Outlet: GridState.Empty);
    }

    /// <summary>
    /// Parses and inicializes the grid, marking Outlets and NOT WALL Cells.
    /// </summary>
    public void Initialize() {
        // Each call rebuilds every tier from scratch. Add throws if two rooms share a floor cell.
        this.matrix = new Dictionary<ModuleTier, Dictionary<Cell, GridState>>();
        matrix.Add(ModuleTier.Bottom, new Dictionary<Cell, GridState>());
        matrix.Add(ModuleTier.Middle, new Dictionary<Cell, GridState>());
        matrix.Add(ModuleTier.Wall, new Dictionary<Cell, GridState>());
        matrix.Add(ModuleTier.Outlets, new Dictionary<Cell, GridState>());

        //Initializes bottom and middle tier.
        foreach (ShipRoom s in Singleton<RoomManager>.Instance.Rooms) {
            foreach (var floorCell in s.floorCells) {
                var isOutlet = s.outletsCells != null && s.outletsCells.Contains(floorCell);
                // A floor cell touching a wall cell in one of the four directions is the only kind
                // that gets a Wall-tier entry.
                var isWallCell = s.wallCells.Exists(obj => obj.x == floorCell.x - 1 && obj.y == floorCell.y ||
                                                        obj.x == floorCell.x && obj.y == floorCell.y - 1 ||
                                                        obj.x == floorCell.x && obj.y == floorCell.y + 1 ||
                                                        obj.x == floorCell.x + 1 && obj.y == floorCell.y);

            var isGeneratorCell = s.generatorCell == floorCell;

                matrix[ModuleTier.Bottom].Add(floorCell, GridState.Empty);

                if (isOutlet || isGeneratorCell) {
                    matrix[ModuleTier.Outlets].Add(floorCell, GridState.Occupied);
                } else {
                    matrix[ModuleTier.Outlets].Add(floorCell, GridState.Empty);

                }

                if (isGeneratorCell) {
                    matrix[ModuleTier.Middle].Add(floorCell, GridState.Occupied);
                } else if (isOutlet) {
                    matrix[ModuleTier.Middle].Add(floorCell, GridState.Outlet);
                } else {
                    matrix[ModuleTier.Middle].Add(floorCell, GridState.Empty);

                }

                if (isWallCell) {
                    matrix[ModuleTier.Wall].Add(floorCell, GridState.Empty);
                }
            }
        }
    }

    /// <summary>
    /// This is the world size of one cell; every grid and world conversion divides or multiplies by
    /// it.
    /// </summary>
    public static float cellsize = 2.4089f;

    /// <summary>
    /// Returns world position based on a coordinate in the grid.
    /// </summary>
    /// <param name="pos">Grid coordiantes.</param>
    public static Vector3 GridToWorld(Cell pos) {
        return new Vector3(pos.x * cellsize, 0, pos.y * cellsize);
    }

    /// <summary>
    /// Returns the cell coordinate based on a world position.
    /// </summary>
    /// <param name="pos">World position.</param>
    public static Cell WorldToGrid(Vector3 pos) {
        // The conversion rounds to the nearest cell and ignores the grid transform, for example x
        // = 3.7 gives 3.7 / 2.4089 ≈ 1.54, which rounds to 2. The values are truncated to short.
        return new Cell((short)Mathf.RoundToInt(pos.x / ConstructionGrid.cellsize),
                        (short)Mathf.RoundToInt(pos.z / ConstructionGrid.cellsize));
    }

    /// <summary>
    /// Snaps a world position into a closest grid position, based on the grid world position.
    /// </summary>
    /// <param name="pos">World position.</param>
    public static Vector3 SnapToGrid(Vector3 pos) {
        // Unlike WorldToGrid, this snaps relative to the grid object's position, and y is set to
        // the grid's height.
        Vector3 diffPos = pos - Singleton<ConstructionGrid>.Instance.transform.position;
        Vector3 roundedDiffPos = diffPos / cellsize;
        roundedDiffPos.x = Singleton<ConstructionGrid>.Instance.transform.position.x + Mathf.RoundToInt(roundedDiffPos.x) * cellsize;
        roundedDiffPos.y = Singleton<ConstructionGrid>.Instance.transform.position.y;
        roundedDiffPos.z = Singleton<ConstructionGrid>.Instance.transform.position.z + Mathf.RoundToInt(roundedDiffPos.z) * cellsize;

        return roundedDiffPos;
    }

    private void OnDrawGizmos() {
        Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 2);

        float distanceToCenter = cellsize / 2;
        Vector3 posUp1 = transform.position + new Vector3(distanceToCenter, 0, distanceToCenter * 3);
        Vector3 posUp3 = transform.position + new Vector3(distanceToCenter * 3, 0, distanceToCenter);
        Vector3 posDown3 = transform.position + new Vector3(distanceToCenter * 3, 0, -distanceToCenter);
        Vector3 posDown1 = transform.position + new Vector3(distanceToCenter, 0, -distanceToCenter * 3);

        Vector3 posBotLeft1 = transform.position + new Vector3(-distanceToCenter, 0, -distanceToCenter * 3);
        Vector3 posBotLeft3 = transform.position + new Vector3(-distanceToCenter * 3, 0, -distanceToCenter);
        Vector3 posTopLeft3 = transform.position + new Vector3(-distanceToCenter * 3, 0, distanceToCenter);
        Vector3 posTopLeft1 = transform.position + new Vector3(-distanceToCenter, 0, distanceToCenter * 3);


        Gizmos.DrawLine(posUp1, posDown1);
        Gizmos.DrawLine(posUp3, posTopLeft3);
        Gizmos.DrawLine(posDown3, posBotLeft3);
        Gizmos.DrawLine(posBotLeft1, posTopLeft1);
    }
}
