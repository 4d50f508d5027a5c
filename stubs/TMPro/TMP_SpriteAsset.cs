// Stand-in for TextMeshPro (TMPro.TMP_SpriteAsset): a sprite asset reference known by its name; not the real library.
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
    }
}
