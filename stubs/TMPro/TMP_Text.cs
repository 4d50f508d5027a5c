// Stand-in for TextMeshPro (TMPro.TMP_Text): a UI text component that keeps what is set on it; not the real library.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        // The alpha of the text's vertex color.
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }
}
