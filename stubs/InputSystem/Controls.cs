// Stand-in for the Input System's controls (UnityEngine.InputSystem.Controls): values the host sets, read per frame.
using System;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A float control: the host sets the live value, reads see the value taken at the frame's start.</summary>
    public class AxisControl : InputControl
    {
        internal float live;
        internal float current;
        internal bool movedThisFrame;

        public float ReadValue() => current;

        internal void SetLive(float value)
        {
            Assign(value);
            parent?.ChildChanged(this);
        }

        internal virtual void Assign(float value) => live = value;

        internal override void BeginFrame()
        {
            movedThisFrame = live != current && live != 0f;
            current = live;
        }

        internal override Vector2 ReadForAction(bool peak) => new Vector2(current, 0f);
    }

    /// <summary>A button: pressed at 0.5 and above, with press and release edges counted per frame.</summary>
    public class ButtonControl : AxisControl
    {
        internal const float pressPoint = 0.5f;
        internal bool synthetic;
        bool downSinceFrame;
        bool upSinceFrame;

        public bool isPressed => current >= pressPoint;
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal override void Assign(float value)
        {
            bool was = live >= pressPoint, now = value >= pressPoint;
            if (!was && now) downSinceFrame = true;
            if (was && !now) upSinceFrame = true;
            base.Assign(value);
        }

        internal override void BeginFrame()
        {
            base.BeginFrame();
            wasPressedThisFrame = downSinceFrame;
            wasReleasedThisFrame = upSinceFrame;
            downSinceFrame = upSinceFrame = false;
        }

        internal override Vector2 ReadForAction(bool peak) =>
            new Vector2(peak && wasPressedThisFrame && !isPressed ? 1f : current, 0f);
    }

    /// <summary>A keyboard key.</summary>
    public class KeyControl : ButtonControl
    {
    }

    /// <summary>A two-axis control (x, y); sticks and the d-pad add up/down/left/right buttons kept in step with it.</summary>
    public class Vector2Control : InputControl
    {
        internal readonly AxisControl x;
        internal readonly AxisControl y;
        internal ButtonControl up, down, left, right;
        internal bool resetsEachFrame;

        public Vector2Control()
        {
            x = Add(new AxisControl(), "x");
            y = Add(new AxisControl(), "y");
        }

        internal Vector2 liveValue => new Vector2(x.live, y.live);

        public Vector2 ReadValue() => new Vector2(x.current, y.current);

        internal void SetLive(Vector2 value)
        {
            x.live = value.x;
            y.live = value.y;
            ChildChanged(x);
        }

        internal void AddDirections(bool synthetic)
        {
            up = Add(new ButtonControl { synthetic = synthetic }, "up");
            down = Add(new ButtonControl { synthetic = synthetic }, "down");
            left = Add(new ButtonControl { synthetic = synthetic }, "left");
            right = Add(new ButtonControl { synthetic = synthetic }, "right");
        }

        internal override void ChildChanged(InputControl child)
        {
            if (up == null) return;
            if (child == x || child == y)
            {
                up.Assign(MathF.Max(y.live, 0f));
                down.Assign(MathF.Max(-y.live, 0f));
                left.Assign(MathF.Max(-x.live, 0f));
                right.Assign(MathF.Max(x.live, 0f));
            }
            else
            {
                x.live = right.live - left.live;
                y.live = up.live - down.live;
            }
        }

        internal override void BeginFrame()
        {
            base.BeginFrame();
            if (resetsEachFrame) SetLive(Vector2.zero);
        }

        internal override Vector2 ReadForAction(bool peak) => ReadValue();

        internal override bool isVector => true;
    }

    /// <summary>A thumbstick: a Vector2Control whose direction buttons follow the axes.</summary>
    public class StickControl : Vector2Control
    {
        public StickControl() => AddDirections(true);
    }

    /// <summary>A d-pad: four buttons that make up a Vector2.</summary>
    public class DpadControl : Vector2Control
    {
        public DpadControl() => AddDirections(false);
    }
}
