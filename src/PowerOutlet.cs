/*
 * Links an outlet to its room's energy core, found through a parent ShipRoom or else the room
 * containing its position, and copies the core's isOn into isPowered every frame. A tooltip
 * balloon is spawned under it, hidden, and turned each frame to face the camera.
 */
using UnityEngine;

public class PowerOutlet : MonoBehaviour
{
    public ModuleEnergyCore connectedEnergyCore;
    public bool isPowered;
    public Cell gridPos;
    public bool isBeingUsed;
    public GameObject mesh;
    [HideInInspector] public ModuleTooltipBalloon tooltipBalloon;

    void Start()
    {
        var room = GetComponentInParent<ShipRoom>();

        if (room == null)
            room = RoomManager.Instance.GetRoomThatContains(transform.position);

        connectedEnergyCore = room.roomCore;

        tooltipBalloon = (Instantiate(Resources.Load("TooltipBalloonHUD"), transform) as GameObject).GetComponent<ModuleTooltipBalloon>();
        tooltipBalloon.transform.localPosition = Vector3.zero;
        tooltipBalloon.canvas.SetActive(false);
    }
    
    void Update()
    {
        if (connectedEnergyCore != null)
        {
            isPowered = connectedEnergyCore.isOn;
        }
        else
        {
            // Retries the room lookup every frame until a core is found.
            var room = GetComponentInParent<ShipRoom>();
            if (room == null)
                room = RoomManager.Instance.GetRoomThatContains(transform.position);
            connectedEnergyCore = room.roomCore;
        }

        // The outlet mesh is hidden while isBeingUsed is set.
        mesh.SetActive(!isBeingUsed);
        
        if(tooltipBalloon)
            tooltipBalloon.transform.rotation = Quaternion.LookRotation(CameraManager.Instance.virtualCamera.transform.forward, Vector3.up);
    }
}
