using UnityEngine;

/// <summary>
/// A program of the computer screen. The ScreenSystem sets R and screenSystem on Awake, calls
/// Setup once at its start and Resume when it switches back to the program; while the program is
/// shown it fills the pointer state, in canvas pixels, and calls Draw every frame, drawing the
/// mouseIcon cursor over it. The helpers work in 8-pixel tiles.
/// </summary>
public class ScreenProgram : MonoBehaviour
{
    [HideInInspector] public MiniRenderer R;
    [HideInInspector] public ScreenSystem screenSystem;
    public string title;
    public Texture spriteSheet;

    [HideInInspector] public Vector2 mouse;
    [HideInInspector] public Vector2 pmouse;
    [HideInInspector] public bool mouseButton;
    [HideInInspector] public bool mouseButtonDown;
    [HideInInspector] public bool mouseButtonUp;
    [HideInInspector] public bool backButtonDown;
    /// <summary>
    /// The cursor's sprite x on the sheet's top row: 112 idle, 128 hover, 144 grab, 160 pressed.
    /// </summary>
    [HideInInspector] public int mouseIcon = 112;

    public virtual void Setup()
    {
    }

    public virtual void Resume()
    {
    }

    public virtual void Draw()
    {
    }

    /// <summary>
    /// A frame only: what is drawn inside stays.
    /// </summary>
    public void drawBox(float x, float y, float w, float h)
    {
        drawBox(x, y, w, h, true);
    }

    /// <summary>
    /// A box with its corner tiles at (x, y) and (x + w, y + h), from the sheet's 24x32 box tiles.
    /// A frame only leaves the inside as it is.
    /// </summary>
    public void drawBox(float x, float y, float w, float h, bool frameOnly)
    {
        x *= 8;
        y *= 8;
        w *= 8;
        h *= 8;

        if (!frameOnly)
            R.spr(8, 8, x + 8, y + 8, 8, 8, false, w - 8, h - 8);

        R.spr(8, 0, x + 8, y, 8, 8, false, w - 8, 8);
        R.spr(8, 24, x + 8, y + h, 8, 8, false, w - 8, 8);
        R.spr(0, 8, x, y + 8, 8, 8, false, 8, h - 8);
        R.spr(16, 8, x + w, y + 8, 8, 8, false, 8, h - 8);

        R.spr(0, 0, x, y, 8, 8);
        R.spr(16, 0, x + w, y, 8, 8);
        R.spr(0, 24, x, y + h, 8, 8);
        R.spr(16, 24, x + w, y + h, 8, 8);
    }

    /// <summary>
    /// The label sits on the top edge, one tile in.
    /// </summary>
    public void drawBox(float x, float y, float w, float h, bool frameOnly, string label)
    {
        drawBox(x, y, w, h, frameOnly);
        put(label, x + 1, y);
    }

    public void put(string text, float x, float y)
    {
        R.put(text, x * 8, y * 8);
    }

    /// <summary>
    /// One 8x8 sheet tile.
    /// </summary>
    public void tile(int sx, int sy, float x, float y)
    {
        R.spr(sx, sy, x * 8, y * 8, 8, 8);
    }

    /// <summary>
    /// Whether the pointer is inside the tile, edges excluded.
    /// </summary>
    public bool MouseOver(float x, float y)
    {
        return mouse.x > x * 8 && mouse.x < (x + 1) * 8 && mouse.y > y * 8 && mouse.y < (y + 1) * 8;
    }
}
