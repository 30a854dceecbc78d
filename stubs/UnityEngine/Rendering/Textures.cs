// Stand-in for the Unity engine (UnityEngine 4.6 API): textures and sprites (sizes kept; pixels stay blank since nothing is drawn).
using System;
using System.IO;
using System.IO.Compression;
namespace UnityEngine {
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Cubemap : Texture { }

    public sealed class RenderTexture : Texture {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Texture2D : Texture {
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.width = width; this.height = height; this.format = format;
        }
        // The screen (or active render texture) is never drawn, so the read pixels stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the texture's changed pixels to the graphics
        /// card.
        /// </summary>
        public void Apply() { }

        // A real PNG of the texture's size: black (transparent for formats with alpha), 8 bits a channel.
        public byte[] EncodeToPNG() {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
            int bpp = alpha ? 4 : 3;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Put(ihdr, 0, (uint)width); Put(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) {
                var row = new byte[1 + width * bpp];
                for (int y = 0; y < height; y++) zs.Write(row, 0, row.Length);
            }
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void Put(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data) {
            var head = new byte[8];
            Put(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + data.Length; i++) {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            Put(tail, 0, ~crc);
            s.Write(tail, 0, 4);
        }
    }

    public sealed class Sprite : Object {
        public Rect rect { get; private set; }
        /// <summary>
        /// Keeps only the rect and ignores the texture and pivot, whereas Unity's sprite keeps
        /// both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            var s = new Sprite();
            s.rect = rect;
            return s;
        }
    }
}
