// Stand-in for UnityEngine.Renderer and its mesh renderers: keep materials and flags, draw nothing; not the real engine.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public ShadowCastingMode shadowCastingMode
        {
            get { return m_CastShadows; }
            set { m_CastShadows = value; }
        }

        public bool receiveShadows
        {
            get { return m_ReceiveShadows; }
            set { m_ReceiveShadows = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] mats = Slots();
                mats[0] = value;
                m_Materials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // The first access gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                Material[] mats = Slots();
                mats[0] = OwnCopy(mats[0]);
                m_Materials = mats;
                return mats[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] mats = Slots();
                for (int i = 0; i < mats.Length; i++)
                    mats[i] = OwnCopy(mats[i]);
                m_Materials = mats;
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        // A fresh array each time, so a clone made by Instantiate never writes into the original's.
        private Material[] Slots()
        {
            if (m_Materials == null || m_Materials.Length == 0)
                return new Material[1];
            return (Material[])m_Materials.Clone();
        }

        private Material OwnCopy(Material shared)
        {
            if (shared != null && shared.instanceOwner == this)
                return shared;

            // A renderer without a material gets a blank one, so the scripts can still set properties.
            Material copy = shared != null ? new Material(shared) : new Material();
            copy.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
            copy.instanceOwner = this;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
