using System.Collections.Generic;
using System.Text.RegularExpressions;  //needed for regex
using UnityEngine;
using UniCSV;

// Localization data is a dictionary of key / value pairs, where the keys are the source texts lowercased
// and then stripped of all whitespace and punctuation.
// That way you guarantee to have a valid key with low chance of accidental key collisions.

// So the data will go like this
// english version text = dictionary["search sb"]        [0]
// spanish or french or whatever = dictionary["search sb"] [1]

// The CSV data is set up in the dictionary first thing in Awake.

//With this done, any class that needs to get a localization can call
//"LocalizationDictionary.Translate(text);"
//Translate is static, so there's no need to look for a specific instance.
//Like this:
//foreach(ArticleLine line in n.process.lines)
//{
//   string localized = LocalizationDictionary.Translate(line.text)
//   R.DrawFancyText(localized);
//}
public class LocalizationDictionary : MonoBehaviour
{
    public static LocalizationDictionary localization;
    //simpleTables have a format like (ID, text) or (ID, 1337, yallo) if you use the comma replacement character
    //you can store single line conversations in here, useful for dynamic text strings we don't know ahead of time
    public TextAsset[] simpleTables;
    //multi tables allow having multiple languages in each string, just make a table with a column for each language
    //ID,English,Español,Francais
    //In MiniRenderer.cs the space is 3x as big 48 + 2 extra pixels spacing
    //In DialogueDatabase.cs the space is 2.5 * 16 = 40tp, fontsScale is usually 1
    [Header("NPC dialog ORDER MATTERS")]
    public TextAsset[] multiTables;
    [HideInInspector]
    public Dictionary<string, List<string>> localizationDictionary;
    /// <summary>
    /// Awake overwrites this with the saved preference, which defaults to 0.
    /// </summary>
    public int selectedLanguage = 1;
    public bool useOldFont = true;
    void Awake()
    {
        // The first instance stays as the singleton. Later copies destroy themselves before
        // loading any tables.
        if (localization == null)
        {
            localization = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        localizationDictionary = new Dictionary<string, List<string>>();
        for (int i = 0; i < simpleTables.Length; i++)
        {
            SetupSimpleTable(simpleTables[i]);
        }
        for (int i = 0; i < multiTables.Length; i++)
        {
            SetupMultiTable(multiTables[i]);
        }
        selectedLanguage = PlayerPrefs.GetInt("selectedLanguage", 0);
        useOldFont = PlayerPrefs.GetInt("oldFontUsage", 1) == 1;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public static string Translate(string input)
    {

        string sanitized = SimplifyString(input);
        // Unknown keys return the input unchanged. A known key needs selectedLanguage below its
        // entry count.
        if (!localization.localizationDictionary.ContainsKey(sanitized))
        {
            return input;
        }
        return localization.localizationDictionary[sanitized][localization.selectedLanguage];
    }

    public static bool LegacyFont()
    {
        // True only for language 0 with the old-font preference on.
        return localization.useOldFont && localization.selectedLanguage == 0;
    }
    void SetupSimpleTable(TextAsset table)
    {
        List<List<string>> tableData = CsvParser.ParseFromString(table.text, false, true);
        for (int i = 0; i < tableData.Count; i++)
        {
            // The key and entry 0 both come from column 1, so language 0 returns the source text.
            // For example, the row "x, Hello there!, Hola" gives "hellothere" → ["Hello there!",
            // "Hola"]. A repeated key replaces the earlier row.
            string id = SimplifyString(tableData[i][1]);
            localizationDictionary[id] = new List<string>();
            for (int j = 1; j < tableData[i].Count; j++)
            {
                string content = tableData[i][j];
                // Convert Windows line endings
                content = content.Replace("\r\n", "\n");
                content = content.Replace("\n ", "\n");
                localizationDictionary[id].Add(content);
            }
        }
    }
    void SetupMultiTable(TextAsset table)
    {
        List<List<string>> tableData = CsvParser.ParseFromString(table.text, true, true);
        for (int i = 0; i < tableData.Count; i++)
        {
            // Columns come in pairs: source text in odd columns 1, 3, …, translation in the column
            // after; a last column without a partner is skipped. An existing key gets only the
            // translation appended, so the table order decides language indexes.
            for (int j = 1; j + 1 < tableData[i].Count; j += 2)
            {

                string id = SimplifyString(tableData[i][j]);
                if (localizationDictionary.ContainsKey(id))
                {
                    localizationDictionary[id].Add(tableData[i][j + 1]);
                }
                else
                {
                    localizationDictionary[id] = new List<string>() { tableData[i][j], tableData[i][j + 1] };
                }
            }
        }
    }

    /// <summary>
    /// Lowercases, then drops every non-word character. For example, "Search, SB!" becomes
    /// "searchsb", so texts that differ only in case or punctuation share a key.
    /// </summary>
    public static string SimplifyString(string input)
    {
        //removes all whitespace and punctuation
        return sWhitespaceAndPunctuation.Replace(input.ToLower(), "");
    }

    private static readonly Regex sWhitespaceAndPunctuation = new Regex("[^\\w]");
}
