/*
 * Draws bitmap-font text by passing each glyph's sheet rectangle and screen position to R.spr,
 * word-wrapped at a maximum width with left, centred or right alignment and an optional fixed-cell
 * mode. The constructor parses glyph metrics from an XML font description and also builds a fixed
 * 8x8 grid table, which put uses instead when LocalizationDictionary.LegacyFont() is true. put
 * splits the text into measured chunks, GetWidths replays put's row breaking to record each row's
 * width under its y, and put reads those widths back to shift aligned rows while drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Linq;

public class sFancyText
{
    private MiniRenderer R;
    private XmlDocument fontInfo;

    /// <summary>
    /// sx, sy, sw and sh come from the XML x, y, width and height, xo and yo from the offsets, and
    /// xa from xadvance. w is the proportional advance, and mw and mo are the fixed-cell width and
    /// centring offset.
    /// </summary>
    public class CharInfo
    {
        public int id;
        public int sx;
        public int sy;
        public int sw;
        public int sh;
        public int xo;
        public int yo;
        public int xa;
        public int w;
        public int mw, mo;

        public CharInfo(int id, int sx, int sy, int sw, int sh, int xo, int yo, int xa)
        {
            this.id = id;
            this.sx = sx;
            this.sy = sy;
            this.sw = sw;
            this.sh = sh;
            this.xo = xo;
            this.yo = yo;
            this.xa = xa;

            w = xa;

            // Four specific ids get 4 more units of advance than xadvance gives.
            if (id == 12289) w += 4;
            if (id == 12290) w += 4;

            if (id == 65311) w += 4;
            if (id == 65281) w += 4;

            int monoSpacing = 6;

            // Rounds w up to a multiple of 6, with 6 as the minimum, then centres the glyph in
            // that cell: w 8 gives mw 12 and mo 2, and w 0 gives mw 6 and mo 3.
            mw = Mathf.Max(monoSpacing, Mathf.CeilToInt(w / (float)monoSpacing) * monoSpacing);
            mo = (int)(mw / 2f - w / 2f);
        }
    }

    public class FontOptions
    {
        public bool mono;
        public Alignment alignment;

        public enum Alignment
        {
            left, center, right
        }

        public FontOptions()
        {
        }
    }

    /// <summary>
    /// The XML glyphs and the grid glyphs (ids 32 to 127) are both keyed by character code, and put
    /// indexes them with a char.
    /// </summary>
    Dictionary<int, CharInfo> charInfo;
    Dictionary<int, CharInfo> altCharInfo;
    Texture fontSheet;
    /// <summary>
    /// Read on every put call; a new instance has mono false and left alignment.
    /// </summary>
    public FontOptions fontOptions;

    public sFancyText(MiniRenderer R, TextAsset fontInfoFile, Texture fontSheet)
    {
        this.fontSheet = fontSheet;
        fontInfo = new XmlDocument();
        fontInfo.LoadXml(fontInfoFile.text);
        ParseFontInfo();
        ParseFontInfoAlt();
        fontOptions = new FontOptions();
        this.R = R;
    }

    void ParseFontInfo()
    {
        charInfo = new Dictionary<int, CharInfo>();
        // Each char node needs all eight attributes as integers, or parsing throws; a repeated id
        // makes Add throw.
        XmlNodeList charNodes = fontInfo.SelectNodes("font/chars/char");
        for (int i = 0; i < charNodes.Count; i++)
        {
            XmlAttributeCollection attributes = charNodes.Item(i).Attributes;
            CharInfo ci = new CharInfo(
                int.Parse(attributes["id"].Value),
                int.Parse(attributes["x"].Value),
                int.Parse(attributes["y"].Value),
                int.Parse(attributes["width"].Value),
                int.Parse(attributes["height"].Value),
                int.Parse(attributes["xoffset"].Value),
                int.Parse(attributes["yoffset"].Value),
                int.Parse(attributes["xadvance"].Value)
            );
            charInfo.Add(ci.id, ci);
        }
    }

    void ParseFontInfoAlt()
    {
        altCharInfo = new Dictionary<int, CharInfo>();
        for (int i = 0; i < 96; i++)
        {
            // Builds 96 cells of 8x8 in rows of 32. For example, id 65 is i 33 and comes from sx
            // 8, sy 8.
            CharInfo ci = new CharInfo(i + 32, (i % 32) * 8, (i / 32) * 8, 8, 8, 0, 0, 8);
            altCharInfo.Add(ci.id, ci);
        }
    }

    /// <summary>
    /// Checks only the item at index 2 of each localization entry, after SimplifyString. Each
    /// missing character counts once in the total, but every occurrence is logged with its string.
    /// </summary>
    public void FindMissingCharacters()
    {
        List<string[]> missingStrings = new List<string[]>();
        string missingChars = "";

        LocalizationDictionary lDict = LocalizationDictionary.localization;

        foreach (string key in lDict.localizationDictionary.Keys)
        {
            for (int i = 0; i < lDict.localizationDictionary[key].Count; i++)
            {
                if (i == 2)
                {
                    string str = lDict.localizationDictionary[key][i];
                    string simpleString = LocalizationDictionary.SimplifyString(str);

                    for (int c = 0; c < simpleString.Length; c++)
                    {
                        if (!charInfo.ContainsKey(simpleString[c]))
                        {
                            if (!missingChars.Contains(simpleString[c]))
                            {
                                missingChars += simpleString[c];
                            }

                            missingStrings.Add(new[] { str, simpleString[c].ToString() });
                        }
                    }
                }
            }
        }

        string debugString = "total missing chars - " + missingChars.Length + ": " + missingChars + "\n\n";

        foreach (string[] str in missingStrings)
        {
            debugString += "string:\n" + str[0] + "\nmissing char:\n " + str[1] + "\n\n";
        }

        Debug.Log(debugString);
    }

    public void DrawDebug()
    {

    }

    /// <summary>
    /// Uses lineSpacing for wrapped rows and newLineSpacing after explicit newlines. Stops after
    /// charsVisible glyphs and returns the widest row width from GetWidths.
    /// </summary>
    public float put(string text, float sx, float sy, float maxWidth, float lineSpacing, float newLineSpacing, int charsVisible)
    {
        Texture fs = fontSheet;
        Dictionary<int, CharInfo> charInfo = this.charInfo;

        // Legacy mode swaps in R.fontSheet and the grid table, moves the text down 3 and shrinks
        // both spacings by 4.
        if (LocalizationDictionary.LegacyFont())
        {
            fs = R.fontSheet;
            charInfo = altCharInfo;
            sy += 3;
            lineSpacing -= 4;
            newLineSpacing -= 4;
        }

        float x = sx, y = sy;

        text = text.Replace("\r\n", "\n");
        text = text.Replace("\n ", "\n");
        text = text.Replace("\r", "");

        List<string> lines = new List<string>();
        List<float> widths = new List<float>();

        string currentLine = "";
        float lineWidth = 0;
        // A chunk ends after whitespace, at the width limit or at a newline.
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if (c == '\n')
            {
                lines.Add(currentLine);
                widths.Add(lineWidth);
                // The marker entry, with width 8, is what both later passes treat as a forced row
                // break.
                lines.Add("\uE01D");
                widths.Add(8);
                currentLine = "";
                lineWidth = 0;
            }
            else
            {
                if (!charInfo.ContainsKey(c))
                {
                    // The replacement '@' is what is stored in the chunk, so the drawing pass
                    // finds a glyph for it.
                    c = '@';
                }

                if (fontOptions.mono)
                {
                    c = Char.ToUpper(c);
                }

                CharInfo ci = charInfo[c];

                if (fontOptions.mono)
                {
                    lineWidth += ci.mw;
                }
                else
                {
                    lineWidth += ci.w;
                }

                // On overflow, the stored width includes the character that did not fit, and i--
                // reads that character again into the next chunk. With maxWidth 100, a chunk at 96
                // plus a 6-wide glyph is stored as 102, and that width marks it as cut later.
                if (lineWidth >= maxWidth)
                {
                    lines.Add(currentLine);
                    widths.Add(lineWidth);
                    currentLine = "";
                    lineWidth = 0f;
                    i--;
                }
                else
                {
                    currentLine += c;

                    // A non-breaking space stays inside its chunk. Any other whitespace or
                    // separator closes the chunk, staying at the end of it.
                    if (c != '\u00A0')
                    {
                        if (Char.IsWhiteSpace(c) || Char.IsSeparator(c))
                        {
                            lines.Add(currentLine);
                            currentLine = "";
                            widths.Add(lineWidth);
                            lineWidth = 0f;
                        }
                    }
                }
            }
        }

        if (currentLine.Length > 0)
        {
            lines.Add(currentLine);
            widths.Add(lineWidth);
        }

        // Both passes get the same chunks and spacings, so the y keys here match the (int)y values
        // reached when drawing.
        Dictionary<int, int> widthForLine = GetWidths(sx, sy, maxWidth, lineSpacing, newLineSpacing, lines, widths, out float totalWidth);

        lineWidth = 0;
        int charsRendered = 0;

        for (int i = 0; i < lines.Count; i++)
        {
            // lineWidth is the width already placed on the current row.
            if (lines[i] == "\uE01D")
            {
                x = sx;
                y += newLineSpacing;
                lineWidth = 0;
                continue;
            }

            bool manuallyIncrementY = false;

            // A cut chunk is drawn in place if it starts the row, otherwise after a break, and the
            // row ends after it either way. A chunk that would bring the row to maxWidth moves to
            // a new row first.
            if (lineWidth == 0 && widths[i] >= maxWidth)
            {
                manuallyIncrementY = true;
            }
            else if (widths[i] >= maxWidth)
            {
                x = sx;
                y += lineSpacing;
                lineWidth = 0;
                manuallyIncrementY = true;
            }
            else if (lineWidth + widths[i] >= maxWidth)
            {
                x = sx;
                y += lineSpacing;
                lineWidth = 0;
            }

            // Rows missing from the table get no shift. With a row width of 40, a centred row's
            // glyphs are drawn 20 left of x, so sx acts as the centre or right edge.
            bool widthForLineExists = widthForLine.ContainsKey((int)y);

            int widthOfLine = 0;

            if (widthForLineExists && fontOptions.alignment == FontOptions.Alignment.center)
            {
                widthOfLine = widthForLine[(int)y] / 2;
            }
            else if (widthForLineExists && fontOptions.alignment == FontOptions.Alignment.right)
            {
                widthOfLine = widthForLine[(int)y];
            }

            for (int c = 0; c < lines[i].Length; c++)
            {
                char ch = lines[i][c];

                if (fontOptions.mono)
                {
                    ch = Char.ToUpper(ch);
                }

                CharInfo ci = charInfo[ch];

                if (fontOptions.mono)
                {
                    R.spr(fs, ci.sx, ci.sy, x + ci.mo - widthOfLine, y + ci.yo, ci.sw, ci.sh, snap: false, ci.sw, ci.sh);
                    x += ci.mw;
                }
                else
                {
                    R.spr(fs, ci.sx, ci.sy, x + ci.xo - widthOfLine, y + ci.yo, ci.sw, ci.sh, snap: false, ci.sw, ci.sh);
                    x += ci.w;
                }
                
                // The check follows the draw, so a charsVisible of 0 still draws one glyph.
                charsRendered++;
                if (charsRendered >= charsVisible)
                {
                    return totalWidth;
                }
            }

            if (manuallyIncrementY)
            {
                x = sx;
                y += lineSpacing;
                lineWidth = 0;
            }
            else
            {
                lineWidth += widths[i];
            }

        }

        return totalWidth;
    }

    /// <summary>
    /// Each row's width is stored under the integer y that put will use for it, and the widest row
    /// is returned in largest.
    /// </summary>
    Dictionary<int, int> GetWidths(float sx, float sy, float maxWidth, float lineSpacing, float newLineSpacing, List<string> lines, List<float> widths, out float largest)
    {
        float y = sy;

        float lineWidth = 0;
        largest = 0;

        Dictionary<int, int> widthForLine = new Dictionary<int, int>();

        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i] == "\uE01D")
            {
                widthForLine.Add((int)y, (int)lineWidth);
                y += newLineSpacing;

                if (lineWidth > largest) largest = lineWidth;

                lineWidth = 0;
                continue;
            }

            // As in put(): a cut chunk (width at least maxWidth) breaks the line before it unless it
            // starts one, and a line ends before a chunk that would reach maxWidth.
            bool forceNL = widths[i] >= maxWidth;

            if (lineWidth > 0 && (forceNL || lineWidth + widths[i] >= maxWidth))
            {
                widthForLine.Add((int)y, (int)lineWidth);
                y += lineSpacing;

                if (lineWidth > largest) largest = lineWidth;

                lineWidth = 0;
            }

            lineWidth += widths[i];

            // The cut chunk is a line of its own.
            if (forceNL)
            {
                widthForLine.Add((int)y, (int)lineWidth);
                y += lineSpacing;

                if (lineWidth > largest) largest = lineWidth;

                lineWidth = 0;
            }
        }

        // The last row is recorded even at width 0, as when the text ends on a row break.
        widthForLine.Add((int)y, (int)lineWidth);

        if (lineWidth > largest) largest = lineWidth;

        return widthForLine;
    }

}
