// Stand-in for Unity's PlayerPrefs (UnityEngine core module): kept in memory and in one file.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Named ints, floats and strings that outlive the program, in a file under <see cref="folder"/>.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        /// <summary>Where the file lives; the host may set it (tests point it at a temporary folder).</summary>
        public static string folder = Path.Combine(Path.GetTempPath(), "game-playerprefs");

        static string FilePath => Path.Combine(folder, "playerprefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split('\t');
                    if (parts.Length < 3) continue;
                    string key = Unescape(parts[1]), raw = Unescape(parts[2]);
                    values[key] = parts[0] == "i" ? int.Parse(raw, CultureInfo.InvariantCulture)
                        : parts[0] == "f" ? float.Parse(raw, CultureInfo.InvariantCulture) : (object)raw;
                }
                return values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllLines(FilePath, Values.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Escape(p.Key) + "\t" +
                Escape(System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        /// <summary>Forgets what is in memory; the file is read again on the next access.</summary>
        internal static void Reset() => values = null;
    }
}
