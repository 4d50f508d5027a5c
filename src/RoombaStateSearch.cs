/*
 * Search state that picks cleaning targets. It walks rooms breadth-first from the one holding the
 * roomba, crossing only open doors, and stops at the first room with dirt. That room's tiles,
 * nearest first and at most five, become cleaningPositions and Success fires. When no starting
 * room or no reachable dirt is found, it fires Failed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoombaStateSearch : StateMachineBehaviour
{
    private Roomba roomba;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        roomba = animator.GetComponent<Roomba>();

        if (roomba && !roomba.photonView.IsMine) { return; }

        Vector3 roombaPos = roomba.transform.position;
        // Null when no room contains the position, which fails the search at once.
        ShipRoom currentRoom = Singleton<RoomManager>.Instance.GetRoomThatContains(roombaPos, 2);
        List<ShipRoom> remainingRooms = new List<ShipRoom>() { currentRoom };
        List<ShipRoom> checkedRooms = new List<ShipRoom>();

        if (currentRoom == null)
        {
            animator.SetTrigger("Failed");
        }
        else
        {
            bool found = false;
            while (remainingRooms.Count > 0)
            {
                // Taking from the front makes remainingRooms a queue, so rooms are visited in
                // order of door hops, not distance.
                ShipRoom room = remainingRooms[0];
                checkedRooms.Add(room);
                remainingRooms.Remove(room);

                List<Vector3> dirtyTiles = room.DirtWorldPosition();

                if (dirtyTiles.Count > 0)
                {
                    // Sort
                    dirtyTiles.Sort((v1, v2) => Vector3.Distance(roombaPos, v1).CompareTo(Vector3.Distance(roombaPos, v2)));
                    // Limit to 5
                    if (dirtyTiles.Count > 5)
                    {
                        // For example, with 8 dirty tiles, RemoveRange(5, 3) keeps the five
                        // nearest.
                        dirtyTiles.RemoveRange(5, dirtyTiles.Count - 5);
                    }
                    // The list itself is handed to the roomba, and RoombaStateMove then consumes
                    // it.
                    roomba.cleaningPositions = dirtyTiles;
                    animator.SetTrigger("Success");
                    found = true;
                    break;
                }
                else
                {
                    foreach (var door in room.spaceshipDoors)
                    {
                        if (door.IsOpened)
                        {
                            foreach (var doorRoom in door.ConnectedRooms)
                            {
                                // Rooms already queued or checked are skipped, so each room is
                                // examined at most once, even with loops of doors.
                                if (!remainingRooms.Contains(doorRoom) && !checkedRooms.Contains(doorRoom))
                                {
                                    remainingRooms.Add(doorRoom);
                                }
                            }
                        }
                    }
                }
            }
            // Fires only when no reachable room has dirt.
            if (!found)
            {
                animator.SetTrigger("Failed");
            }
        }
    }
}
