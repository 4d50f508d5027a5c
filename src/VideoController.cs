using UnityEngine;

/// <summary>
/// The start screen's video player, referenced by StartScreenManager.
/// </summary>
public class VideoController : MonoBehaviour
{
}
