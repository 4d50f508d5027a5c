using TMPro;
using UnityEngine;

/// <summary>
/// Shows the localized text of its key on the label it sits on. Labels receive a new key through
/// SendMessage("UpdateKey", key); an empty key leaves the label's text as it is. A key is applied
/// when it is given and when the language changes; otherwise the label keeps the text the game
/// set on it.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public string key;
    private string language;

    private void OnEnable()
    {
        // The scene's key on the first enable, and a language chosen while the label was off.
        if (!string.IsNullOrEmpty(key) && language != Localization.Instance.CurrentLanguage)
        {
            UpdateKey(key);
        }
    }

    public void UpdateKey(string key)
    {
        this.key = key;
        if (!string.IsNullOrEmpty(key))
        {
            GetComponent<TMP_Text>().text = Localization.Instance.Get(key);
            language = Localization.Instance.CurrentLanguage;
        }
    }
}
