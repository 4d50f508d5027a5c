// Stand-in for the Steamworks.NET SteamManager component: Steam is not running here, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get { return false; }
    }
}
