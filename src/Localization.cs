using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts by key in the chosen language, read from the Localization CSV in Resources: a Key column
/// and one column per language. The chosen language is kept in PlayerPrefs "language".
/// </summary>
public class Localization : Singleton<Localization>
{
    private Dictionary<string, Dictionary<string, string>> texts;
    private List<string> languages;
    private string currentLanguage;

    public string CurrentLanguage
    {
        get
        {
            Load();
            return currentLanguage;
        }
    }

    /// <summary>
    /// Loaded on first use, so texts are ready whichever script asks first.
    /// </summary>
    void Load()
    {
        if (texts != null)
        {
            return;
        }

        texts = new Dictionary<string, Dictionary<string, string>>();
        languages = new List<string>();
        foreach (Dictionary<string, string> row in CSVReader.Read("Localization"))
        {
            if (languages.Count == 0)
            {
                // The language columns are every column but Key, in table order.
                foreach (string column in row.Keys)
                {
                    if (column != "Key")
                        languages.Add(column);
                }
            }
            texts[row["Key"]] = row;
        }

        // The first column is the default; a saved language the table lacks falls back to it.
        currentLanguage = PlayerPrefs.GetString("language", languages[0]);
        if (!languages.Contains(currentLanguage))
        {
            currentLanguage = languages[0];
        }
    }

    /// <summary>
    /// Text of key in the current language, else in the first language, else the key itself.
    /// </summary>
    public string Get(string key)
    {
        Load();
        Dictionary<string, string> row;
        if (!texts.TryGetValue(key, out row))
        {
            return key;
        }
        if (!string.IsNullOrEmpty(row[currentLanguage]))
        {
            return row[currentLanguage];
        }
        return string.IsNullOrEmpty(row[languages[0]]) ? key : row[languages[0]];
    }

    public List<string> Get(List<string> keys)
    {
        var result = new List<string>();
        foreach (string key in keys)
        {
            result.Add(Get(key));
        }
        return result;
    }

    public List<string> GetAvailableLanguages()
    {
        Load();
        return new List<string>(languages);
    }

    public void SetLanguage(string language)
    {
        Load();
        currentLanguage = language;
        PlayerPrefs.SetString("language", language);
        // Labels on screen show the new language at once; the others read it when enabled.
        foreach (LocalizedText text in FindObjectsOfType<LocalizedText>())
        {
            text.UpdateKey(text.key);
        }
    }
}
