using UnityEngine;

/// <summary>
/// An object placed on the porch at the start of a match.
/// </summary>
[System.Serializable]
public class InstantiateObject
{
    public GameObject Object;
}
