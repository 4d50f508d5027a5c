// Stand-in for InkPainter (Es.InkPainter.Brush): the brush settings a paint call uses; not the real library.
using System;
using UnityEngine;

namespace Es.InkPainter
{
    [Serializable]
    public class Brush
    {
        [SerializeField] private Texture brushTexture;
        [SerializeField] private float scale = 0.1f;
        [SerializeField] private float rotateAngle;
        [SerializeField] private Color color = Color.white;

        public Brush(Texture brushTex, float scale, Color color)
        {
            BrushTexture = brushTex;
            Scale = scale;
            Color = color;
        }

        public Texture BrushTexture
        {
            get { return brushTexture; }
            set { brushTexture = value; }
        }

        // Size of the brush as a fraction of the canvas texture (UV space), 0 to 1.
        public float Scale
        {
            get { return Mathf.Clamp01(scale); }
            set { scale = Mathf.Clamp01(value); }
        }

        public float RotateAngle
        {
            get { return rotateAngle; }
            set { rotateAngle = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
