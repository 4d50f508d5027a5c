/*
 * Loads a CSV text asset through Resources and returns one dictionary per data row. Split
 * tokenizes the whole text in a single pass, using a flag for whether it is inside quotes, and
 * produces a list of field lists. Read then pairs each later row with the first row's header
 * names.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads a CSV text asset from Resources into one dictionary per row, keyed by the header.
/// Quoted fields may hold commas, line breaks and doubled quotes.
/// </summary>
public static class CSVReader
{
    public static List<Dictionary<string, string>> Read(string resourceName)
    {
        var list = new List<Dictionary<string, string>>();
        // Resources.Load gives null for a missing asset, and data.text then throws a
        // NullReferenceException.
        TextAsset data = Resources.Load<TextAsset>(resourceName);
        List<List<string>> lines = Split(data.text);
        // Empty text gives no rows, and so no header and an empty result.
        if (lines.Count == 0)
        {
            return list;
        }

        List<string> header = lines[0];
        for (int i = 1; i < lines.Count; i++)
        {
            List<string> values = lines[i];
            // Blank lines are skipped.
            if (values.Count == 1 && values[0] == string.Empty)
            {
                continue;
            }

            var entry = new Dictionary<string, string>();
            // Fields beyond the header count are dropped, and a repeated header name keeps the
            // value of its last column.
            for (int j = 0; j < header.Count; j++)
            {
                // Missing trailing fields read as empty.
                entry[header[j]] = j < values.Count ? values[j] : string.Empty;
            }
            list.Add(entry);
        }
        return list;
    }

    static List<List<string>> Split(string text)
    {
        var lines = new List<List<string>>();
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                // Inside quotes, commas and line breaks are kept as text; a doubled quote appends
                // one quote and skips the second.
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else
                {
                    field.Append(c);
                }
            }
            else if (c == '"')
            {
                // A quote opens quoting even in the middle of a field, so the text a"b,c" reads as
                // the single field ab,c.
                quoted = true;
            }
            else if (c == ',')
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n' || c == '\r')
            {
                // CRLF counts as one break, and a lone CR or LF also ends a row; a blank line
                // becomes a row with one empty field, which Read skips.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                fields.Add(field.ToString());
                field.Clear();
                lines.Add(fields);
                fields = new List<string>();
            }
            else
            {
                field.Append(c);
            }
        }

        // A last row without a trailing newline is kept, while text that ends in a newline adds no
        // extra empty row.
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString());
            lines.Add(fields);
        }
        return lines;
    }
}
