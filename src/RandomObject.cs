using UnityEngine;

/// <summary>
/// Marks a shop entry that delivers a random item of its category.
/// </summary>
public class RandomObject : MonoBehaviour
{
}
