// Stand-in for UnityEngine.UI.ColorBlock: the tint colors of a Selectable, kept as set; not the real engine.
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }

        public Color pressedColor
        {
            get { return m_PressedColor; }
            set { m_PressedColor = value; }
        }

        public Color selectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public Color disabledColor
        {
            get { return m_DisabledColor; }
            set { m_DisabledColor = value; }
        }

        public float colorMultiplier
        {
            get { return m_ColorMultiplier; }
            set { m_ColorMultiplier = value; }
        }

        public float fadeDuration
        {
            get { return m_FadeDuration; }
            set { m_FadeDuration = value; }
        }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                // These are rounded. Unity builds its defaults from byte colours (245, 200 and 128
                // of 255), so its highlighted and pressed values are about 0.961 and 0.784 and its
                // disabled alpha about 0.502, and exact comparisons with Unity's defaults differ.
                var block = new ColorBlock();
                block.m_NormalColor = new Color(1f, 1f, 1f, 1f);
                block.m_HighlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
                block.m_SelectedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                block.m_DisabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
                block.m_ColorMultiplier = 1f;
                block.m_FadeDuration = 0.1f;
                return block;
            }
        }
    }
}
