/*
 * A left/right selector over a list of display strings, with optional matching keys. Initialize
 * picks the index of the initial value, or 0 when it is absent. The arrows step the index within
 * bounds, and UpdateUI refreshes the label and turns off the arrow at either end. The getters
 * clamp idx first, so an out-of-range value set from outside is corrected when read.
 */
using SelvoVik.OutOfSpace.UI;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CarouselUI : LeftRightUI 
{
	public TextMeshProUGUI label;
    public List<string> values;
    public List<string> keys;
    public int idx;
    
    public void Initialize(string initialValue, List<string> listValues)
    {
        values = listValues;
        keys = new List<string>();
        idx = values.FindIndex(obj => obj == initialValue);
        // FindIndex gives -1 when the value is absent, which is clamped to 0.
        idx = Mathf.Clamp(idx, 0, values.Count - 1);

        UpdateUI();
    }

    public void Initialize(string initialValue, List<string> listValues, List<string> listKeys)
    {
        values = listValues;
        keys = listKeys;
        idx = values.FindIndex(obj => obj == initialValue);
        idx = Mathf.Clamp(idx, 0, values.Count - 1);

        UpdateUI();
    }

    protected override void UpdateUI()
    {
        arrowLeft.interactable = idx > 0;
        arrowRight.interactable = idx < values.Count - 1;
        // Sent to any component on the label that has UpdateKey, with an empty string; having no
        // receiver is allowed.
        label.SendMessage("UpdateKey", string.Empty, SendMessageOptions.DontRequireReceiver);
        label.text = values[Mathf.Clamp(idx, 0, values.Count - 1)];
    }

    public override void OnClickArrowLeft()
    {
        idx = Mathf.Max(idx - 1, 0);
        UpdateUI();
        AudioManager.PlayUISound(UISound.CarrouselScroll);
        base.OnClickArrowLeft();
    }

    public override void OnClickArrowRight()
    {
        idx = Mathf.Min(idx + 1, values.Count - 1);
        UpdateUI();
        AudioManager.PlayUISound(UISound.CarrouselScroll);
        base.OnClickArrowRight();
    }

    public string GetCurrentValue()
    {
        idx = Mathf.Clamp(idx, 0, values.Count - 1);
        return values[idx];
    }

    /// <summary>
    /// The first match wins on duplicates; if s is not found, it returns false and leaves idx
    /// unchanged.
    /// </summary>
    public bool SetValue(string s)
    {
        for (int i=0; i<values.Count; i++)
        {
            string v = values[i];
            if (v == s)
            {
                idx = i;
                UpdateUI();
                return true;
            }
        }

        return false;
    }
    
    public string GetCurrentKey()
    {
        idx = Mathf.Clamp(idx, 0, values.Count - 1);
        // keys must hold at least as many entries as values.
        return keys[idx];
    }

    public int GetCurrentIndex()
    {
        idx = Mathf.Clamp(idx, 0, values.Count - 1);
        return idx;
    }
}
