/*
 * Empty component: it declares no members and does nothing beyond being present on an object.
 */
using UnityEngine;
using Photon.Pun;

public class DirtChecker : MonoBehaviour
{
}
