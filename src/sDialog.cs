/*
 * Plays multi-line dialog. DoDialog splits the text into non-empty lines and starts a coroutine
 * that reveals each line letter by letter, voicing letters through LetterToSpeech, then waits for
 * a press before the next line. FrameUpdate draws the revealed text, plus a bobbing prompt once a
 * line is done. Continue and Skip come from Update polling or input callbacks, and they only set
 * continuePressed, which the coroutine consumes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.InputSystem;

public class sDialog : MonoBehaviour
{
    private MiniRenderer R;
    private sHUD hud;
    AudioSource source;

    public float lettersPerSecond = 8;
    public int textBoxWidth = 32;
    public int textBoxHeight = 4;

    public bool dialogStarted = false;
    public bool lineComplete = false;
    public string currentLine;
    /// <summary>
    /// Counts the characters shown; it becomes -1 when a line finishes and is passed as fput's last
    /// argument.
    /// </summary>
    public int lettersRevealed = 0;
    /// <summary>
    /// When true, Speak voices only vowels and every third non-letter; it is set back to true when
    /// a dialog ends.
    /// </summary>
    public bool vowelsOnly = true;

    /// <summary>
    /// Set by Continue or Skip and cleared by the coroutine, so one press either ends a reveal
    /// early or advances past a completed line.
    /// </summary>
    bool continuePressed = false;

    private AudioClip currentVoice;

    [Serializable]
    public class Dialog{
        [TextArea(2, 10)]
        public string text;

        public Dialog(string text)
        {
            this.text = text;
        }
    }

    void Start()
    {
        hud = GetComponentInParent<sHUD>();
        R = GetComponentInParent<MiniRenderer>();
        if (R == null) R = GetComponent<MiniRenderer>();
        source = GetComponent<AudioSource>();
    }

    void Update() {
        if (sInputManager.players[0].selectPressed)
        {
            Continue();
        }

        if (sInputManager.players[0].backPressed)
        {
            Skip();
        }
    }

    public void Init(MiniRenderer R)
    {

    }

    public void FrameUpdate()
    {
        if (!dialogStarted) return;
        if (hud) hud.dayNightCycle.SetTemperatureBuff(1);

        float startDescent = 64;

        // The box is textBoxWidth*8 pixels wide and centred; with 32 it is 256 wide, starting 128
        // pixels left of centre.
        R.fput(currentLine, R.width / 2 - textBoxWidth * 4, startDescent, textBoxWidth * 8, 13, 13, lettersRevealed);

        if (lineComplete)
        {
            // The prompt sits at the box's right edge, textBoxHeight*8+8 below the top (64+32+8 =
            // 104 for a height of 4), and bobs ±2 pixels.
            R.spr(24, 0, R.width / 2 + textBoxWidth * 4, startDescent + textBoxHeight * 8 + 8 + Mathf.Sin(Time.time * 4) * 2, 8, 8);
        }
    }

    public void DoDialog(string text, AudioClip voice)
    {
        // A second call while a dialog runs is dropped, not queued.
        if (dialogStarted) return;
        currentVoice = voice;
        source.clip = voice;

        // Normalising CRLF first stops carriage returns from staying in lines; empty lines are
        // then skipped.
        text = text.Replace("\r\n", "\n");
        string[] lines = text.Split("\n", StringSplitOptions.None);

        List<Dialog> dialog = new List<Dialog>();
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i] == "") continue;
            else dialog.Add(new Dialog(lines[i]));
        }

        StartCoroutine(DoDialog(dialog));
    }

    IEnumerator DoDialog(List<Dialog> lines)
    {
        dialogStarted = true;

        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].text;
            int letters = line.Length;
            
            lineComplete = false;

            currentLine = line;

            lettersRevealed = 0;

            for (int j = 0; j < letters; j++)
            {
                lettersRevealed = j + 1;

                // A press during the reveal only completes the line, and it is consumed here so
                // advancing needs a fresh press.
                if (continuePressed)
                {
                    continuePressed = false;
                    break;
                }

                Speak();
                // At 8 letters per second, each character takes 0.125 seconds.
                yield return new WaitForSeconds(1 / lettersPerSecond);
            }
            source.Stop();

            currentLine = line;

            lettersRevealed = -1;

            yield return new WaitForSeconds(0.2f);
            lineComplete = true;

            // Waits while the HUD's results are paying; with no HUD it passes at once.
            yield return new WaitUntil(() => !hud || !hud.results.paying);

            // A press made during the 0.2-second pause or the payment wait is still latched, so it
            // passes this wait immediately.
            yield return new WaitUntil(() => continuePressed);

            continuePressed = false;

            currentLine = "";
        }

        vowelsOnly = true;
        lineComplete = true;
        dialogStarted = false;

        yield break;
    }

    public void Speak()
    {
        if (currentVoice == null || currentLine.Length < 1) return;
        // Reads the latest revealed character; Max keeps the index at 0 if lettersRevealed is 0 or
        // -1.
        char letter = currentLine[Mathf.Max(0, lettersRevealed - 1)];
        string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        if (alphabet.Contains(letter))
        {
            if (vowelsOnly && !"AEIOUYaeiouy".Contains(letter)) return;
        }
        else
        {
            // Non-letters such as spaces are voiced as a random letter; with vowelsOnly, only when
            // lettersRevealed is a multiple of 3, so position 6 speaks and position 7 does not.
            if (vowelsOnly) if (lettersRevealed % 3 != 0) return;
            letter = alphabet[UnityEngine.Random.Range(0, alphabet.Length)];
        }

        LetterToSpeech.ReadLetters(source, Char.ToLower(letter));
    }

    private void PlayClip(float pitch)
    {
        source.pitch = pitch;
        source.PlayOneShot(currentVoice);
    }

    /// <summary>
    /// Greedily appends words while the current line's length plus the next word's fits w,
    /// otherwise starts a new line; "a bb ccc" with w=4 gives "\na bb\nccc", always with a leading
    /// newline.
    /// </summary>
    public string FormatLine(string input, float w)
    {
        string[] words = input.Split(" ");
        string line = words[0];
        string output = "";

        for (int i = 1; i < words.Length; i++)
        {
            if (line.Length + words[i].Length <= w)
            {
                line += " " + words[i];
            }
            else
            {
                output += "\n" + line;
                line = words[i];
            }
        }

        return output + "\n" + line;
    }

    public void Continue()
    {
        if (dialogStarted && !PauseSystem.paused) continuePressed = true;
    }

    public void Skip()
    {
        if (dialogStarted && !PauseSystem.paused) continuePressed = true;
    }

    /// <summary>
    /// Only the performed phase acts, so started and canceled callbacks of the same press do not
    /// trigger it again.
    /// </summary>
    public void ContinuePressed(InputAction.CallbackContext context)
    {
        if (context.performed) Continue();
    }

    public void SkipPressed(InputAction.CallbackContext context)
    {
        if (context.performed) Skip();
    }
}
