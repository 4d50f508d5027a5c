/*
 * An asset holding a version string and a build count, which GetVersion joins with "b"; for
 * example, "x" with count 7 gives "xb7".
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuildVersion", menuName = "ScriptableObjects/Create Build Version", order = 1)]
public class BuildVersion : ScriptableObject
{
    public string version;
    public int buildCount;

    public string GetVersion()
    {
        return version + "b" + buildCount;
    }
}
