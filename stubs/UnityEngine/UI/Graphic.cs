// Stand-in for UnityEngine.UI.Graphic / MaskableGraphic: keeps color and material, draws nothing; not the real engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        // A UI object always has a RectTransform; one made without it gets it here.
        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                if (rt == null)
                    rt = gameObject.AddComponent<RectTransform>();
                return rt;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
