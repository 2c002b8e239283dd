/*
 * Checks that the static localization dictionary translates rows of a simple CSV table into the
 * language saved in PlayerPrefs and passes unknown text through unchanged.
 */
using UnityEngine;
using Xunit;

public class LocalizationTests : EngineTest
{
    [Fact]
    public void TranslatesKnownRowsByLanguageAndKeepsUnknownText()
    {
        // Clearing the static instance lets the newly made dictionary take over and load its
        // tables.
        LocalizationDictionary.localization = null;
        PlayerPrefs.SetInt("selectedLanguage", 1);
        Make<LocalizationDictionary>("Localization", l =>
        {
            l.simpleTables = new[] { new TextAsset("x,\"Hello, there!\",\"Hola, amigo\"\ny,Good night,Buenas noches\n") };
            l.multiTables = new TextAsset[0];
        });

        // Matching ignores case and punctuation, so "hello there" finds the quoted cell "Hello,
        // there!" and "Good Night!" finds "Good night".
        Assert.Equal("Hola, amigo", LocalizationDictionary.Translate("hello there"));
        Assert.Equal("Buenas noches", LocalizationDictionary.Translate("Good Night!"));
        Assert.Equal("Not in any table", LocalizationDictionary.Translate("Not in any table"));
    }
}
