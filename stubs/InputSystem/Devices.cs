// Stand-in for the Input System's Keyboard, Mouse and Gamepad devices: their state is set by the host (InputHost).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Keys of the stand-in keyboard; a key's control name is its name in lower camel case ("Digit1" is "1").</summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>The stand-in keyboard: one KeyControl per Key, plus anyKey.</summary>
    public class Keyboard : InputDevice
    {
        readonly KeyControl[] keys;

        public static Keyboard current => InputHost.keyboard;

        public ButtonControl anyKey { get; }

        /// <summary>
        /// Key.None gives null here, whereas Unity's keyboard indexer throws an
        /// ArgumentOutOfRangeException for it.
        /// </summary>
        public KeyControl this[Key key] => keys[(int)key];

        internal Keyboard() : base("Keyboard", "Keyboard")
        {
            var all = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[all.Length];
            foreach (var key in all)
            {
                if (key == Key.None) continue;
                string keyName = key.ToString();
                keyName = keyName.StartsWith("Digit") ? keyName.Substring(5) : char.ToLowerInvariant(keyName[0]) + keyName.Substring(1);
                keys[(int)key] = Add(new KeyControl(), keyName);
            }
            anyKey = Add(new ButtonControl { synthetic = true }, "anyKey");
        }

        internal override void ChildChanged(InputControl child)
        {
            if (child != anyKey)
                anyKey.Assign(keys.Any(k => k != null && k.live >= ButtonControl.pressPoint) ? 1f : 0f);
        }
    }

    /// <summary>The stand-in mouse: pointer position, per-frame delta and scroll, three buttons.</summary>
    public class Mouse : InputDevice
    {
        public static Mouse current => InputHost.mouse;

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        internal Mouse() : base("Mouse", "Mouse", "Pointer")
        {
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control { resetsEachFrame = true }, "delta");
            scroll = Add(new Vector2Control { resetsEachFrame = true }, "scroll");
            leftButton = Add(new ButtonControl(), "leftButton");
            rightButton = Add(new ButtonControl(), "rightButton");
            middleButton = Add(new ButtonControl(), "middleButton");
        }
    }

    /// <summary>The stand-in gamepad: face and shoulder buttons, triggers, sticks, d-pad; rumble speeds are kept.</summary>
    public class Gamepad : InputDevice
    {
        internal float lowFrequencyMotorSpeed;
        internal float highFrequencyMotorSpeed;

        /// <summary>
        /// Here this is the first gamepad in the host's list, not the most recently used or added
        /// one as in Unity.
        /// </summary>
        public static Gamepad current => InputHost.gamepads.Count > 0 ? InputHost.gamepads[0] : null;
        public static IReadOnlyList<Gamepad> all => InputHost.gamepads;

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }

        internal Gamepad() : base("Gamepad", "Gamepad")
        {
            buttonSouth = Add(new ButtonControl(), "buttonSouth");
            buttonEast = Add(new ButtonControl(), "buttonEast");
            buttonWest = Add(new ButtonControl(), "buttonWest");
            buttonNorth = Add(new ButtonControl(), "buttonNorth");
            leftShoulder = Add(new ButtonControl(), "leftShoulder");
            rightShoulder = Add(new ButtonControl(), "rightShoulder");
            leftTrigger = Add(new ButtonControl(), "leftTrigger");
            rightTrigger = Add(new ButtonControl(), "rightTrigger");
            startButton = Add(new ButtonControl(), "start");
            selectButton = Add(new ButtonControl(), "select");
            leftStickButton = Add(new ButtonControl(), "leftStickPress");
            rightStickButton = Add(new ButtonControl(), "rightStickPress");
            leftStick = Add(new StickControl(), "leftStick");
            rightStick = Add(new StickControl(), "rightStick");
            dpad = Add(new DpadControl(), "dpad");
        }

        /// <summary>
        /// This only stores the speeds; unlike Unity, no rumble command is sent to any device.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }
}
