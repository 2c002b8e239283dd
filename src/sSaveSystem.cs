using UnityEngine;

/// <summary>
/// The save store of one save slot. Each save-slot prefab carries one; the one instantiated is the
/// instance, kept across scene loads, and the static calls read and write its slot. Values go to
/// PlayerPrefs at once, under keys prefixed by saveName, so a write lasts even when the instance is
/// destroyed right after and slots never see each other's values. With no instance there is no
/// slot: getters answer their default and writes are dropped.
/// </summary>
public class sSaveSystem : MonoBehaviour
{
    public static sSaveSystem instance;

    /// <summary>
    /// Names the slot in PlayerPrefs, e.g. "File1" keeps "deliveryMoney" as "File1_deliveryMoney".
    /// Under the bare name the slot lists the keys written, one a line, for ResetSaveData.
    /// </summary>
    public string saveName;

    void Awake()
    {
        // Set here, so the slot is readable as soon as the prefab is instantiated.
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        if (!instance)
            return defaultValue;
        return PlayerPrefs.GetInt(SlotKey(key), defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        if (!instance)
            return;
        Remember(key);
        PlayerPrefs.SetInt(SlotKey(key), value);
    }

    /// <summary>
    /// Ints and floats are kept apart, as in PlayerPrefs: a key written with SetFloat answers
    /// GetInt with the default.
    /// </summary>
    public static float GetFloat(string key, float defaultValue = 0f)
    {
        if (!instance)
            return defaultValue;
        return PlayerPrefs.GetFloat(SlotKey(key), defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        if (!instance)
            return;
        Remember(key);
        PlayerPrefs.SetFloat(SlotKey(key), value);
    }

    public static string GetString(string key, string defaultValue)
    {
        if (!instance)
            return defaultValue;
        return PlayerPrefs.GetString(SlotKey(key), defaultValue);
    }

    public static void SetString(string key, string value)
    {
        if (!instance)
            return;
        Remember(key);
        PlayerPrefs.SetString(SlotKey(key), value);
    }

    /// <summary>
    /// Kept as the int 1 or 0.
    /// </summary>
    public static bool GetBool(string key, bool defaultValue = false)
    {
        return GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetBool(string key, bool value)
    {
        SetInt(key, value ? 1 : 0);
    }

    /// <summary>
    /// Kept as three floats, key + ".x", ".y" and ".z".
    /// </summary>
    public static Vector3 GetVector3(string key, Vector3 defaultValue)
    {
        return new Vector3(GetFloat(key + ".x", defaultValue.x), GetFloat(key + ".y", defaultValue.y), GetFloat(key + ".z", defaultValue.z));
    }

    public static void SetVector3(string key, Vector3 value)
    {
        SetFloat(key + ".x", value.x);
        SetFloat(key + ".y", value.y);
        SetFloat(key + ".z", value.z);
    }

    public static bool HasKey(string key)
    {
        if (!instance)
            return false;
        return PlayerPrefs.HasKey(SlotKey(key));
    }

    public static void DeleteKey(string key)
    {
        if (!instance)
            return;
        PlayerPrefs.DeleteKey(SlotKey(key));
    }

    /// <summary>
    /// Empties the slot: every key it wrote is deleted, and so is its list of keys.
    /// </summary>
    public static void ResetSaveData()
    {
        if (!instance)
            return;
        foreach (string key in PlayerPrefs.GetString(instance.saveName, "").Split('\n'))
        {
            if (key.Length > 0)
                PlayerPrefs.DeleteKey(SlotKey(key));
        }
        PlayerPrefs.DeleteKey(instance.saveName);
    }

    static string SlotKey(string key)
    {
        return instance.saveName + "_" + key;
    }

    /// <summary>
    /// Adds the key to the slot's list, unless it is there already.
    /// </summary>
    static void Remember(string key)
    {
        string keys = PlayerPrefs.GetString(instance.saveName, "");
        if (("\n" + keys + "\n").Contains("\n" + key + "\n"))
            return;
        PlayerPrefs.SetString(instance.saveName, keys.Length > 0 ? keys + "\n" + key : key);
    }
}
