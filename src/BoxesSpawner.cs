/*
 * Spawns every workstation prefab over Photon near this object, one per frame, through a coroutine
 * that starts itself again until the list is used up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class BoxesSpawner : MonoBehaviour
{
    public List<GameObject> workstationPrefabs;

    int index = 0;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(UpdateRoutine());
    }

    IEnumerator UpdateRoutine()
    {
        yield return 1;

        // An empty list fails here on the first index.
        PhotonNetwork.Instantiate(workstationPrefabs[index].name, transform.position + Random.insideUnitSphere, transform.rotation);
        index++;
        if(index < workstationPrefabs.Count)
        {
            StartCoroutine(UpdateRoutine());
        }


    }
}
