using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// While active, an object about to be spawned (any object when morphAll, else one named in
/// objectsToMorph) is spawned as another object from objectsToMorph instead, picked with the
/// challenge's seeded random.
/// </summary>
public class ChallengeObjectMorph : Challenge
{
    public bool morphAll;
    public List<GameObject> objectsToMorph = new List<GameObject>();

    public override ChallengeType type => ChallengeType.ObjectMorph;

    public override void Execute(object o)
    {
        // One handler for every ObjectMorph challenge, so that a spawn is morphed once.
        ChallengeManager.Instance.ObjectMorph -= MorphOnce;
        ChallengeManager.Instance.ObjectMorph += MorphOnce;
    }

    private static void MorphOnce(MonoBehaviour source, string prefabName, Vector3 position, Quaternion rotation)
    {
        foreach (ChallengeObjectMorph challenge in ChallengeManager.Instance.GetAllActiveChallengesOfType(ChallengeType.ObjectMorph))
        {
            if (challenge.Morph(prefabName, position, rotation))
            {
                return;
            }
        }
    }

    private bool Morph(string prefabName, Vector3 position, Quaternion rotation)
    {
        if (!morphAll && objectsToMorph.Find(go => go.name == prefabName) == null)
        {
            return false;
        }

        List<GameObject> others = objectsToMorph.FindAll(go => go != null && go.name != prefabName);
        string morphInto = others.Count > 0 ? others[randomGenerator.Next(others.Count)].name : prefabName;
        PhotonNetwork.InstantiateSceneObject(morphInto, position, rotation, 0);
        return true;
    }
}
