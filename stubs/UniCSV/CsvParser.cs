// Small working replacement for the UniCSV package's CsvParser (namespace UniCSV): parses comma-separated text.
using System.Collections.Generic;
using System.Text;

namespace UniCSV
{
    /// <summary>
    /// Parses CSV text into rows of fields. Fields are separated by commas; a field that starts with
    /// a double quote runs to the closing quote and may hold commas, line breaks (kept as written)
    /// and doubled quotes (read as one quote). Rows end at LF, CRLF or a lone CR. A line break at the
    /// very end of the text does not start another row.
    /// </summary>
    public static class CsvParser
    {
        /// <summary>
        /// Returns the rows of <paramref name="data"/>. With <paramref name="skipHeader"/> the first
        /// row is dropped; with <paramref name="skipEmptyLines"/> lines holding no character at all
        /// are dropped (otherwise each gives a row with one empty field).
        /// </summary>
        public static List<List<string>> ParseFromString(string data, bool skipHeader, bool skipEmptyLines)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool lineEmpty = true;
            int i = 0;
            while (i < data.Length)
            {
                char c = data[i];
                if (c == '"' && field.Length == 0)
                {
                    lineEmpty = false;
                    i++;
                    while (i < data.Length)
                    {
                        if (data[i] == '"')
                        {
                            if (i + 1 < data.Length && data[i + 1] == '"')
                            {
                                field.Append('"');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        field.Append(data[i]);
                        i++;
                    }
                    continue;
                }
                if (c == ',')
                {
                    lineEmpty = false;
                    row.Add(field.ToString());
                    field.Clear();
                    i++;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    i += c == '\r' && i + 1 < data.Length && data[i + 1] == '\n' ? 2 : 1;
                    EndRow(rows, ref row, field, lineEmpty, skipEmptyLines);
                    lineEmpty = true;
                    continue;
                }
                lineEmpty = false;
                field.Append(c);
                i++;
            }
            if (!lineEmpty)
            {
                EndRow(rows, ref row, field, lineEmpty, skipEmptyLines);
            }
            if (skipHeader && rows.Count > 0)
            {
                rows.RemoveAt(0);
            }
            return rows;
        }

        static void EndRow(List<List<string>> rows, ref List<string> row, StringBuilder field, bool lineEmpty, bool skipEmptyLines)
        {
            row.Add(field.ToString());
            field.Clear();
            if (!(lineEmpty && skipEmptyLines))
            {
                rows.Add(row);
            }
            row = new List<string>();
        }
    }
}
