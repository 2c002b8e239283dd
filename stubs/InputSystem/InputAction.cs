// Stand-in for the Input System's InputAction: reads its bindings from the stand-in devices each frame and raises its callbacks.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Interactions;

namespace UnityEngine.InputSystem
{
    /// <summary>The asset's action "type".</summary>
    internal enum InputActionType { Value, Button, PassThrough }

    /// <summary>Where an action is in its started/performed/canceled cycle.</summary>
    internal enum InputActionPhase { Waiting, Started, Performed, Canceled }

    /// <summary>
    /// An action of an asset's map. At each frame start (while enabled) it takes the bound control with the
    /// largest actuation (a 2D-vector or 1D-axis composite counts as one), keeps the value and press edges,
    /// and raises started/performed/canceled: Button actions on press and release (with "Hold", performed
    /// after the hold time), Value actions on first actuation, each change and return to zero,
    /// PassThrough actions on each change.
    /// </summary>
    public sealed class InputAction
    {
        const float pressPoint = ButtonControl.pressPoint;
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        internal readonly string id;
        internal readonly InputActionType type;
        /// <summary>
        /// Hold is the only interaction kind kept, so Unity's Tap, SlowTap, MultiTap and Press
        /// interactions have no counterpart here.
        /// </summary>
        internal HoldInteraction hold;
        readonly bool vectorExpected;
        /// <summary>
        /// Unity's InputActionPhase is public and also has Disabled; this internal one has no
        /// Disabled, so a disabled action rests at Waiting.
        /// </summary>
        InputActionPhase phase;
        InputControl control;
        Vector2 value;
        float actuation;
        bool isVector;
        bool pressed;
        bool pressedThisFrame;
        bool releasedThisFrame;
        bool performedThisFrame;
        float holdStart;

