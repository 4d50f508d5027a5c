// Stand-in for InkPainter (Es.InkPainter.InkCanvas): paint is kept as a coarse texel map instead of render textures; not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Es.InkPainter
{
    public class InkCanvas : MonoBehaviour
    {
        [Serializable]
        public class PaintSet
        {
            public string mainTextureName = "_MainTex";
            public string normalTextureName = "_BumpMap";
            public string heightTextureName = "_ParallaxMap";
            public bool useMainPaint = true;
            public bool useNormalPaint;
            public bool useHeightPaint;

            public PaintSet(string mainTextureName, string normalTextureName, string heightTextureName, bool useMainPaint, bool useNormalPaint, bool useHeightPaint)
            {
                this.mainTextureName = mainTextureName;
                this.normalTextureName = normalTextureName;
                this.heightTextureName = heightTextureName;
                this.useMainPaint = useMainPaint;
                this.useNormalPaint = useNormalPaint;
                this.useHeightPaint = useHeightPaint;
            }
        }

        // Texels per UV unit of the kept paint map: the floors map ten grid cells to one UV unit, and the
        // game keeps its dirt in quarter cells, so a texel is one of its dirt cells.
        private const int TexelsPerUV = 40;

        [SerializeField] private List<PaintSet> paintSet = new List<PaintSet>();

        // Painted color per texel of the canvas' local XZ plane (the canvases are floors).
        private readonly Dictionary<long, Color> painted = new Dictionary<long, Color>();
        private float localPerUV = -1f;

        internal void AddPaintSet(PaintSet set)
        {
            paintSet.Add(set);
        }

        // Paints the texels within the brush's radius (half its scale in UV) of the texel under the hit point.
        public bool Paint(Brush brush, RaycastHit hit)
        {
            float texel = TexelSize();
            Vector3 p = transform.InverseTransformPoint(hit.point);
            float radius = brush.Scale * 0.5f * TexelsPerUV;
            int cx = Mathf.RoundToInt(p.x / texel);
            int cz = Mathf.RoundToInt(p.z / texel);
            int r = Mathf.FloorToInt(radius);
            for (int x = -r; x <= r; x++)
            {
                for (int z = -r; z <= r; z++)
                {
                    if (x * x + z * z <= radius * radius)
                        painted[Key(cx + x, cz + z)] = brush.Color;
                }
            }
            return true;
        }

        public void ResetPaint()
        {
            painted.Clear();
        }

        // True when the paint at the point reaches the probe brush's red channel, which the floor
        // paint uses as its mask (cleaning brushes paint with red below 1).
        public bool IsPainted(Brush brush, Vector3 worldPos)
        {
            float texel = TexelSize();
            Vector3 p = transform.InverseTransformPoint(worldPos);
            Color c;
            if (!painted.TryGetValue(Key(Mathf.RoundToInt(p.x / texel), Mathf.RoundToInt(p.z / texel)), out c))
                return false;
            return c.r >= brush.Color.r;
        }

        private float TexelSize()
        {
            return LocalPerUV() / TexelsPerUV;
        }

        // Local length of one UV unit, from the mesh's extent over its UV extent.
        private float LocalPerUV()
        {
            if (localPerUV > 0)
                return localPerUV;

            localPerUV = 1f;
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null)
                return localPerUV;

            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            if (vertices == null || uv == null || vertices.Length == 0 || uv.Length == 0)
                return localPerUV;

            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (Vector3 v in vertices)
            {
                minX = Mathf.Min(minX, v.x);
                maxX = Mathf.Max(maxX, v.x);
                minZ = Mathf.Min(minZ, v.z);
                maxZ = Mathf.Max(maxZ, v.z);
            }
            float minU = float.MaxValue, maxU = float.MinValue, minV = float.MaxValue, maxV = float.MinValue;
            foreach (Vector2 t in uv)
            {
                minU = Mathf.Min(minU, t.x);
                maxU = Mathf.Max(maxU, t.x);
                minV = Mathf.Min(minV, t.y);
                maxV = Mathf.Max(maxV, t.y);
            }
            float uvArea = (maxU - minU) * (maxV - minV);
            float area = (maxX - minX) * (maxZ - minZ);
            if (uvArea > 0 && area > 0)
                localPerUV = Mathf.Sqrt(area / uvArea);
            return localPerUV;
        }

        private static long Key(int x, int z)
        {
            return ((long)x << 32) | (uint)z;
        }
    }
}
