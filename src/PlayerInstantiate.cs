/*
 * Empty component; PlayerSpawner keeps a list of its instances.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInstantiate : MonoBehaviour
{
}
