/*
 * Shows how many rooms are on against the total from RoomManager, reading RoomOnCount every frame
 * and punching the label's scale when a nonzero count changes.
 */
using TMPro;
using UnityEngine;

public class ShipUI : MonoBehaviour
{
    public TextMeshProUGUI labelOn;
    public TextMeshProUGUI labelAll;

    private int lastCount;

    private void Start()
    {
        labelAll.text = RoomManager.Instance.RoomCount.ToString("0");
    }

    private void Update()
    {
        int count = RoomManager.Instance.RoomOnCount;
        // A zero count still updates the text but gets no punch.
        if (count != 0)
        {
            if (lastCount != count)
            {
                LeanTween.scale(labelOn.gameObject, Vector3.one * 1.1f, 0.5f).setEasePunch();
                lastCount = count;
            }
        }
        labelOn.text = count.ToString("0");
    }
}
