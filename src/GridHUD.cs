/*
 * Colors a grid of tile renderers to show where the current constructable can be placed, and
 * reports the result through canBuild and the constructable's highlight color. UpdateHUD takes the
 * cells the constructable would occupy and checks each tile against its room, the construction
 * grid for the constructable's tier, dirt, fog of war and, when power is needed, nearby outlets.
 * Each call also clears and reassigns the constructable's powerOutlet, so constructable must be
 * set before UpdateHUD runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridHUD : MonoBehaviour
{
    public List<Renderer> tiles;
    public bool canBuild;

    public List<Color> gridBuildColors;
    public List<Color> gridNotBuildColors;

    public Character whoIsConstructing;

    [HideInInspector]
    public Constructable constructable;

    void Start()
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            // Multiplying white by zero sets all four components, alpha included, to zero, so
            // tiles show nothing until the first UpdateHUD.
            tiles[i].material.SetColor("_Color", Color.white * 0f);
        }
    }

    public void UpdateHUD(List<Cell> cellsToConstruct)
    {
        // canBuild starts true and is only lowered below, so an empty cellsToConstruct leaves it
        // true.
        canBuild = true;

		if (constructable.powerOutlet != null)
		{
            constructable.powerOutlet.tooltipBalloon.HideBalloon("NoEnergy");
        }

		// The outlet is chosen again from scratch on every call, taken from the first qualifying
		// footprint tile below.
		constructable.powerOutlet = null;

        for (int i = 0; i < tiles.Count; i++)
        {
            ShipRoom room = RoomManager.Instance.GetRoomThatContains(tiles[i].transform.position, IncludeRooms.Active);
            Cell cell = ConstructionGrid.WorldToGrid(tiles[i].transform.position);
            bool isConstructing = cellsToConstruct.Contains(cell);
            if (room != null)
            {
                GridState originalState = ConstructionGrid.Instance.GetGridState(constructable.constructionTier, cell);
                GridState outletState = ConstructionGrid.Instance.GetGridState(ModuleTier.Outlets, cell);
                // Since && binds tighter than ||, a cell counts as an outlet if its own tier marks
                // it Outlet, or if the outlet tier is Occupied there on a cell that is neither a
                // wall, a door nor the room's generator cell.
                bool isOutlet = originalState == GridState.Outlet || outletState == GridState.Occupied && !RoomManager.Instance.IsWallOrDoor(cell) && room.generatorCell != cell;
                bool isUnoccupied = originalState != GridState.Occupied;
                // Wall pieces skip the dirt check.
                bool isClean = constructable.constructionTier == ModuleTier.Wall || IsClean(tiles[i].transform.position);
                bool fogofWar = room.fogofWar.fogofWarActive;
                bool buildble = isClean && isUnoccupied && (!constructable.needPowerOutlet || isOutlet) && !fogofWar;
                // Outlets may only be placed next to an existing outlet-tier cell. The four
                // neighbours 2 units away along the forward and left axes are checked, and if none
                // is Outlet or Occupied without being a wall or door, the tile is not buildable.
                if (constructable.constructionTier == ModuleTier.Outlets)
                {
                    Cell cellA = ConstructionGrid.WorldToGrid(tiles[i].transform.position - Vector3.forward * 2f);
                    GridState outletStateA = ConstructionGrid.Instance.GetGridState(ModuleTier.Outlets, cellA);
                    bool isOutletA = (outletStateA == GridState.Outlet || outletStateA == GridState.Occupied) && !RoomManager.Instance.IsWallOrDoor(cellA);

                    Cell cellB = ConstructionGrid.WorldToGrid(tiles[i].transform.position + Vector3.forward * 2f);
                    GridState outletStateB = ConstructionGrid.Instance.GetGridState(ModuleTier.Outlets, cellB);
                    bool isOutletB = (outletStateB == GridState.Outlet || outletStateB == GridState.Occupied) && !RoomManager.Instance.IsWallOrDoor(cellB);

                    Cell cellC = ConstructionGrid.WorldToGrid(tiles[i].transform.position - Vector3.left * 2f);
                    GridState outletStateC = ConstructionGrid.Instance.GetGridState(ModuleTier.Outlets, cellC);
                    bool isOutletC = (outletStateC == GridState.Outlet || outletStateC == GridState.Occupied) && !RoomManager.Instance.IsWallOrDoor(cellC);

                    Cell cellD = ConstructionGrid.WorldToGrid(tiles[i].transform.position + Vector3.left * 2f);
                    GridState outletStateD = ConstructionGrid.Instance.GetGridState(ModuleTier.Outlets, cellD);
                    bool isOutletD = (outletStateD == GridState.Outlet || outletStateD == GridState.Occupied) && !RoomManager.Instance.IsWallOrDoor(cellD);

                    if (!isOutletA && !isOutletB && !isOutletC && !isOutletD)
                        buildble = false;
                }

                if (buildble)
                {
                    // Index 0 colors tiles inside the footprint and index 1 colors the surrounding
                    // tiles.
                    tiles[i].material.SetColor("_Color", gridBuildColors[isConstructing ? 0 : 1]);
                }
                else
                {
                    tiles[i].material.SetColor("_Color", gridNotBuildColors[isConstructing ? 0 : 1]);
                }

                if (isConstructing)
                {
                    // A single failing footprint tile makes the whole placement unbuildable.
                    canBuild = canBuild && buildble;
					if (room != null && constructable.needPowerOutlet && isOutlet && constructable.powerOutlet == null)
					{
						// Only the first footprint tile, in tile order, that is an outlet supplies
						// powerOutlet, because later tiles see it already set.
						constructable.powerOutlet = room.GetOutlet(cell);
                        constructable?.powerOutlet?.tooltipBalloon?.HideBalloon("NoEnergy");
                    }
                }
            }
            else if (isConstructing)
            {
                // A footprint tile outside any active room always blocks building, while
                // non-footprint tiles there use the third color.
                tiles[i].material.SetColor("_Color", gridNotBuildColors[0]);
                canBuild = false;
            }
            else
            {
                tiles[i].material.SetColor("_Color", gridNotBuildColors[2]);
            }
        }

        if (canBuild)
        {
            constructable.SetColor(GameValues.Instance.highlightColorConstruction);
        }
        else
        {
            constructable.SetColor(GameValues.Instance.highlightColorCannotConstruct);
        }
    }

    private bool IsClean(Vector3 position)
    {
        return !PaintDirtManager.Instance.IsDirty(position);
    }
}
