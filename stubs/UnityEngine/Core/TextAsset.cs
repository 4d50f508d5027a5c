// Stand-in for UnityEngine.TextAsset (engine core): the text of a .csv/.txt file in Resources.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            content = text ?? string.Empty;
        }

        public string text { get { return content; } }

        public override string ToString() { return content; }
    }
}
