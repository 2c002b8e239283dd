// Stand-in for Unity's AudioMixer and AudioMixerGroup (UnityEngine.Audio): groups by name, values by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    /// <summary>A mixer the host makes with its groups; exposed parameters keep the values set.</summary>
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>Host helper: a mixer with one group per path, e.g. "Master", "Master/SFX".</summary>
        public static AudioMixer Create(params string[] groupPaths)
        {
            var mixer = new AudioMixer();
            foreach (var path in groupPaths)
                mixer.groups.Add(new AudioMixerGroup(mixer, path));
            return mixer;
        }

        /// <summary>Groups whose path contains subPath, in the order they were added.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.Where(g => g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    /// <summary>A named group of a mixer.</summary>
    public class AudioMixerGroup : Object
    {
        internal readonly string path;

        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            this.path = path;
            int slash = path.LastIndexOf('/');
            name = slash >= 0 ? path.Substring(slash + 1) : path;
        }

        public AudioMixer audioMixer { get; }
    }
}
