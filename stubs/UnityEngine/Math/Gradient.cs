// Stand-in for UnityEngine.Gradient: colour and alpha keys over time 0..1, blended or fixed; not the real engine.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode;

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            // Any number of keys is kept here, while Unity's Gradient supports at most 8 colour
            // keys and 8 alpha keys.
            set { m_ColorKeys = SortedByTime(value, k => k.time); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = SortedByTime(value, k => k.time); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time);
                if (i <= 0) c = m_ColorKeys[0].color;
                else if (i >= n) c = m_ColorKeys[n - 1].color;
                else if (mode == GradientMode.Fixed) c = m_ColorKeys[i].color;
                else
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    c = Color.LerpUnclamped(k0.color, k1.color, Fraction(k0.time, k1.time, time));
                }
            }
            float a = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = Segment(m, k => m_AlphaKeys[k].time, time);
                if (i <= 0) a = m_AlphaKeys[0].alpha;
                else if (i >= m) a = m_AlphaKeys[m - 1].alpha;
                else if (mode == GradientMode.Fixed) a = m_AlphaKeys[i].alpha;
                else
                {
                    GradientAlphaKey k0 = m_AlphaKeys[i - 1];
                    GradientAlphaKey k1 = m_AlphaKeys[i];
                    a = Mathf.LerpUnclamped(k0.alpha, k1.alpha, Fraction(k0.time, k1.time, time));
                }
            }
            c.a = a;
            return c;
        }

        // Index of the first key at or after time (count when time is past the last key).
        static int Segment(int count, Func<int, float> timeOf, float time)
        {
            int i = 0;
            while (i < count && timeOf(i) < time) i++;
            return i;
        }

        static float Fraction(float t0, float t1, float time)
        {
            return t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
        }

        // Stable: keys at the same time keep their order.
        static T[] SortedByTime<T>(T[] keys, Func<T, float> time)
        {
            return keys == null ? new T[0] : keys.OrderBy(time).ToArray();
        }
    }
}
