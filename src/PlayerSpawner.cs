/*
 * Singleton holding player positions and shop and faucet transforms, which also ensures a
 * MultiplayerManager exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerSpawner : Singleton<PlayerSpawner>
{
    public List<PlayerInstantiate> playerInstantiatePos;
    public Transform shopPosition;
    public Transform faucetPosition;

    private new void Awake()
    {
        base.Awake();

        // After base setup, loads the "MultiplayerManager" resource only when none is found in the
        // scene.
        if (FindObjectOfType<MultiplayerManager>() == null)
        {
            Instantiate(Resources.Load("MultiplayerManager"));
        }
    }
}
