/*
 * Sets an Image to the glyph for actionName on a chosen controller, and for keyboard or mouse also
 * writes a short key name into keyboardKeyText. In LastUsed mode the controller comes from
 * Rewired's last-active-controller callback and the stored lastController; in FirstPlayer mode it
 * comes from the first player character with a Rewired player, polled every two seconds; otherwise
 * it comes from explicit calls to ControllerChanged or SetLastActiveControllerGlyph.
 */
using MovementEffects;
using Rewired;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerGlyph : MonoBehaviour {

    Dictionary<string, string> keyNames = new Dictionary<string, string> {
        { "Return", "Enter" }
    };

    public string actionName;

    public enum ControllerToUse{
        ManualAssign,
        LastUsed,
        FirstPlayer
    }
    public ControllerToUse controllerToUse;
    InitializeInputSettings settings;
    Controller controllerSet;

    public TextMeshProUGUI keyboardKeyText;

    void Awake() {
        settings = FindObjectOfType<InitializeInputSettings>();
        // The delegate is registered once here; OnEnable also reapplies the stored last controller
        // so the glyph is right when shown.
        if (controllerToUse == ControllerToUse.LastUsed) {
            ReInput.controllers.AddLastActiveControllerChangedDelegate(ControllerChanged);
        }
    }

    private void OnEnable() {
        if (controllerToUse == ControllerToUse.LastUsed) {
            ControllerChanged(settings.lastController);
        }
    }

    bool setAnyGlyph;

    private void Update() {
        //Small timer that updates the glyph so it is fully sure to change in case the ControllerChange user was not set when the glyph has been disabled.
        if(timer < 0 || !setAnyGlyph) {
            timer = 2f;
            if(controllerToUse == ControllerToUse.FirstPlayer) {
                var firstPlayer = MultiplayerManager.instance.playerCharacters.Find(p => p.rewiredPlayer != null);
                if (firstPlayer) {
                    controllerSet = firstPlayer.rewiredPlayer.controllers.GetLastActiveController();
                    ControllerChanged(controllerSet);
                }
            }
        } else {
            timer -= Time.deltaTime;
        }
    }

    float timer = 0f;

    public void ControllerChanged(Controller controller) {
        if (controller == null)
            return;

        setAnyGlyph = true;
            Player p = null;
        foreach (Player player in ReInput.players.GetPlayers(loadPlayerData: false)) {
            if (player.controllers.ContainsController(controller)) {
                p = player;
            }
        }

        controllerSet = controller;

        // Returns if this component has been destroyed, since the delegate registered in Awake can
        // still call in.
        if (!this) return;

        GetComponent<Image>().sprite = settings.GetGlyph(p, controller, actionName);

        if(controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse) {
            // The key name comes from the first keyboard element mapped to actionName, is renamed
            // through keyNames and cut to three characters when longer than two, so "Return"
            // becomes "Enter" and then "Ent".
            var keyMap = p.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, actionName, true);
            keyboardKeyText.text = keyMap != null ? keyMap.elementIdentifierName : string.Empty;
            if(keyNames.ContainsKey(keyboardKeyText.text)) {
                keyboardKeyText.text = keyNames[keyboardKeyText.text];
            }

            if(keyboardKeyText.text.Length > 2) {
                keyboardKeyText.text = keyboardKeyText.text.Substring(0, 3);
            }
        } else {
            keyboardKeyText.text = string.Empty;
        }
    }

    public void SetLastActiveControllerGlyph() {
        controllerSet = settings.lastController;
        ControllerChanged(settings.lastController);
    }
}
