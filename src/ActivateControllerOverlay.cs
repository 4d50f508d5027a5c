/*
 * Shows a controller overlay while the saved ShowControllerOverlay preference is 1; the 0 key
 * flips and saves it.
 */
using UnityEngine;

public class ActivateControllerOverlay : MonoBehaviour
{
    public GameObject controllerOverlayObject;

    void Update() {
        var val = PlayerPrefs.GetInt("ShowControllerOverlay", 0);

        if (Input.GetKeyDown(KeyCode.Alpha0)) {
            val = PlayerPrefs.GetInt("ShowControllerOverlay") == 0 ? 1 : 0;
            PlayerPrefs.SetInt("ShowControllerOverlay", val);
        }

        controllerOverlayObject.SetActive(val == 1);
    }
}
