/*
 * Static entry point that hands string parsing to JSONNode.Parse and returns its node.
 */
using UnityEngine;

namespace SimpleJSON
{
    // support parsing from string
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
