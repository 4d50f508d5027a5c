/*
 * Every frame, shows the status icon and switches the text colour according to whether the Rewired
 * player at index playerID has any joystick assigned.
 */
using UnityEngine;
using TMPro;

public class ControllerConnectedUI : MonoBehaviour {

    public int playerID;
    public GameObject statusIcon;
    public TextMeshProUGUI text;
    public Color textColorOn;
    public Color textColorOff;

    private void Update() {
        bool isControllerConnected = Rewired.ReInput.players.Players[playerID].controllers.joystickCount > 0;

        statusIcon.SetActive(isControllerConnected);
        text.color = isControllerConnected ? textColorOn : textColorOff;
    }
}
