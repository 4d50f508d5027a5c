// Stand-in for the Steamworks.NET SteamManager component: initialized while the local Steam client
// (Steamworks.LocalSteam) runs; by default Steam is not running here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get { return Steamworks.LocalSteam.Running; }
    }
}
