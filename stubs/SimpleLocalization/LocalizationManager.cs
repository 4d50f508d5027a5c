// Stand-in for Simple Localization (LocalizationManager): looks keys up in the game's language table (Resources/Localization.csv, read by CSVReader); not the real library.
using System.Collections.Generic;

namespace Assets.SimpleLocalization
{
    public static class LocalizationManager
    {
        // Key -> text in the current language.
        private static Dictionary<string, string> table;
        private const string Language = "English";

        // The text of the key in the current language; the key itself when there is none.
        public static string Localize(string localizationKey)
        {
            if (table == null)
                Read();

            string text;
            if (localizationKey != null && table.TryGetValue(localizationKey, out text))
                return text;
            return localizationKey;
        }

        private static void Read()
        {
            table = new Dictionary<string, string>();
            foreach (Dictionary<string, string> row in CSVReader.Read("Localization"))
            {
                string key, text;
                if (row.TryGetValue("Key", out key) && !string.IsNullOrEmpty(key) && row.TryGetValue(Language, out text))
                    table[key] = text;
            }
        }
    }
}
