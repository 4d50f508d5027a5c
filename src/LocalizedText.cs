using TMPro;
using UnityEngine;

/// <summary>
/// Shows the localized text of its key on the label it sits on. Labels receive a new key through
/// SendMessage("UpdateKey", key); an empty key leaves the label's text as it is.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public string key;

    private void OnEnable()
    {
        // Re-applied on enable, so a language chosen meanwhile shows up.
        UpdateKey(key);
    }

    public void UpdateKey(string key)
    {
        this.key = key;
        if (!string.IsNullOrEmpty(key))
        {
            GetComponent<TMP_Text>().text = Localization.Instance.Get(key);
        }
    }
}
