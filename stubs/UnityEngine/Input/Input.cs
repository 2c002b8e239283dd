// Stand-in for Unity's legacy Input class (UnityEngine input module): answers from the stand-in Keyboard and Mouse devices.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    /// <summary>Legacy input read from Keyboard.current and Mouse.current ("Mouse X"/"Mouse Y" are the mouse delta × 0.1).</summary>
    public static class Input
    {
        static readonly Dictionary<KeyCode, Key> keys = MapKeys();

        public static bool anyKey =>
            Keyboard.current.anyKey.isPressed || GetMouseButton(0) || GetMouseButton(1) || GetMouseButton(2);

        public static Vector3 mousePosition => Mouse.current.position.ReadValue();

        public static bool GetKey(KeyCode key) => Button(key)?.isPressed == true;
        public static bool GetKeyDown(KeyCode key) => Button(key)?.wasPressedThisFrame == true;
        public static bool GetKeyUp(KeyCode key) => Button(key)?.wasReleasedThisFrame == true;

        public static bool GetMouseButton(int button) => MouseButton(button).isPressed;
        public static bool GetMouseButtonDown(int button) => MouseButton(button).wasPressedThisFrame;
        public static bool GetMouseButtonUp(int button) => MouseButton(button).wasReleasedThisFrame;

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return Mouse.current.delta.ReadValue().x * 0.1f;
                case "Mouse Y": return Mouse.current.delta.ReadValue().y * 0.1f;
                // Any other axis, such as "Horizontal", gives 0 here, whereas Unity reads the axes
                // set up in the Input Manager and throws an ArgumentException for a name that is
                // not defined.
                default: return 0f;
            }
        }

        /// <summary>
        /// Every button index other than 0 and 1 reads the middle button here, whereas Unity treats
        /// 3 and 4 as separate extra buttons.
        /// </summary>
        static ButtonControl MouseButton(int button) =>
            button == 0 ? Mouse.current.leftButton : button == 1 ? Mouse.current.rightButton : Mouse.current.middleButton;

        static ButtonControl Button(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Mouse0: return Mouse.current.leftButton;
                case KeyCode.Mouse1: return Mouse.current.rightButton;
                case KeyCode.Mouse2: return Mouse.current.middleButton;
                default: return keys.TryGetValue(key, out var k) ? Keyboard.current[k] : null;
            }
        }

        /// <summary>KeyCode to Key by name: Alpha1 is Digit1, Keypad1 is Numpad1, Return is Enter, LeftControl is LeftCtrl.</summary>
        static Dictionary<KeyCode, Key> MapKeys()
        {
            var map = new Dictionary<KeyCode, Key>();
            foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
            {
                string n = code.ToString();
                if (n.StartsWith("Alpha")) n = "Digit" + n.Substring(5);
                else if (n.StartsWith("Keypad")) n = "Numpad" + n.Substring(6);
                else if (n == "Return") n = "Enter";
                else if (n.EndsWith("Control")) n = n.Replace("Control", "Ctrl");
                if (code != KeyCode.None && Enum.TryParse(n, true, out Key k)) map[code] = k;
            }
            return map;
        }
    }
}
