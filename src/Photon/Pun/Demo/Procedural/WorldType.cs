/*
 * World kinds carrying numeric values that double: Flat 4, Standard 8, Mountain 16.
 */
using UnityEngine;

namespace Photon.Pun.Demo.Procedural
{
    public enum WorldType
    {
        Flat = 4,
        Standard = 8,
        Mountain = 16
    }
}
