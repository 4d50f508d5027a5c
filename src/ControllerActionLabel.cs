/*
 * Fills a text label with the localized names of every action bound to the template element named
 * templateDescriptiveName, taken from the enabled category-6 joystick maps of the player holding
 * the first joystick, joined with slashes (two actions A and B give "A/B"). It runs on each enable
 * and leaves the text untouched when no joystick, owning player, template or matching element
 * exists.
 */
using Assets.SimpleLocalization;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerActionLabel : MonoBehaviour {
    public string templateDescriptiveName;
    public bool hideImageIfEmpty = true;

    public void OnEnable() {
        Controller controllerHolding;
        var controllersConnected = ReInput.controllers.GetJoysticks();
        if(controllersConnected.Length == 0 || controllersConnected[0] == null)
            return;

        controllerHolding = controllersConnected[0];

        Player playerOfAbove = null;
        // If several players hold the controller, the last one listed wins.
        foreach (Player p in ReInput.players.GetPlayers(loadPlayerData: false)) {
            if (p.controllers.ContainsController(controllerHolding)) {
                playerOfAbove = p;
            }
        }

        if (playerOfAbove == null)
            return;

        var templateElementID = -1;

        if (controllerHolding.Templates.Count == 0)
            return;
        // Only the controller's first template is used, both to find the element ID and to
        // translate each map.
        var template = controllerHolding.Templates[0];
        var controllerTemplate = controllerHolding.GetTemplate(template.typeGuid);

        foreach (var controllerElement in controllerTemplate.elements) {
            if (controllerElement.descriptiveName == templateDescriptiveName) {
                templateElementID = controllerElement.id;
                break;
            }
        }

        if (templateElementID == -1)
            return;

        string actionsString = string.Empty;

        foreach (var map in playerOfAbove.controllers.maps.GetAllMaps(ControllerType.Joystick)) {
            if(map.categoryId != 6) {
                continue;
            }
            if (!map.enabled) {
                continue;
            }

            // Converts the map to the template's element IDs so they can be compared with
            // templateElementID.
            var maps = map.ToControllerTemplateMap(template.typeGuid);

            foreach (var element in maps.ElementMaps) {
                if (element.elementIdentifierId == templateElementID) {
                    var action = ReInput.mapping.GetAction(element.actionId);
                    if (actionsString != string.Empty) {
                        actionsString += "/";
                    }
                    actionsString += LocalizationManager.Localize(action.descriptiveName);
                }
            }
        }

        // With nothing bound, the parent Image is hidden when hideImageIfEmpty is set; otherwise
        // it stays shown and the label reads "-".
        if(string.IsNullOrEmpty(actionsString) && hideImageIfEmpty)
            GetComponentInParent<Image>().enabled = false;
        else
            GetComponentInParent<Image>().enabled = true;

        if (!hideImageIfEmpty && actionsString == string.Empty) {
            actionsString = "-";
        }

        GetComponent<TextMeshProUGUI>().text = actionsString;
    }
}
