// Stand-in for Unity's Animator (UnityEngine animation module): keeps parameters and the state played, fires no events.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps parameters by name and the last state played; animates nothing.</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        string stateName = "";

        public void SetBool(string name, bool value) => bools[name] = value;

        /// <summary>Also reads a trigger, as Unity's GetBool does.</summary>
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;

        public void SetTrigger(string name) => bools[name] = true;

        public void Play(string stateName) => this.stateName = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName);

        /// <summary>A clone gets its own parameters, copied from the original.</summary>
        internal override void OnStandInAdded() => bools = new Dictionary<string, bool>(bools);
    }

    /// <summary>The state an Animator was last told to play.</summary>
    public struct AnimatorStateInfo
    {
        readonly string name;

        internal AnimatorStateInfo(string name) { this.name = name; }

        public bool IsName(string name) => this.name == name;
    }
}
