/*
 * Cluster size options whose values carry the size itself (Small 4, Medium 16, Large 64), each
 * four times the last.
 */
using UnityEngine;

namespace Photon.Pun.Demo.Procedural
{
    public enum ClusterSize
    {
        Small = 4,
        Medium = 16,
        Large = 64
    }
}
