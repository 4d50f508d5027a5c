// Stand-in for TextMeshPro (TMPro.TMP_FontAsset): a font asset reference, no glyph data; not the real library.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
