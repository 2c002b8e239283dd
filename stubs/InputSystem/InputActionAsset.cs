// Stand-in for the Input System's InputActionAsset, InputActionMap and control schemes: read from .inputactions JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Interactions;

namespace UnityEngine.InputSystem
{
    /// <summary>An actions asset: maps of actions with their bindings, and control schemes, from Unity's JSON format.</summary>
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        readonly List<InputControlScheme> schemes = new List<InputControlScheme>();
        string json;
        internal List<InputDevice> pairedDevices;

        public IReadOnlyList<InputActionMap> actionMaps => maps;
        public IReadOnlyList<InputControlScheme> controlSchemes => schemes;

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset { json = json };
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (var doc = JsonDocument.Parse(json, options))
            {
                var root = doc.RootElement;
                asset.name = Json.Text(root, "name");
                foreach (var map in Json.Items(root, "maps")) asset.maps.Add(new InputActionMap(asset, map));
                foreach (var scheme in Json.Items(root, "controlSchemes")) asset.schemes.Add(new InputControlScheme(scheme));
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = maps.Find(m => Json.Same(m.name, nameOrId) || Json.Same(m.id, nameOrId));
            if (map == null && throwIfNotFound) throw new ArgumentException("No action map '" + nameOrId + "' in " + name);
            return map;
        }

        /// <summary>"map/action", or a plain action name or id (an enabled action is preferred over a disabled one of the same name).</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
                action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else
            {
                var found = maps.Select(m => m.FindAction(actionNameOrId)).Where(a => a != null).ToList();
                action = found.Find(a => a.enabled) ?? found.FirstOrDefault();
            }
            if (action == null && throwIfNotFound) throw new KeyNotFoundException("No action '" + actionNameOrId + "' in " + name);
            return action;
        }

        public void Enable() => maps.ForEach(m => m.Enable());

        public void Disable() => maps.ForEach(m => m.Disable());

        /// <summary>A fresh copy with its own actions (used when a second PlayerInput takes the same asset).</summary>
        internal InputActionAsset Clone() => FromJson(json);
    }

    /// <summary>A named set of actions; its bindings are shared out to the actions they name.</summary>
    public sealed class InputActionMap
    {
        readonly List<InputAction> actionList = new List<InputAction>();
        internal readonly string id;
        internal readonly InputActionAsset asset;

        public string name { get; }
        public IReadOnlyList<InputAction> actions => actionList;

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        internal InputActionMap(InputActionAsset owner, JsonElement json)
        {
            asset = owner;
            name = Json.Text(json, "name");
            id = Json.Text(json, "id");
            foreach (var a in Json.Items(json, "actions")) actionList.Add(new InputAction(this, a));
            InputBinding composite = null;
            foreach (var b in Json.Items(json, "bindings"))
            {
                var binding = new InputBinding(b);
                if (binding.isPartOfComposite)
                {
                    composite?.parts.Add(binding);
                    continue;
                }
                composite = binding.isComposite ? binding : null;
                var action = FindAction(binding.action);
                if (action == null) continue;
                action.bindingList.Add(binding);
                // The first Hold found on any of the action's bindings applies to the whole
                // action, whereas Unity runs a binding's interactions only for that binding.
                action.hold ??= HoldInteraction.Parse(binding.interactions);
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = actionList.Find(a => Json.Same(a.name, actionNameOrId) || Json.Same(a.id, actionNameOrId));
            if (action == null && throwIfNotFound) throw new KeyNotFoundException("No action '" + actionNameOrId + "' in map " + name);
            return action;
        }

        public void Enable() => actionList.ForEach(a => a.Enable());

        public void Disable() => actionList.ForEach(a => a.Disable());
    }

    /// <summary>A control scheme: a name, its binding group and the device layouts it uses.</summary>
    public struct InputControlScheme
    {
        internal readonly List<(string layout, bool optional)> devices;

        internal InputControlScheme(JsonElement json)
        {
            name = Json.Text(json, "name");
            bindingGroup = Json.Text(json, "bindingGroup");
            devices = Json.Items(json, "devices")
                .Select(d => (Json.Text(d, "devicePath").Trim('<', '>'), Json.Flag(d, "isOptional"))).ToList();
        }

        public string name { get; }
        public string bindingGroup { get; }

        internal bool Lists(InputDevice device) => devices.Exists(r => device.MatchesLayout(r.layout));
    }

    /// <summary>One binding of a map: a control path, or a composite ("2DVector", "Dpad", "1DAxis") whose parts follow it.</summary>
    internal sealed class InputBinding
    {
        internal readonly List<InputBinding> parts = new List<InputBinding>();
        internal readonly string name, interactions, action;
        internal readonly bool isComposite, isPartOfComposite, is2D, normalize;
        readonly string layout, controlPath;

        /// <summary>
        /// The binding's groups and processors are not read, whereas Unity masks bindings by the
        /// chosen control scheme's group and applies processors such as invert or deadzones.
        /// </summary>
        internal InputBinding(JsonElement json)
        {
            name = Json.Text(json, "name");
            string path = Json.Text(json, "path");
            interactions = Json.Text(json, "interactions");
            action = Json.Text(json, "action");
            isComposite = Json.Flag(json, "isComposite");
            isPartOfComposite = Json.Flag(json, "isPartOfComposite");
            if (isComposite)
            {
                string kind = path.Split('(')[0];
                is2D = !Json.Same(kind, "1DAxis");
                normalize = is2D && (Json.Param(path, "mode") ?? "0") == "0";
            }
            else InputHost.SplitPath(path, out layout, out controlPath);
        }

        /// <summary>The controls this path names on the devices (all devices when allowed is null).</summary>
        internal IEnumerable<InputControl> Controls(List<InputDevice> allowed)
        {
            if (layout == null) yield break;
            foreach (var device in InputHost.devices)
            {
                if (!device.MatchesLayout(layout) || (allowed != null && !allowed.Contains(device))) continue;
                var control = device.FindControl(controlPath);
                if (control != null) yield return control;
            }
        }
    }

    /// <summary>Small readers for the asset's JSON and its "Name(key=value,...)" parameter strings.</summary>
    internal static class Json
    {
        internal static string Text(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        internal static bool Flag(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;

        internal static IEnumerable<JsonElement> Items(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The value of key in "Name(key=value,other=value)", or null.</summary>
        internal static string Param(string text, string key)
        {
            int open = text.IndexOf('(');
            if (open < 0) return null;
            foreach (var pair in text.Substring(open + 1).TrimEnd(')').Split(','))
            {
                var kv = pair.Split('=');
                if (kv.Length == 2 && Same(kv[0].Trim(), key)) return kv[1].Trim();
            }
            return null;
        }

        internal static float Number(string text, float fallback) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : fallback;
    }
}
