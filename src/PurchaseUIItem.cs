/*
 * Holds one purchase entry's fade group, icon, fill timer and timer group.
 */
using MyBox;
using UnityEngine;
using UnityEngine.UI;
public class PurchaseUIItem : MonoBehaviour
{
    public CanvasGroup canvas;
    public Image itemImage;
    public Image filledTimer;
    public GameObject timerGroup;
}
