/*
 * Draws a list of control hints in a desktop window, each a translated label right of the window's
 * centre with either an animated controller sprite or the keyboard text left of it, depending on
 * whether player 0 uses a controller. Drawing temporarily swaps the renderer's sprite sheet for
 * this component's own and restores it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class sControlsDisplay : MonoBehaviour
{
    [System.Serializable]
    public class Mapping
    {
        public string label;
        public List<Rect> frames;
        public string keyboard;
    }

    public Mapping[] mappings;

    MiniRenderer R;
    DesktopDotExe M;

    public Texture spriteSheet;
    ScreenSystem screenSystem;

    void Start()
    {
        screenSystem = FindFirstObjectByType<ScreenSystem>();
    }

    public void FrameUpdate(DesktopDotExe.WindowView view)
    {
        this.M = view.M;
        this.R = view.R;

        // Window position and size are in 8-pixel cells; rows start 16 pixels below the top and
        // sit 15 apart.
        var rect = new Rect(view.position * 8, view.size * 8);
        rect.y += 16;

        for (int i = 0; i < mappings.Length; i++)
        {
            float x = rect.x + rect.width / 2;
            float y = rect.y + i * 15;
            DrawControl(R, i, x, y);
        }
    }

    public bool OnController()
    {
        return sInputManager.players[0].OnController();
    }

    public void DrawControllerIcon(MiniRenderer R, int index, float x, float y)
    {
        Texture prevSpritesheet = R.spriteSheet;
        R.spriteSheet = spriteSheet;

        var mapping = mappings[index];
        // Frames advance once per second of unscaled time, e.g. 3 frames at 7.4 seconds gives
        // frame 1.
        var frame = mapping.frames[(int)(Time.unscaledTime % mapping.frames.Count)];

        R.spr(frame.x, frame.y, x, y - 4, frame.width, frame.height);

        R.spriteSheet = prevSpritesheet;
    }

    public void DrawControl(MiniRenderer R, int index, float x, float y)
    {
        DrawControl(R, index, mappings[index].label, x, y);
    }

    public void DrawControl(MiniRenderer R, int index, string label, float x, float y)
    {
        Texture prevSpritesheet = R.spriteSheet;
        R.spriteSheet = spriteSheet;

        var mapping = mappings[index];

        if (label.Length > 0)
        {
            label = LocalizationDictionary.Translate(label);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(label, x, y, 0, 13);
        }

        if (OnController())
        {
            var frame = mapping.frames[(int)(Time.unscaledTime % mapping.frames.Count)];
            R.spr(frame.x, frame.y, x - frame.width - 8, y - 4, frame.width, frame.height);
        }
        else
        {
            // Keyboard text is right-aligned 8 pixels left of x at 8 pixels per character, e.g.
            // WASD at x 100 starts at 60.
            R.put(mapping.keyboard, x - mapping.keyboard.Length * 8 - 8, y);
        }

        R.spriteSheet = prevSpritesheet;
    }
}
