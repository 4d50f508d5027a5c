/*
 * On construction, marks every dirt-grid cell under the rug as blocked in the current room and
 * applies dirt to each one with the flag set.
 */
using UnityEngine;

public class ModuleRug : Constructable
{
    public Transform minPos;
    public Transform maxPos;

    public override void OnConstruct()
    {
        base.OnConstruct();
        float minX = Mathf.Min(minPos.position.x, maxPos.position.x);
        // One extra cellSize on the upper bounds makes sure the cell holding the far corner is
        // covered, e.g. x from 0 to 2 with cellSize 1 visits 0, 1, 2 and 3.
        float maxX = Mathf.Max(minPos.position.x, maxPos.position.x) + PaintDirtManager.cellSize;

        float minZ = Mathf.Min(minPos.position.z, maxPos.position.z);
        float maxZ = Mathf.Max(minPos.position.z, maxPos.position.z) + PaintDirtManager.cellSize;

        for (float x = minX; x <= maxX; x += PaintDirtManager.cellSize)
        {
            for (float z = minZ; z <= maxZ; z += PaintDirtManager.cellSize)
            {
                Cell c = PaintDirtManager.Instance.WorldToDirtGridPos(new Vector3(x, 0, z));
                currentRoom.blockedDirtCells.Add(c);
                currentRoom.ApplyDirt(c, true);
            }
        }
    }
}
