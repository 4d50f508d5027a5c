/*
 * Builds every NavMeshSurface on this object when it awakes.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavMeshAutoGenerator : MonoBehaviour
{
    private void Awake()
    {
        foreach (NavMeshSurface nms in GetComponents<NavMeshSurface>())
            nms.BuildNavMesh();
    }
}
