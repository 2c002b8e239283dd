// Host side of the stand-in Input System: the start program and tests press keys and move sticks here; the loop steps it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Sets the state of the stand-in devices by binding-style paths ("&lt;Keyboard&gt;/enter",
    /// "&lt;Gamepad&gt;/leftStick"). Changes show from the next BeginFrame, which the loop calls at the start
    /// of every frame: it takes the new state, makes the frame's press and release edges, and raises
    /// onAnyButtonPress and the enabled actions' started/performed/canceled.
    /// </summary>
    public static class InputHost
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<Gamepad> gamepads = new List<Gamepad>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<IObserver<InputControl>> anyButtonObservers = new List<IObserver<InputControl>>();
        internal static Keyboard keyboard;
        internal static Mouse mouse;
        static int nextDeviceId;

        static InputHost() => CreateDevices();

        public static void Press(string path) => Set(path, 1f);

        public static void Release(string path) => Set(path, 0f);

        public static void Set(string path, float value) => Find<AxisControl>(path).SetLive(value);

        public static void SetVector(string path, Vector2 value) => Find<Vector2Control>(path).SetLive(value);

        /// <summary>Moves the mouse pointer to a screen position; the move adds to this frame's mouse delta.</summary>
        public static void MovePointer(Vector2 screenPos)
        {
            mouse.delta.SetLive(mouse.delta.liveValue + screenPos - mouse.position.liveValue);
            mouse.position.SetLive(screenPos);
        }

        internal static void BeginFrame()
        {
            var used = new List<InputDevice>();
            var pressed = new List<ButtonControl>();
            foreach (var device in devices)
            {
                device.BeginFrame();
                foreach (var control in device.AllControls())
                {
                    if (control is AxisControl axis && axis.movedThisFrame && !used.Contains(device)) used.Add(device);
                    if (control is ButtonControl button && button.wasPressedThisFrame && !button.synthetic) pressed.Add(button);
                }
            }
            foreach (var button in pressed)
            {
                foreach (var observer in anyButtonObservers.ToArray())
                {
                    try { observer.OnNext(button); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            PlayerInput.SwitchSchemesForUse(used);
            foreach (var action in enabledActions.ToArray())
                if (action.enabled) action.Update(Time.unscaledTime);
        }

        internal static void Reset()
        {
            foreach (var action in enabledActions.ToArray()) action.Forget();
            anyButtonObservers.Clear();
            PlayerInput.active.Clear();
            CreateDevices();
        }

        internal static int NextDeviceId() => nextDeviceId++;

        /// <summary>Splits "&lt;Layout&gt;/control/path" into the layout and the control path.</summary>
        internal static bool SplitPath(string path, out string layout, out string controlPath)
        {
            layout = controlPath = null;
            int close = path.IndexOf('>');
            if (!path.StartsWith("<") || close < 0) return false;
            layout = path.Substring(1, close - 1);
            controlPath = path.Substring(close + 1).TrimStart('/');
            return true;
        }

        static T Find<T>(string path) where T : InputControl
        {
            InputControl control = null;
            if (SplitPath(path, out var layout, out var controlPath))
                control = devices.Find(d => d.MatchesLayout(layout))?.FindControl(controlPath);
            return control as T ?? throw new ArgumentException("No stand-in " + typeof(T).Name + " at " + path);
        }

        static void CreateDevices()
        {
            devices.Clear();
            gamepads.Clear();
            nextDeviceId = 1;
            keyboard = new Keyboard();
            mouse = new Mouse();
            var gamepad = new Gamepad();
            devices.AddRange(new InputDevice[] { keyboard, mouse, gamepad });
            gamepads.Add(gamepad);
        }
    }
}
