/*
 * World size options whose values double at each step: 16, 32, 64, 128.
 */
using UnityEngine;

namespace Photon.Pun.Demo.Procedural
{
    public enum WorldSize
    {
        Tiny = 16,
        Small = 32,
        Medium = 64,
        Large = 128
    }
}
