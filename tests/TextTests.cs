using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Dialog boxes, text drawing and localisation.</summary>
public class TextTests : ScreenRig
{
    [Fact]
    public void DialogRevealsVoicedLettersAndSelectOrBackSkipAndAdvance()
    {
        Player();
        Localization();
        Pause();
        var hud = new GameObject("HUD");
        hud.SetActive(false);
        var R = Renderer(hud);
        hud.AddComponent<DummyHud>();
        var box = new GameObject("Dialog");
        box.transform.SetParent(hud.transform);
        var voice = box.AddComponent<AudioSource>();
        var dialog = box.AddComponent<sDialog>();
        hud.SetActive(true);
        EngineLoop.Step();

        dialog.DoDialog("hello\nbye", AudioClip.Create("voice", 44100 * 60, 1, 44100, false));
        EngineLoop.Step(10);
        // Two letters at 8 a second; only the vowel "e" is voiced, from 2 s into the clip.
        Assert.Equal("he", TextAt(R, 32, 67));
        Assert.True(voice.isPlaying);
        Assert.InRange(voice.time, 2f, 2.2f);

        Tap("<Keyboard>/enter");
        EngineLoop.Step(20);
        Assert.Equal("hello", TextAt(R, 32, 67));
        Assert.False(voice.isPlaying);
        Assert.True(dialog.lineComplete);
        // The continue marker bobs under the box's right edge.
        Assert.Equal(24, SourceAt(R, 288, 107)?.Item1);

        Tap("<Keyboard>/enter");
        EngineLoop.Step(2);
        Assert.Equal("b", TextAt(R, 32, 67));
        Tap("<Keyboard>/backspace");
        EngineLoop.Step(20);
        Assert.Equal("bye", TextAt(R, 32, 67));
        Tap("<Keyboard>/backspace");
        Assert.False(dialog.dialogStarted);
        Assert.Equal("", TextAt(R, 32, 67));
        Assert.Empty(errors);
    }

    [Fact]
    public void FancyTextWrapsAlignsAndSpacesInBothFonts()
    {
        var localization = Localization();
        var R = Renderer(new GameObject("Screen"));
        // Legacy 8x8 font: 3 px lower, lines 9 apart, chunks wrap before reaching the width.
        Assert.Equal(24f, R.fput("ab cd ef", 0, 20, 40));
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        R.fput("abcd", 100, 60);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;
        R.fput("abcd", 100, 80);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fontOptions.mono = true;
        R.fput("ab", 0, 100);
        R.fontOptions.mono = false;
        localization.useOldFont = false;
        R.fput("ab", 0, 120);
        R.Display();

        Assert.Equal(("ab ", "cd ", "ef"), (TextAt(R, 0, 23), TextAt(R, 0, 32), TextAt(R, 0, 41)));
        Assert.Equal(("abcd", "abcd"), (TextAt(R, 84, 63), TextAt(R, 68, 83)));
        // Mono cells are 12 px with the glyph centred, and upper case.
        Assert.Equal(((8, 8), (16, 8)), (SourceAt(R, 2, 103, FontTag), SourceAt(R, 14, 103, FontTag)));
        // The font file's glyphs come from the fancy sheet, with no legacy offset.
        Assert.Equal(((8, 16), (16, 16)), (SourceAt(R, 0, 120, FancyTag), SourceAt(R, 8, 120, FancyTag)));
    }

    [Fact]
    public void TablesTranslateByLanguageAndFontHackSwapsTheFontForItsLanguages()
    {
        PlayerPrefs.SetInt("selectedLanguage", 2);
        var localization = Localization(
            new[] { new TextAsset("1,Good night,Buenas noches\n") },
            new[] { new TextAsset("ID,English,Deutsch\n1,Good night,Gute Nacht\n2,Map,Karte\n3,Yes,Ja,Oui\n") });
        var R = Renderer(new GameObject("Screen"));
        Assert.Equal("Gute Nacht", LocalizationDictionary.Translate("good night."));
        localization.selectedLanguage = 1;
        // A multi table appends to rows already known, so its first language is 2 there and 1 elsewhere.
        // A last column without a partner is skipped.
        Assert.Equal(("Buenas noches", "Karte", "Ja"), (LocalizationDictionary.Translate("Good night"), LocalizationDictionary.Translate("Map"), LocalizationDictionary.Translate("Yes")));

        var hack = Make<FontHack>("FontHack", f =>
        {
            f.fontLanguages = new[] { 2 };
            f.fontData = R.fontDataFile;
            f.fontSheet = Sheet(32);
        });
        localization.selectedLanguage = 2;
        EngineLoop.Step();
        R.fput("a", 0, 0);
        R.Display();
        Assert.True(hack.usingNewFont);
        Assert.Equal((8, 16), SourceAt(R, 0, 0, 32));

        localization.selectedLanguage = 1;
        EngineLoop.Step();
        R.fput("a", 0, 0);
        R.Display();
        Assert.Equal((8, 16), SourceAt(R, 0, 0, FancyTag));
    }
}
