// Stand-in for UnityEngine textures (Texture, Texture2D, RenderTexture, TextureFormat): sizes and raw pixels kept, nothing drawn; not the real engine.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;

        public Texture()
        {
        }

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }

    public sealed class Texture2D : Texture
    {
        // RGBA, 4 bytes a pixel, bottom row first.
        private byte[] pixels = new byte[0];
        private TextureFormat m_Format = TextureFormat.RGBA32;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        /// <summary>
        /// mipChain and linear are ignored, and every format is kept as 4 bytes a pixel, unlike
        /// Unity, which sizes the data by format and adds mipmap levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            pixels = new byte[Math.Max(0, width) * Math.Max(0, height) * 4];
        }

        // Nothing is rendered here, so the pixels read from the screen stay as they were.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Copies at most one texture's worth at 4 bytes a pixel and leaves any shortfall zero;
        /// Unity rejects data too short for the texture's format.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            var copy = new byte[m_Width * m_Height * 4];
            Array.Copy(data, copy, Math.Min(data.Length, copy.Length));
            pixels = copy;
        }

        // A real PNG of the kept pixels (8-bit RGBA, no filtering).
        public byte[] EncodeToPNG()
        {
            using (var output = new MemoryStream())
            {
                output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)m_Width);
                WriteBigEndian(header, 4, (uint)m_Height);
                // The PNG is always 8-bit RGBA (colour type 6), whatever TextureFormat the texture
                // was made with, while Unity writes the channels the format has.
                header[8] = 8;
                header[9] = 6;
                WriteChunk(output, "IHDR", header);

                using (var raw = new MemoryStream())
                {
                    using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    {
                        int stride = m_Width * 4;
                        // PNG rows run top to bottom; the texture keeps the bottom row first.
                        for (int y = m_Height - 1; y >= 0; y--)
                        {
                            zlib.WriteByte(0);
                            zlib.Write(pixels, y * stride, stride);
                        }
                    }
                    WriteChunk(output, "IDAT", raw.ToArray());
                }

                WriteChunk(output, "IEND", new byte[0]);
                return output.ToArray();
            }
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            output.Write(length, 0, 4);

            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(data, 0, data.Length);

            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            output.Write(crcBytes, 0, 4);
        }

        private static uint Crc(uint crc, byte[] data)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture()
        {
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;

        public Sprite()
        {
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            var sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            // Unity keeps the pivot in pixels; the argument is normalized.
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return sprite;
        }
    }
}
