/*
 * Keeps a single persistent cheat tracker that appends the names of keys pressed while paused to a
 * fixed-length buffer and, once per second of unscaled time, flags each cheat whose code appears
 * in it. Other scripts query the flags through the static HasCheat overloads, which can also
 * consume a cheat.
 */
using System.Linq;
using UnityEngine;

public class sCheatManager : MonoBehaviour
{
    public static sCheatManager cheats;

    float timer;

    [SerializeField] bool[] cheatsEnabled;

    bool[] cheatsJustEnabled;

    public string typingBuffer = "easycoexe";

    public int bufferLength = 9;

    string[] cheatKeys = new string[]
    { "empty1", "devdotexe", "easycoexe", "refuelcar", "realtime",
    "catenergy", "retry", "empty2", "easyrally", "trueres", "debug", "manual", "mirror"};

    /// <summary>
    /// Indices into cheatKeys by their code, for HasCheat(int).
    /// </summary>
    public static class CheatCode
    {
        public const int MIRROR = 12;
    }

    void Awake()
    {
        if (cheats != null)
        {
            Destroy(gameObject);
            return;
        }

        cheats = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        cheatsEnabled = new bool[cheatKeys.Length];
        cheatsJustEnabled = new bool[cheatKeys.Length];
    }

    void Update()
    {
        if (!PauseSystem.paused)
        {
            return;
        }

        foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(key))
            {
                typingBuffer = typingBuffer + key.ToString();
                // Only the last bufferLength characters are kept; key names such as Alpha1 add
                // several characters per press.
                typingBuffer = typingBuffer.Substring(typingBuffer.Length - bufferLength, bufferLength);
            }
        }

        timer += Time.unscaledDeltaTime;

        if (timer < 1f)
        {
            return;
        }

        timer = 0f;

        // When the code at index 0 is active every flag is dropped, then the loop below re-enables
        // those still in the buffer, so codes that have scrolled out turn off.
        if (cheatsEnabled[0])
        {
            for (int i = 0; i < cheatsEnabled.Length; i++)
            {
                cheatsEnabled[i] = false;
            }
        }

        for (int i = 0; i < cheatKeys.Length; i++)
        {
            // Matching ignores case and may occur anywhere in the buffer.
            if (typingBuffer.Contains(cheatKeys[i], System.StringComparison.OrdinalIgnoreCase))
            {
                if (!cheatsEnabled[i])
                {
                    Debug.Log(cheatKeys[i] + " cheat activated");
                }
                cheatsEnabled[i] = true;
            }
        }
    }

    public static bool HasCheat(int index, bool clearCheat = false)
    {
        bool toReturn = cheats.cheatsEnabled[index];
        if (toReturn && clearCheat)
        {
            // Resetting the buffer keeps the consumed code from being matched again at the next
            // scan.
            cheats.typingBuffer = "easycoexe";
            cheats.cheatsEnabled[index] = false;
        }
        return toReturn;
    }

    /// <summary>
    /// A name not in cheatKeys still counts while it is in the buffer; otherwise the flag of the
    /// last matching index is used, and an unknown name returns false.
    /// </summary>
    public static bool HasCheat(string cheat, bool clearCheat = false)
    {
        if (cheats.typingBuffer.Contains(cheat, System.StringComparison.OrdinalIgnoreCase))
        {
            if (clearCheat)
            {
                cheats.typingBuffer = "easycoexe";
            }
            Debug.Log(cheat);
            return true;
        }

        int index = -1;

        for (int i = 0; i < cheats.cheatKeys.Length; i++)
        {
            if (cheats.cheatKeys[i] == cheat)
            {
                index = i;
            }
        }

        if (index == -1)
        {
            return false;
        }

        return HasCheat(index, clearCheat);
    }
}
