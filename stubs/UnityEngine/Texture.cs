// Stand-in for Unity's Texture and Texture2D: size and wrap mode, image headers, blank screen reads, real PNG output.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Constructors and LoadImage both go through SetSize, which replaces the pixel buffer with a
    /// zeroed one. ReadPixels then writes into that buffer, and EncodeToPNG reads it back. For
    /// RGB24 it keeps the first three bytes of each four-byte pixel.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        byte[] pixels; // RGBA, 4 bytes a pixel, bottom row first (Unity's order)

        TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored here, whereas Unity allocates mipmap levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            SetSize(width, height);
        }

        void SetSize(int w, int h) { m_Width = w; m_Height = h; pixels = new byte[w * h * 4]; }

        // Takes the size from a PNG or JPEG header (the pixels stay blank); false, and no change, for other bytes.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            bool png = PngSize(data, out w, out h);
            if (!(png || JpegSize(data, out w, out h)) || w <= 0 || h <= 0 || w > 16384 || h > 16384)
                return false;
            format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            SetSize(w, h);
            return true;
        }

        static bool PngSize(byte[] d, out int w, out int h)
        {
            bool ok = d != null && d.Length >= 24 && d.AsSpan(0, 8).SequenceEqual(PngSignature) && Encoding.ASCII.GetString(d, 12, 4) == "IHDR";
            w = ok ? BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(16)) : 0;
            h = ok ? BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(20)) : 0;
            return ok;
        }

        // Walks the JPEG segments to the first frame header (SOF0..SOF15 but DHT, JPG and DAC).
        static bool JpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF) return false;
                int m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0x01 || (m >= 0xD0 && m <= 0xD8)) { i += 2; continue; }
                if (m == 0xD9 || m == 0xDA) return false;
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    if (i + 8 >= d.Length) return false;
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return true;
                }
                int len = d[i + 2] << 8 | d[i + 3];
                if (len < 2) return false;
                i += 2 + len;
            }
            return false;
        }

        // Reads the screen into the texture at (destX, destY). The screen is blank (there is no renderer):
        // the pixels it covers become opaque black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int x0 = (int)source.x, y0 = (int)source.y;
            int x1 = Math.Min(Screen.width, x0 + (int)source.width), y1 = Math.Min(Screen.height, y0 + (int)source.height);
            for (int sy = Math.Max(0, y0); sy < y1; sy++)
            {
                int ty = destY + sy - y0;
                if (ty < 0 || ty >= m_Height) continue;
                for (int sx = Math.Max(0, x0); sx < x1; sx++)
                {
                    int tx = destX + sx - x0;
                    if (tx < 0 || tx >= m_Width) continue;
                    int p = (ty * m_Width + tx) * 4;
                    pixels[p] = pixels[p + 1] = pixels[p + 2] = 0;
                    pixels[p + 3] = 255;
                }
            }
        }

        // A real PNG of the pixels: 8-bit RGB for RGB24, 8-bit RGBA otherwise.
        public byte[] EncodeToPNG()
        {
            int w = m_Width, h = m_Height, bpp = format == TextureFormat.RGB24 ? 3 : 4;
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * bpp]; // filter byte 0 (None), then the row
                for (int r = 0; r < h; r++)
                {
                    int src = (h - 1 - r) * w * 4; // PNG starts at the top row
                    for (int i = 0; i < w; i++)
                        for (int c = 0; c < bpp; c++) row[1 + i * bpp + c] = pixels[src + i * 4 + c];
                    z.Write(row, 0, row.Length);
                }
            }
            var ihdr = new byte[13];
            PutBE(ihdr, 0, w);
            PutBE(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = (byte)(bpp == 3 ? 2 : 6);
            var png = new MemoryStream();
            png.Write(PngSignature, 0, 8);
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which compresses the texture to a GPU format.
        /// </summary>
        public void Compress(bool highQuality) { }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        static void PutBE(byte[] b, int at, int v) => BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(at), v);

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            PutBE(b, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            Buffer.BlockCopy(data, 0, b, 8, data.Length);
            PutBE(b, 8 + data.Length, (int)Crc32.HashToUInt32(b.AsSpan(4, 4 + data.Length)));
            s.Write(b, 0, b.Length);
        }
    }
}
