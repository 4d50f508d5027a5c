/*
 * Three constraint modes for a Bezier control point: free, aligned or mirrored.
 */
using UnityEngine;

namespace Photon.Pun.Demo.SlotRacer.Utils
{
    public enum BezierControlPointMode
    {
        Free,
        Aligned,
        Mirrored
    }
}
