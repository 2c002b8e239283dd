// Stand-in for Unity's asset objects (UnityEngine core module): ScriptableObject and TextAsset.
using System;

namespace UnityEngine
{
    /// <summary>A data asset of the game's own type.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            GameObject.FillSerializedDefaults(o);
            return o;
        }
    }

    /// <summary>A text file asset.</summary>
    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text => content;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(content);
        public override string ToString() => content;
    }
}
