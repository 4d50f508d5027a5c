// Stand-in for Simple Localization (LocalizationManager): looks keys up in the CSV sheets under Resources/Localization; not the real library.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.SimpleLocalization
{
    public static class LocalizationManager
    {
        // Language -> key -> text, from sheets whose first row is "Key,<language>,<language>...".
        private static readonly Dictionary<string, Dictionary<string, string>> Dictionary = new Dictionary<string, Dictionary<string, string>>();
        private static bool read;
        private const string Language = "English";

        // The text of the key in the current language; the key itself when there is none.
        public static string Localize(string localizationKey)
        {
            if (!read)
                Read();

            Dictionary<string, string> table;
            string text;
            if (localizationKey != null && Dictionary.TryGetValue(Language, out table) && table.TryGetValue(localizationKey, out text))
                return text;
            return localizationKey;
        }

        private static void Read()
        {
            read = true;
            foreach (TextAsset sheet in Resources.LoadAll<TextAsset>("Localization"))
            {
                List<List<string>> rows = ParseCsv(sheet.text);
                if (rows.Count == 0)
                    continue;

                List<string> header = rows[0];
                for (int i = 1; i < rows.Count; i++)
                {
                    List<string> row = rows[i];
                    if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                        continue;
                    for (int c = 1; c < header.Count && c < row.Count; c++)
                    {
                        Dictionary<string, string> table;
                        if (!Dictionary.TryGetValue(header[c], out table))
                        {
                            table = new Dictionary<string, string>();
                            Dictionary.Add(header[c], table);
                        }
                        table[row[0]] = row[c];
                    }
                }
            }
        }

        // Comma separated, fields may be quoted ("" is a quote inside a quoted field).
        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (ch == '"')
                        quoted = false;
                    else
                        field.Append(ch);
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                    field.Append(ch);
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
