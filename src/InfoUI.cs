/*
 * Shows pop-up notification items keyed by id, each fading in and then fading out after
 * timeToClose seconds. Items stay in idsShown once created. A repeated Show for the same id
 * therefore does nothing unless force is set, which revives the existing item and resets its
 * timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoUI : MonoBehaviour
{
    public static InfoUI Instance;

    public InfoUIItem prefabUIItem;
    public float timeToClose;
    public CanvasGroup canvasGroup;

    Dictionary<string, InfoUIItem> idsShown = new Dictionary<string, InfoUIItem>();

    void Awake()
    {
        // Static access point; the last InfoUI to wake replaces any earlier one.
        Instance = this;
    }

    void Update()
    {
        foreach (var item in idsShown)
        {
            var uiItem = item.Value;
            if (uiItem.hide)
                continue;

            uiItem.timer -= Time.deltaTime;
            if (uiItem.timer <= 0)
            {
                uiItem.hide = true;
                LeanTween.alphaCanvas(uiItem.canvas, 0, 0.4f).setOnComplete((obj) =>
                {
                    uiItem.canvas.gameObject.SetActive(false);
                });
            }
        }
    }

    public void Show(string id, bool force = false)
    {
        if (!idsShown.ContainsKey(id))
        {
            var item = Instantiate(prefabUIItem, canvasGroup.transform);
            item.canvas.alpha = 0;
            item.timer = timeToClose;
            // The id is sent as the key for the title, and id + "-Description" as the key for the
            // description.
            item.title.SendMessage("UpdateKey", id);
            item.description.SendMessage("UpdateKey", id + "-Description");

            var itemIcon = Resources.Load<Sprite>("Interface/Icon-" + id);
            if (itemIcon)
            {
                item.itemIcon.gameObject.SetActive(true);
                item.itemIcon.sprite = itemIcon;
            }
            else
            {
                item.itemIcon.gameObject.SetActive(false);
                Debug.LogError("Sprite: Resources/Interface/Icon-" + id + " not found!");
            }

            LeanTween.alphaCanvas(item.canvas, 1, 0.4f);

            idsShown.Add(id, item);
        }
        else if (force)
        {
            var item = idsShown[id];
            item.gameObject.SetActive(true);
            item.hide = false;
            item.timer = timeToClose;
            LeanTween.alphaCanvas(item.canvas, 1, 0.4f);
            // Moves the revived item to the end of its parent's children so it draws above the
            // others.
            item.transform.SetAsLastSibling();
        }
    }
}
