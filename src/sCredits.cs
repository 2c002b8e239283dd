/*
 * Lays out credit entries in a desktop window, each a description with its names, and returns each
 * entry's height so the caller can stack them.
 */
using UnityEngine;

public class sCredits : MonoBehaviour
{
    MiniRenderer R;
    DesktopDotExe M;

    [System.Serializable]
    public class Credit
    {
        public string[] names;
        public string description;
    }

    public Credit[] credits;

    public void FrameUpdate(DesktopDotExe.WindowView view)
    {
        this.M = view.M;
        this.R = view.R;

        var rect = new Rect(view.position * 8, view.size * 8);
        rect.y += 16;

        float y = rect.y;

        for (int i = 0; i < credits.Length; i++)
        {
            float x = rect.x + rect.width / 2;
            y += DrawCredit(R, credits, i, x, y);
        }
    }

    public static float DrawCredit(MiniRenderer R, Credit[] credits, int index, float x, float y)
    {
        var credit = credits[index];
        // The description is right-aligned left of centre and the names stack at x, 10 pixels
        // apart.
        R.put(credit.description, x - credit.description.Length * 8 - 8, y);
        for (int i = 0; i < credit.names.Length; i++)
        {
            R.put(credit.names[i], x, y + i * 10);
        }
        // Height is 10 per name plus a 4 pixel gap, e.g. 3 names give 34.
        return credit.names.Length * 10 + 4;
    }

    public static float DrawCreditCentered(MiniRenderer R, Credit[] credits, int index, float x, float y)
    {
        var credit = credits[index];
        var useOldFont = LocalizationDictionary.localization.useOldFont;
        // The old font flag is switched off only while this entry draws and restored after.
        LocalizationDictionary.localization.useOldFont = false;
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        R.fput(LocalizationDictionary.Translate(credit.description), x, y, 0, 13);
        for (int i = 0; i < credit.names.Length; i++)
        {
            R.fput(credit.names[i], x, y + 16 + i * 12, 0, 13);
        }
        LocalizationDictionary.localization.useOldFont = useOldFont;
        // 16 for the translated description, 12 per untranslated name and 4 of gap, e.g. 2 names
        // give 44.
        return credit.names.Length * 12 + 4 + 16;
    }
}
