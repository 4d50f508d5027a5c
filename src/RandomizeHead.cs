/*
 * On start, shows only the first entry in heads and hides the rest, logging an error for each
 * empty slot.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class RandomizeHead : MonoBehaviour
{
    public List<GameObject> heads;
    // Start is called before the first frame update
    private void Start()
    {
        // idx never changes, so index 0 is the head left visible.
        int idx = 0;
        for (int i = 0; i < heads.Count; i++)
        {
            if (heads[i] != null)
            {
                heads[i].SetActive(idx == i);
            }
            else
            {
                Debug.LogError("Head not set on PlayerCharacter", this);
            }
        }
    }
}
