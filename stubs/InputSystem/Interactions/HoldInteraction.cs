// Stand-in for the Input System's Hold interaction (UnityEngine.InputSystem.Interactions): its duration, read from the asset.
using System;

namespace UnityEngine.InputSystem.Interactions
{
    /// <summary>"Hold" or "Hold(duration=s)" in an action's or binding's interactions: performed after s seconds held (0.4 by default).</summary>
    internal sealed class HoldInteraction
    {
        internal float duration = 0.4f;

        /// <summary>The hold named in an interactions string such as "Hold(duration=1),Tap", or null.</summary>
        internal static HoldInteraction Parse(string interactions)
        {
            int at = interactions.IndexOf("Hold", StringComparison.OrdinalIgnoreCase);
            if (at < 0) return null;
            string hold = interactions.Substring(at);
            int close = hold.IndexOf(')');
            if (hold.Length > 4 && hold[4] == '(' && close > 0) hold = hold.Substring(0, close + 1);
            else hold = "Hold";
            return new HoldInteraction { duration = Json.Number(Json.Param(hold, "duration"), 0.4f) };
        }
    }
}
