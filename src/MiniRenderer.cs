using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small pixel canvas drawn in software, with its origin at the top left: sprites from
/// spriteSheet (or a given sheet), 8x8 text from fontSheet and fancy text through sFancyText, on
/// numbered layers. Display composes the layers into rt, lowest first, and clears them for the next
/// frame. The IMiniRenderable on the same object gets Init in Start, before the first FixedUpdate,
/// and FrameUpdate in every LateUpdate, after the frame's Updates and coroutines have drawn.
/// </summary>
public class MiniRenderer : MonoBehaviour
{
    public int width = 320;
    public int height = 240;
    public Texture spriteSheet;
    public Texture fontSheet;
    public TextAsset fontDataFile;
    public Texture fancyFontSheet;
    public sFancyText.FontOptions fontOptions = new sFancyText.FontOptions();
    [HideInInspector] public RenderTexture rt;

    IMiniRenderable renderable;
    sFancyText fancyText;
    // Each layer holds width x height pixels in texture order, so the canvas's top row is last.
    SortedDictionary<int, Color[]> layers = new SortedDictionary<int, Color[]>();
    Color[] canvas;
    int layer;
    Color[] composed;
    Texture2D frame;

    void Awake()
    {
        rt = new RenderTexture(width, height, 0);
        composed = new Color[width * height];
        frame = new Texture2D(width, height);
        lset(0);
    }

    void Start()
    {
        // Init waits for Start because renderables look up other objects of the scene in it.
        renderable = GetComponent<IMiniRenderable>();
        renderable.Init(this);
    }

    void LateUpdate()
    {
        renderable.FrameUpdate();
    }

    /// <summary>
    /// A 16x16 sprite.
    /// </summary>
    public void spr(float sx, float sy, float x, float y)
    {
        spr(sx, sy, x, y, 16, 16);
    }

    public void spr(float sx, float sy, float x, float y, float w, float h)
    {
        spr(sx, sy, x, y, w, h, false);
    }

    public void spr(float sx, float sy, float x, float y, float w, float h, bool flip)
    {
        spr(sx, sy, x, y, w, h, flip, w, h);
    }

    /// <summary>
    /// The w by h source rect, mirrored left to right when flip is set, stretched to dw by dh.
    /// </summary>
    public void spr(float sx, float sy, float x, float y, float w, float h, bool flip, float dw, float dh)
    {
        Draw(spriteSheet, sx, sy, x, y, w, h, flip, true, dw, dh);
    }

    /// <summary>
    /// Without snap the position keeps its fraction, so each canvas pixel takes the source pixel
    /// under its centre.
    /// </summary>
    public void spr(Texture sheet, float sx, float sy, float x, float y, float w, float h, bool snap, float dw, float dh)
    {
        Draw(sheet, sx, sy, x, y, w, h, false, snap, dw, dh);
    }

    /// <summary>
    /// 8x8 cells from fontSheet, 32 glyphs a row from character 32. "\n" starts a new line 8 px
    /// lower.
    /// </summary>
    public void put(string text, float x, float y)
    {
        float cx = x;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\n')
            {
                cx = x;
                y += 8;
                continue;
            }

            // The sheet holds characters 32 to 127; any other draws as '@', as in sFancyText.
            if (c < 32 || c > 127)
                c = '@';

            int glyph = c - 32;
            Draw(fontSheet, glyph % 32 * 8, glyph / 32 * 8, cx, y, 8, 8, false, true, 8, 8);
            cx += 8;
        }
    }

    public void put(float value, float x, float y)
    {
        put(value.ToString(), x, y);
    }

    /// <summary>
    /// Fancy text through sFancyText, returning the widest laid-out line. sFancyText.put never ends
    /// its wrap loop for a width of 0, puts explicit lines on top of each other for a new-line
    /// spacing of 0 (and then throws on their equal y), and stops after one glyph for -1, so those
    /// values mean no wrap, the line spacing, and every character.
    /// </summary>
    public float fput(string text, float x, float y, float maxWidth = 0, float lineSpacing = 13, float newLineSpacing = 0, int charsVisible = -1)
    {
        if (fancyText == null)
            ReplaceFancyText(fontDataFile, fancyFontSheet);

        if (maxWidth <= 0)
            maxWidth = float.MaxValue;
        if (newLineSpacing == 0)
            newLineSpacing = lineSpacing;
        if (charsVisible < 0)
            charsVisible = int.MaxValue;

        return fancyText.put(text, x, y, maxWidth, lineSpacing, newLineSpacing, charsVisible);
    }

    /// <summary>
    /// Rebuilds the fancy text from other font data and sheet. fontDataFile and fancyFontSheet keep
    /// the renderer's own, so FontHack can switch back.
    /// </summary>
    public void ReplaceFancyText(TextAsset fontData, Texture sheet)
    {
        fancyText = new sFancyText(this, fontData, sheet);
        fancyText.fontOptions = fontOptions;
    }

    /// <summary>
    /// Later draws go to this layer. Higher layers cover lower ones.
    /// </summary>
    public void lset(int layer)
    {
        this.layer = layer;
        if (!layers.TryGetValue(layer, out canvas))
        {
            canvas = new Color[width * height];
            layers.Add(layer, canvas);
        }
    }

    public int lget()
    {
        return layer;
    }

    /// <summary>
    /// Presents the frame: the layers are composed into rt, lowest first, and then cleared.
    /// </summary>
    public void Display()
    {
        System.Array.Clear(composed, 0, composed.Length);
        foreach (Color[] l in layers.Values)
        {
            for (int i = 0; i < composed.Length; i++)
            {
                if (l[i].a > 0)
                    composed[i] = Over(l[i], composed[i]);
            }
            System.Array.Clear(l, 0, l.Length);
        }

        frame.SetPixels(composed);
        frame.Apply();
        Graphics.Blit(frame, rt);
    }

    void Draw(Texture sheet, float sx, float sy, float x, float y, float w, float h, bool flip, bool snap, float dw, float dh)
    {
        Texture2D source = (Texture2D)sheet;
        if (snap)
        {
            x = Mathf.Round(x);
            y = Mathf.Round(y);
        }

        // A canvas pixel is drawn when its centre lies inside the destination rect. Fully
        // transparent source pixels leave the canvas as it is.
        int left = Mathf.Max(0, Mathf.CeilToInt(x - 0.5f));
        int right = Mathf.Min(width, Mathf.CeilToInt(x + dw - 0.5f));
        int top = Mathf.Max(0, Mathf.CeilToInt(y - 0.5f));
        int bottom = Mathf.Min(height, Mathf.CeilToInt(y + dh - 0.5f));

        for (int py = top; py < bottom; py++)
        {
            // Sheets count rows from the top, textures from the bottom.
            int row = source.height - 1 - Mathf.FloorToInt(sy + (py + 0.5f - y) * h / dh);
            for (int px = left; px < right; px++)
            {
                float u = (px + 0.5f - x) * w / dw;
                int column = Mathf.FloorToInt(flip ? sx + w - u : sx + u);
                Color c = source.GetPixel(column, row);
                if (c.a <= 0)
                    continue;

                int i = (height - 1 - py) * width + px;
                canvas[i] = Over(c, canvas[i]);
            }
        }
    }

    /// <summary>
    /// top drawn over under by its alpha.
    /// </summary>
    static Color Over(Color top, Color under)
    {
        float a = top.a + under.a * (1 - top.a);
        Color c = (top * top.a + under * (under.a * (1 - top.a))) / a;
        c.a = a;
        return c;
    }
}
