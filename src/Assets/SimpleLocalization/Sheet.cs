/*
 * Serializable record pairing a sheet name with its numeric id.
 */
using System;
using UnityEngine.Networking;


namespace Assets.SimpleLocalization
{
    [Serializable]
    public struct Sheet
    {
        public string Name;
        public long Id;
    }
}
