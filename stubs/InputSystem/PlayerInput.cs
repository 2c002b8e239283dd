// Stand-in for the Input System's PlayerInput component: holds the actions asset, the current action map and control scheme.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// While enabled, enables its asset's current map (defaultActionMap, or the first map). A second
    /// PlayerInput on the same asset takes a copy of it. SwitchCurrentControlScheme(devices) pairs the
    /// devices (plus the scheme's other required ones) so the actions read only them; an unpaired
    /// PlayerInput switches scheme to one listing a device whose controls just moved.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        internal static readonly List<PlayerInput> active = new List<PlayerInput>();
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultActionMap;
        InputActionMap m_CurrentActionMap;
        string m_CurrentControlScheme;
        List<InputDevice> m_PairedDevices;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                bool on = active.Contains(this);
                if (on) Deactivate();
                m_Actions = value;
                if (on) Activate();
            }
        }

        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
        public InputActionMap currentActionMap => m_CurrentActionMap;
        public string currentControlScheme => m_CurrentControlScheme;

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            m_CurrentActionMap?.Disable();
            m_CurrentActionMap = m_Actions.FindActionMap(mapNameOrId, true);
            if (active.Contains(this)) m_CurrentActionMap.Enable();
        }

        public bool SwitchCurrentControlScheme(params InputDevice[] devices)
        {
            m_PairedDevices = new List<InputDevice>(devices);
            bool found = false;
            foreach (var scheme in m_Actions != null ? m_Actions.controlSchemes : new InputControlScheme[0])
            {
                if (!System.Array.TrueForAll(devices, d => scheme.Lists(d))) continue;
                found = true;
                m_CurrentControlScheme = scheme.name;
                foreach (var (layout, optional) in scheme.devices)
                {
                    if (optional || m_PairedDevices.Exists(d => d.MatchesLayout(layout))) continue;
                    var device = InputHost.devices.Find(d => d.MatchesLayout(layout));
                    if (device != null) m_PairedDevices.Add(device);
                }
                break;
            }
            if (m_Actions != null) m_Actions.pairedDevices = m_PairedDevices;
            return found;
        }

        void OnEnable()
        {
            active.Add(this);
            Activate();
        }

        void OnDisable()
        {
            Deactivate();
            active.Remove(this);
        }

        void Activate()
        {
            if (m_Actions == null) return;
            if (active.Exists(p => p != this && p.m_Actions == m_Actions)) m_Actions = m_Actions.Clone();
            if (m_PairedDevices == null)
            {
                foreach (var scheme in m_Actions.controlSchemes)
                {
                    if (!scheme.devices.TrueForAll(r => r.optional || InputHost.devices.Exists(d => d.MatchesLayout(r.layout)))) continue;
                    m_CurrentControlScheme = scheme.name;
                    break;
                }
            }
            // Until SwitchCurrentControlScheme is called, no devices are paired and the asset's
            // actions read every device, whereas Unity pairs the chosen scheme's devices to the
            // player on enable.
            m_Actions.pairedDevices = m_PairedDevices;
            if (m_CurrentActionMap == null || m_CurrentActionMap.asset != m_Actions)
                m_CurrentActionMap = string.IsNullOrEmpty(m_DefaultActionMap)
                    ? (m_Actions.actionMaps.Count > 0 ? m_Actions.actionMaps[0] : null)
                    : m_Actions.FindActionMap(m_DefaultActionMap, true);
            m_CurrentActionMap?.Enable();
        }

        void Deactivate()
        {
            if (m_Actions != null) m_Actions.Disable();
        }

        /// <summary>Called by InputHost.BeginFrame with the devices whose controls moved this frame.</summary>
        internal static void SwitchSchemesForUse(List<InputDevice> used)
        {
            foreach (var player in active)
            {
                if (player.m_PairedDevices != null || player.m_Actions == null) continue;
                foreach (var device in used)
                {
                    var current = player.m_Actions.controlSchemes.FirstOrDefault(s => s.name == player.m_CurrentControlScheme);
                    if (current.name != null && current.Lists(device)) continue;
                    foreach (var scheme in player.m_Actions.controlSchemes)
                    {
                        if (!scheme.Lists(device)) continue;
                        // Only the scheme name changes; unlike Unity's auto-switch, no devices are
                        // paired and no controls-changed notification goes out.
                        player.m_CurrentControlScheme = scheme.name;
                        break;
                    }
                }
            }
        }
    }
}
