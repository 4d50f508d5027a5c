/*
 * On Start, sorts the active child transforms of this object into regular spawn points (name
 * contains "Spawn") and one overrun point (name exactly "Overrun"). Both getters read what Start
 * collected, so they have nothing to return before it runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    private Transform overrunSpawn = null;
    private List<Transform> spawns = new List<Transform>();

    // Start is called before the first frame update
    void Start()
    {
        Transform[] temp = GetComponentsInChildren<Transform>(false);

        foreach (Transform t in temp)
        {
            if (t != gameObject.transform)
            {
                // Contains is tested first, so a child whose name holds both words counts as a
                // regular spawn. If several children are named "Overrun", the last one found wins.
                if (t.name.Contains("Spawn"))
                {
                    spawns.Add(t);
                }
                else if (t.name.Equals("Overrun"))
                {
                    overrunSpawn = t;
                }
            }
        }
    }

    // Returns list of regular spawn points
    public List<GameObject> GetSpawns()
    {
        // A new list is built on each call, so changing it leaves the stored spawns untouched.
        List<GameObject> temp = new List<GameObject>();
        foreach (Transform t in spawns)
        {
            temp.Add(t.gameObject);
        }
        return temp;
    }

    // Returns spawn point for overrun
    public GameObject GetOverrunSpawn() { return overrunSpawn.gameObject; }
}
