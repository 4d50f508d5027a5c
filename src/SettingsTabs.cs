/*
 * Switches a settings menu between a settings tab and a controls tab. A switch comes either from
 * any Rewired player pressing CategoryLeft or CategoryRight, or from a direct call to SettingsTab
 * or ControlsTab. Each switch shows one tab, hides the other, dims the inactive label with
 * disabledColor, selects the tab's first item and stores that item as the InitializeInputSettings
 * default button. OnEnable looks up that InitializeInputSettings and sets a flag so the next
 * Update reselects the first item of whichever tab is active.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsTabs : MonoBehaviour
{
    public GameObject settingsTab;
    public TextMeshProUGUI settingsText;
    public Selectable settingsFirstItem;
    public GameObject controlsTab;
    public GameObject mapperPrefab;
    public TextMeshProUGUI controlsText;
    public Selectable controlsFirstItem;
    public Color disabledColor;

    private bool justEnabled;
    private InitializeInputSettings inputSettings;

    void Update()
    {
        if (LeftCategoryPressed())
        {
            SettingsTab();
        }
        else if (RightCategoryPressed())
        {
            ControlsTab();
        }

        // Runs once after enabling and only reselects the first item of the tab already active,
        // leaving visibility and label colors unchanged.
        if (justEnabled)
        {
            justEnabled = false;

            if (controlsTab.activeInHierarchy)
            {
                inputSettings.defaultButton = controlsFirstItem;
                controlsFirstItem.Select();
                controlsFirstItem.OnSelect(null);
            }
            else if (settingsTab.activeInHierarchy)
            {
                inputSettings.defaultButton = settingsFirstItem;
                settingsFirstItem.Select();
                settingsFirstItem.OnSelect(null);
            }
        }
    }

    void OnEnable()
    {
        inputSettings = FindObjectOfType<InitializeInputSettings>();
        justEnabled = true;
    }

    bool LeftCategoryPressed()
    {
        // Returns true as soon as any player pressed the button this frame; with no players it
        // returns false.
        foreach (Player player in ReInput.players.Players)
        {
            if (player.GetButtonDown("CategoryLeft"))
            {
                return true;
            }
        }

        return false;
    }

    bool RightCategoryPressed()
    {
        foreach (Player player in ReInput.players.Players)
        {
            if (player.GetButtonDown("CategoryRight"))
            {
                return true;
            }
        }

        return false;
    }

    public void SettingsTab()
    {
        inputSettings.defaultButton = settingsFirstItem;
        settingsTab.gameObject.SetActive(true);
        controlsTab.gameObject.SetActive(false);
        settingsText.color = Color.white;
        controlsText.color = disabledColor;
        settingsFirstItem.Select();
        settingsFirstItem.OnSelect(null);
    }

    public void ControlsTab()
    {
        inputSettings.defaultButton = controlsFirstItem;
        settingsTab.gameObject.SetActive(false);
        controlsTab.gameObject.SetActive(true);
        settingsText.color = disabledColor;
        controlsText.color = Color.white;
        controlsFirstItem.Select();
        controlsFirstItem.OnSelect(null);
    }

    /// <summary>
    /// Each call creates a new mapper instance.
    /// </summary>
    public void OpenMapper()
    {
        Instantiate(mapperPrefab);
    }
}
