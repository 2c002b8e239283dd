// Stand-in for the Input System's InputControl and InputDevice: named nodes of a stand-in device's control tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>A named control; devices are the roots of the tree, buttons, axes and sticks its nodes.</summary>
    public class InputControl
    {
        internal InputControl parent;
        internal readonly List<InputControl> children = new List<InputControl>();

        public string name { get; internal set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        public InputDevice device => parent == null ? this as InputDevice : parent.device;

        internal T Add<T>(T control, string controlName) where T : InputControl
        {
            control.name = controlName;
            control.parent = this;
            children.Add(control);
            return control;
        }

        /// <summary>Finds a control below this one by a path such as "leftStick/x" (names ignore case).</summary>
        internal InputControl FindControl(string relativePath)
        {
            InputControl control = this;
            foreach (var part in relativePath.Split('/'))
            {
                control = control.children.Find(c => string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase));
                if (control == null) return null;
            }
            return control;
        }

        internal IEnumerable<InputControl> AllControls() => children.SelectMany(c => c.AllControls().Prepend(c));

        /// <summary>Takes the values the host set since the last frame as this frame's state.</summary>
        internal virtual void BeginFrame()
        {
            foreach (var c in children) c.BeginFrame();
        }

        internal virtual void ChildChanged(InputControl child) { }

        /// <summary>The value an action reads (scalars in x); peak reads a button tapped since the last frame as pressed.</summary>
        internal virtual Vector2 ReadForAction(bool peak) => Vector2.zero;

        internal virtual bool isVector => false;
    }

    /// <summary>A stand-in device: a root control with an id, matched by binding paths through its layouts.</summary>
    public class InputDevice : InputControl
    {
        readonly string[] layouts;

        public int deviceId { get; }

        internal InputDevice(string deviceName, params string[] layoutNames)
        {
            name = deviceName;
            layouts = layoutNames;
            deviceId = InputHost.NextDeviceId();
        }

        internal bool MatchesLayout(string layout) =>
            layouts.Any(l => string.Equals(l, layout, StringComparison.OrdinalIgnoreCase));
    }
}
