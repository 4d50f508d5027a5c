// Stand-in for HighlightingSystem (Highlighter): keeps the outline state asked for, draws nothing; not the real library.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public Color constantColor = Color.cyan;

        private bool constantly;
        private Color hoverColor;
        private int hoverFrame = -1;

        // Highlights with the color for the current frame only.
        public void Hover(Color color)
        {
            hoverColor = color;
            hoverFrame = Time.frameCount;
        }

        public void ConstantOn()
        {
            constantly = true;
        }

        public void ConstantOff()
        {
            constantly = false;
        }
    }
}
