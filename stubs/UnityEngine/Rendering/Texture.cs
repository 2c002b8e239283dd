// Stand-in for Unity's Texture, Texture2D, RenderTexture and Graphics (UnityEngine rendering): real pixel buffers, no GPU.
namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32, RFloat }
    public enum RenderTextureFormat { ARGB32, Default, RFloat }

    /// <summary>An image of width × height pixels kept in memory, row by row from the bottom.</summary>
    public class Texture : Object
    {
        internal Color[] pixels;
        int widthValue;
        int heightValue;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        internal Texture(int width, int height)
        {
            widthValue = width;
            heightValue = height;
            pixels = new Color[width * height];
        }

        public int width => widthValue;
        public int height => heightValue;

        /// <summary>The pixel at x, y with the wrap mode applied to coordinates outside.</summary>
        internal Color Read(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, widthValue - 1);
                y = Mathf.Clamp(y, 0, heightValue - 1);
            }
            else
            {
                x = ((x % widthValue) + widthValue) % widthValue;
                y = ((y % heightValue) + heightValue) % heightValue;
            }
            return pixels[y * widthValue + x];
        }
    }

    /// <summary>A texture whose pixels the game reads and writes.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public Color GetPixel(int x, int y) => Read(x, y);

        /// <summary>Writes outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => System.Array.Copy(colors, pixels, Mathf.Min(colors.Length, pixels.Length));

        public Color32[] GetPixels32()
        {
            var result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < Mathf.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i];
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Copies a block of RenderTexture.active into this texture at destX, destY.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx >= 0 && sy >= 0 && sx < src.width && sy < src.height) SetPixel(destX + x, destY + y, src.pixels[sy * src.width + sx]);
                }
        }
    }

    /// <summary>A texture cameras and blits draw into; its pixels live in memory.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) : base(width, height) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }

        public bool Create() => true;

        /// <summary>Drops the contents, as releasing the GPU memory does.</summary>
        public void Release() => System.Array.Clear(pixels);
    }

    /// <summary>Copies between textures.</summary>
    public static class Graphics
    {
        /// <summary>Copies source into dest, stretched with nearest pixels; a null dest (the screen) is a no-op.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.pixels[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }
    }
}
