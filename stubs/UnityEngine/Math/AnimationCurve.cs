// Stand-in for UnityEngine.AnimationCurve: keys evaluated as cubic Hermite segments, clamped at the ends; not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                SortKeys();
            }
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            // Before the first key and after the last, this stub always clamps, which matches
            // Unity's default wrap mode; there is no preWrapMode or postWrapMode here to change
            // that.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[count - 1].time) return m_Keys[count - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1];
            Keyframe k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            // Stepped tangents hold the left value.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        void SortKeys()
        {
            // Stable by time.
            List<Keyframe> sorted = new List<Keyframe>(m_Keys);
            m_Keys.Clear();
            foreach (Keyframe k in sorted)
            {
                int at = m_Keys.Count;
                while (at > 0 && m_Keys[at - 1].time > k.time) at--;
                m_Keys.Insert(at, k);
            }
        }
    }
}
