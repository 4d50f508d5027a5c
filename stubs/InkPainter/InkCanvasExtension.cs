// Stand-in for InkPainter (Es.InkPainter): the GameObject extension that adds a canvas; not the real library.
using UnityEngine;

namespace Es.InkPainter
{
    public static class InkCanvasExtension
    {
        public static InkCanvas AddInkCanvas(this GameObject gameObject, InkCanvas.PaintSet paintData)
        {
            InkCanvas canvas = gameObject.AddComponent<InkCanvas>();
            canvas.AddPaintSet(paintData);
            return canvas;
        }
    }
}
