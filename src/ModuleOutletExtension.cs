/*
 * Lets players build an outlet extension that adds a power outlet with four wire stubs to a room.
 * OnConstruct registers the outlet with the first room returned by GetCurrentRoom, links the
 * outlet and all four wires to that room's core, and gives each wire the core's current on state.
 * ActivateWires is shared by preview and construction. It shows each wire only toward a
 * neighbouring cell that is occupied or has an outlet, and that is not a wall or door.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModuleOutletExtension : Constructable
{
    public PowerWire upWire;
    public PowerWire downWire;
    public PowerWire leftWire;
    public PowerWire rightWire;
    public PowerOutlet outlet;

    public override void OnConstruct()
    {
        // Uses the first entry of GetCurrentRoom, and registers the outlet and all four wires with
        // that room's core.
        ShipRoom room = GetCurrentRoom()[0];
        room.outlets.Add(outlet);
        outlet.isBeingUsed = false;
        outlet.gridPos = ConstructionGrid.WorldToGrid(transform.position);
        powerOutlet = outlet;
        outlet.connectedEnergyCore = room.roomCore;
        outlet.enabled = true;

        upWire.core = room.roomCore;
        downWire.core = room.roomCore;
        leftWire.core = room.roomCore;
        rightWire.core = room.roomCore;

        upWire.SetState(room.roomCore.isOn);
        downWire.SetState(room.roomCore.isOn);
        leftWire.SetState(room.roomCore.isOn);
        rightWire.SetState(room.roomCore.isOn);

        room.roomCore.powerWires.Add(upWire);
        room.roomCore.powerWires.Add(downWire);
        room.roomCore.powerWires.Add(leftWire);
        room.roomCore.powerWires.Add(rightWire);

        // Wire visibility is based on the grid cell of the final built position.
        ActivateWires(ConstructionGrid.WorldToGrid(transform.position));
    }
    public override void OnPreview(Cell gridCell)
    {

        outlet.gameObject.SetActive(true);
        // During preview the outlet is shown and the rotation is reset, so the wire directions
        // stay aligned with the world axes.
        transform.eulerAngles = Vector3.zero;
        ActivateWires(gridCell);
    }

    void ActivateWires(Cell gridCell)
    {
        Vector3 pos = ConstructionGrid.GridToWorld(gridCell);

        // On a wall or door cell, or where no room contains the position, every wire is hidden.
        if (Singleton<RoomManager>.Instance.IsWallOrDoor(gridCell) || Singleton<RoomManager>.Instance.GetRoomThatContains(pos, 2) == null)
        {
            upWire.gameObject.SetActive(false);
            downWire.gameObject.SetActive(false);
            leftWire.gameObject.SetActive(false);
            rightWire.gameObject.SetActive(false);
            return;
        }


        // Each neighbour is two world units away: up is +z, down is -z, left is -x, and right
        // (minus Vector3.left) is +x.
        Cell upCell = ConstructionGrid.WorldToGrid(pos + Vector3.forward * 2);

        var up = Singleton<ConstructionGrid>.Instance.GetGridState(constructionTier, upCell);
        bool hasUp =
            (up == GridState.Outlet || up == GridState.Occupied) && !Singleton<RoomManager>.Instance.IsWallOrDoor(upCell);
        upWire.gameObject.SetActive(hasUp);

        Cell downCell = ConstructionGrid.WorldToGrid(pos - Vector3.forward * 2);
        var down = Singleton<ConstructionGrid>.Instance.GetGridState(constructionTier, downCell);
        bool hasDown =
            (down == GridState.Outlet || down == GridState.Occupied) && !Singleton<RoomManager>.Instance.IsWallOrDoor(downCell);
        downWire.gameObject.SetActive(hasDown);

        Cell leftCell = ConstructionGrid.WorldToGrid(pos + Vector3.left * 2);
        var left = Singleton<ConstructionGrid>.Instance.GetGridState(constructionTier, leftCell);
        bool hasLeft =
            (left == GridState.Outlet || left == GridState.Occupied) && !Singleton<RoomManager>.Instance.IsWallOrDoor(leftCell);
        leftWire.gameObject.SetActive(hasLeft);

        Cell rightCell = ConstructionGrid.WorldToGrid(pos - Vector3.left * 2);
        var right = Singleton<ConstructionGrid>.Instance.GetGridState(constructionTier, rightCell);
        bool hasRight =
            (right == GridState.Outlet || right == GridState.Occupied) && !Singleton<RoomManager>.Instance.IsWallOrDoor(rightCell);
        rightWire.gameObject.SetActive(hasRight);
    }
}
