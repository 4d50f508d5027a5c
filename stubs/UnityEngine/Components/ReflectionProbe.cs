// Stand-in for UnityEngine.ReflectionProbe: keeps its settings; a render finishes at once; not the real engine.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public ReflectionProbeClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int resolution { get; set; }
        public Vector3 size { get; set; }

        private int renderId;

        public int RenderProbe(RenderTexture targetTexture = null)
        {
            return ++renderId;
        }

        /// <summary>
        /// Always true in this stub, whatever the id; Unity reports whether that render has
        /// finished.
        /// </summary>
        public bool IsFinishedRendering(int renderId)
        {
            return true;
        }
    }
}