        public string name { get; }
        public InputActionMap actionMap { get; }
        public bool enabled { get; private set; }
        public bool triggered => performedThisFrame;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(InputActionMap map, JsonElement json)
        {
            actionMap = map;
            name = Json.Text(json, "name");
            id = Json.Text(json, "id");
            type = Enum.TryParse(Json.Text(json, "type"), true, out InputActionType t) ? t : InputActionType.Value;
            string expected = Json.Text(json, "expectedControlType");
            vectorExpected = expected == "Vector2" || expected == "Stick" || expected == "Dpad";
            hold = HoldInteraction.Parse(Json.Text(json, "interactions"));
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value, isVector);
        public bool IsPressed() => pressed;
        public bool WasPressedThisFrame() => pressedThisFrame;
        public bool WasReleasedThisFrame() => releasedThisFrame;
        public bool WasPerformedThisFrame() => performedThisFrame;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputHost.enabledActions.Add(this);
            // Only Value actions look at controls already actuated when enabled; the others wait for a change.
            if (type != InputActionType.Value || hold != null)
            {
                Resolve(false, out value, out actuation, out control, out isVector, out _);
                pressed = actuation >= pressPoint;
            }
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase != InputActionPhase.Waiting) Raise(InputActionPhase.Canceled, value, isVector);
            Forget();
        }

        /// <summary>Disables without callbacks and clears the state.</summary>
        internal void Forget()
        {
            enabled = false;
            InputHost.enabledActions.Remove(this);
            phase = InputActionPhase.Waiting;
            value = Vector2.zero;
            actuation = 0f;
            pressed = pressedThisFrame = releasedThisFrame = performedThisFrame = false;
        }

        /// <summary>Called by InputHost.BeginFrame with the unscaled time.</summary>
        internal void Update(float now)
        {
            bool wasPressed = pressed, wasActuated = actuation > 0f;
            Vector2 before = value;
            Resolve(false, out value, out actuation, out var active, out isVector, out bool tapped);
            if (active != null) control = active;
            pressed = actuation >= pressPoint;
            pressedThisFrame = !wasPressed && pressed;
            releasedThisFrame = wasPressed && !pressed;
            performedThisFrame = false;

            if (tapped && !wasPressed && !pressed)
            {
                Resolve(true, out var peakValue, out var peakActuation, out var peakControl, out var peakVector, out _);
                if (peakActuation >= pressPoint)
                {
                    control = peakControl;
                    Tap(peakValue, peakVector);
                    return;
                }
            }

            if (hold != null || type == InputActionType.Button)
            {
                if (pressedThisFrame)
                {
                    holdStart = now;
                    Raise(InputActionPhase.Started, value, isVector);
                    if (hold == null) Raise(InputActionPhase.Performed, value, isVector);
                }
                else if (pressed && hold != null && phase == InputActionPhase.Started && now - holdStart >= hold.duration - 1e-4f)
                    Raise(InputActionPhase.Performed, value, isVector);
                if (releasedThisFrame && phase != InputActionPhase.Waiting) Raise(InputActionPhase.Canceled, value, isVector);
            }
            else if (type == InputActionType.Value)
            {
                bool actuated = actuation > 0f;
                if (actuated && !wasActuated)
                {
                    Raise(InputActionPhase.Started, value, isVector);
                    Raise(InputActionPhase.Performed, value, isVector);
                }
                else if (actuated && value != before) Raise(InputActionPhase.Performed, value, isVector);
                else if (!actuated && wasActuated && phase != InputActionPhase.Waiting) Raise(InputActionPhase.Canceled, value, isVector);
            }
            else if (value != before) Raise(InputActionPhase.Performed, value, isVector);
        }

        /// <summary>A button pressed and released since the last frame: the whole cycle in this frame.</summary>
        void Tap(Vector2 peakValue, bool peakVector)
        {
            pressedThisFrame = releasedThisFrame = true;
            if (type == InputActionType.PassThrough && hold == null)
            {
                Raise(InputActionPhase.Performed, peakValue, peakVector);
                Raise(InputActionPhase.Performed, Vector2.zero, peakVector);
                return;
            }
            Raise(InputActionPhase.Started, peakValue, peakVector);
            if (hold == null) Raise(InputActionPhase.Performed, peakValue, peakVector);
            Raise(InputActionPhase.Canceled, peakValue, peakVector);
        }

        void Raise(InputActionPhase to, Vector2 contextValue, bool contextVector)
        {
            phase = to == InputActionPhase.Canceled ? InputActionPhase.Waiting : to;
            if (to == InputActionPhase.Performed) performedThisFrame = true;
            var handler = to == InputActionPhase.Started ? started : to == InputActionPhase.Performed ? performed : canceled;
            var context = new CallbackContext(this, control, to, to == InputActionPhase.Canceled ? Vector2.zero : contextValue, contextVector);
            try { handler?.Invoke(context); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Finds the bound control (or composite) with the largest actuation on the devices the asset may use.</summary>
        void Resolve(bool peak, out Vector2 best, out float bestActuation, out InputControl bestControl, out bool vector, out bool tapped)
        {
            best = Vector2.zero;
            bestActuation = 0f;
            bestControl = null;
            vector = vectorExpected;
            tapped = false;
            var allowed = actionMap.asset.pairedDevices;
            foreach (var binding in bindingList)
            {
                if (binding.isComposite)
                {
                    var v = Composite(binding, peak, allowed, out var partControl, ref tapped);
                    if (v.magnitude > bestActuation)
                    {
                        best = v;
                        bestActuation = v.magnitude;
                        bestControl = partControl;
                        vector = binding.is2D;
                    }
                    continue;
                }
                foreach (var c in binding.Controls(allowed))
                {
                    tapped |= c is ButtonControl b && b.wasPressedThisFrame && !b.isPressed;
                    var v = c.ReadForAction(peak);
                    if (v.magnitude > bestActuation)
                    {
                        best = v;
                        bestActuation = v.magnitude;
                        bestControl = c;
                        vector = c.isVector;
                    }
                }
            }
        }

        /// <summary>
        /// Every part is read as an analog value in every mode, whereas Unity treats the parts of a
        /// 2D vector in modes 0 and 1 as on/off buttons; a 1D axis here ignores Unity's minValue,
        /// maxValue and whichSideWins and returns positive minus negative.
        /// </summary>
        static Vector2 Composite(InputBinding composite, bool peak, List<InputDevice> allowed, out InputControl strongest, ref bool tapped)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            float strongestValue = 0f;
            strongest = null;
            foreach (var part in composite.parts)
            {
                foreach (var c in part.Controls(allowed))
                {
                    tapped |= c is ButtonControl b && b.wasPressedThisFrame && !b.isPressed;
                    float f = MathF.Abs(c.ReadForAction(peak).x);
                    parts[part.name] = MathF.Max(parts.TryGetValue(part.name, out var old) ? old : 0f, f);
                    if (f > strongestValue)
                    {
                        strongestValue = f;
                        strongest = c;
                    }
                }
            }
            float Part(string partName) => parts.TryGetValue(partName, out var f) ? f : 0f;
            if (!composite.is2D) return new Vector2(Part("positive") - Part("negative"), 0f);
            var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
            return composite.normalize && v.sqrMagnitude > 0f ? v.normalized : v;
        }

        /// <summary>
        /// Unity reads any value type a control supports and throws when asked for a float from a
        /// Vector2 binding; here only float and Vector2 work, and a float read from a vector gives
        /// its magnitude.
        /// </summary>
        static TValue Convert<TValue>(Vector2 v, bool vector) where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)(vector ? v.magnitude : v.x);
            throw new InvalidOperationException("The stand-in actions read float or Vector2 values, not " + typeof(TValue).Name);
        }

        /// <summary>What a started/performed/canceled callback receives.</summary>
        public struct CallbackContext
        {
            /// <summary>
            /// Unity's context also carries time, startTime, duration, interaction and a public
            /// phase; this one keeps only the phase (privately), the value and whether it is a
            /// vector.
            /// </summary>
            readonly InputActionPhase phase;
            readonly Vector2 value;
            readonly bool vector;

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, Vector2 value, bool vector)
            {
                this.action = action;
                this.control = control;
                this.phase = phase;
                this.value = value;
                this.vector = vector;
            }

            public InputAction action { get; }
            public InputControl control { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value, vector);
        }
    }
}
