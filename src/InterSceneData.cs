using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data carried in memory from one scene to the next (elevator arrivals, intercity deliveries,
/// deaths, scene connections, the camera mode). The instance is kept across scene loads and made by
/// the first Set; destroying it clears the data. While there is none, getters answer their default.
/// </summary>
public class InterSceneData : MonoBehaviour
{
    public static InterSceneData instance;

    Dictionary<string, object> values = new Dictionary<string, object>();

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static int GetInt(string key, int defaultValue)
    {
        return Get(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        Set(key, value);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return Get(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        Set(key, value);
    }

    public static string GetString(string key, string defaultValue)
    {
        return Get(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        Set(key, value);
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        return Get(key, defaultValue);
    }

    public static void SetBool(string key, bool value)
    {
        Set(key, value);
    }

    public static Vector3 GetVector3(string key, Vector3 defaultValue)
    {
        return Get(key, defaultValue);
    }

    public static void SetVector3(string key, Vector3 value)
    {
        Set(key, value);
    }

    /// <summary>
    /// A value of another type under the key answers the default.
    /// </summary>
    static T Get<T>(string key, T defaultValue)
    {
        if (instance && instance.values.TryGetValue(key, out object value) && value is T found)
            return found;
        return defaultValue;
    }

    static void Set(string key, object value)
    {
        if (!instance)
            new GameObject("InterSceneData").AddComponent<InterSceneData>();
        instance.values[key] = value;
    }
}
