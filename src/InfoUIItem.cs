/*
 * Data-only component holding an info panel's canvas group, texts, icon, timer and hide flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InfoUIItem : MonoBehaviour
{
    public CanvasGroup canvas;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public Image itemIcon;
    public float timer;
    public bool hide;
}
