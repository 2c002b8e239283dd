using UnityEngine;

//This is used to do the minirenderer backup plan for foreign language support.
/*

It works by replacing the fonts in all the MiniRenderer.DrawFancyText calls in the game,
based on the language set in LocalizationDictionary
*/
public class FontHack : MonoBehaviour
{
    public int[] fontLanguages;//indexes in the localization dictionary of languages that need the foreign version of the font
    public TextAsset fontData;
    public Texture fontSheet;
    public bool usingNewFont;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Fonts are replaced only when the state changes. usingNewFont keeps the replacement from
        // running every frame.
        bool newFontShouldBeUsed = false;
        //if any of the fontLanguages are being used then new font should be used
        for (int i = 0; i < fontLanguages.Length; i++)
        {
            if (fontLanguages[i] == LocalizationDictionary.localization.selectedLanguage)
            {
                newFontShouldBeUsed = true;
            }
        }
        //do the space taking hack
        if (newFontShouldBeUsed && !usingNewFont)
        {
            usingNewFont = true;
            FindAndReplaceFonts(false);
        }
        //do the space restoring hack
        else if (!newFontShouldBeUsed && usingNewFont)
        {
            usingNewFont = false;
            FindAndReplaceFonts(true);
        }
    }

    /// <summary>
    /// Acts only on MiniRenderers that exist at the moment of the switch. Those created later are
    /// not touched here. A reset gives each renderer back its own font data and sheet.
    /// </summary>
    public void FindAndReplaceFonts(bool reset)
    {
        MiniRenderer[] miniRenderers = GameObject.FindObjectsByType<MiniRenderer>(FindObjectsSortMode.None);
        for (int i = 0; i < miniRenderers.Length; i++)
        {
            if (!reset)
            {
                miniRenderers[i].ReplaceFancyText(fontData, fontSheet);
            }
            else
            {
                miniRenderers[i].ReplaceFancyText(miniRenderers[i].fontDataFile, miniRenderers[i].fancyFontSheet);
            }
        }
        Debug.Log("Switched fonts");
    }
}
