/*
 * Keeps one on-screen entry per pending shop purchase, keyed by the purchase. AddUIItem creates
 * the entry with its icon, UpdateUIItem drives its fill timer, and RemoveUIItem fades the entry
 * out over a second before destroying it and dropping its key.
 */
using MyBox;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace SelvoVik.OutOfSpace.UI
{
    public class PurchasesUI : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public GameObject UIItemPrefab;

        Dictionary<ShopPurchase, PurchaseUIItem> purchases = new Dictionary<ShopPurchase, PurchaseUIItem>();

        public void AddUIItem(ShopPurchase purchase, ShopCategoryType category)
        {
            PurchaseUIItem uiItem = Instantiate(UIItemPrefab, canvasGroup.transform).GetComponent<PurchaseUIItem>();

            Constructable constructable = purchase.prefab.GetComponent<Constructable>();
            GrabObject grabObject = purchase.prefab.GetComponent<GrabObject>();

            // This item's icon variant depends on the shop category: 2 for Lights or Objects, 1
            // otherwise.
            if (purchase.itemID == "Object-Box-Christmas")
            {
                string icon = "Icon-Object-Box-Christmas-";
                if (category == ShopCategoryType.Lights || category == ShopCategoryType.Objects)
                {
                    icon += 2;
                }
                else
                {
                    icon += 1;
                }

                uiItem.itemImage.sprite = Resources.Load<Sprite>("Interface/" + icon);
            }
            else if (constructable != null)
            {
                // Constructables use their IconName under Interface.
                string iconPath = $"Interface/Icon-{(constructable != null ? constructable.IconName : $"Furniture-{constructable.ObjectId}")}";
                uiItem.itemImage.sprite = Resources.Load<Sprite>(iconPath);
            }
            else if (grabObject != null)
            {
                uiItem.itemImage.sprite = Resources.Load<Sprite>("Interface/Icon-Object-" + grabObject.ObjectId);
            }

            uiItem.filledTimer.fillAmount = 0;

            // Add throws if the same purchase is added twice.
            purchases.Add(purchase, uiItem);
        }

        public void UpdateUIItem(ShopPurchase purchase, float normalizedTimer)
        {
            // The purchase must have been added first or the indexer throws; at zero or below, the
            // timer group is hidden.
            purchases[purchase].filledTimer.fillAmount = normalizedTimer;
            if (normalizedTimer <= 0)
            {
                purchases[purchase].timerGroup.SetActive(false);
            }
        }

        public void RemoveUIItem(ShopPurchase purchase)
        {
            // A null purchase is ignored, because it cannot be a dictionary key.
            if (purchase != null)
            {
                StartCoroutine(RemoveUIItemRoutine(purchase));
            }
        }

        IEnumerator RemoveUIItemRoutine(ShopPurchase purchase)
        {
            var found = purchases.TryGetValue(purchase, out PurchaseUIItem item);

            if (found)
            {
                // Fades alpha to 0 over 1 s, matching the wait before the entry is destroyed.
                LeanTween.alphaCanvas(purchases[purchase].canvas, 0.0f, 1.0f);
            }

            yield return new WaitForSeconds(1.0f);

            if (found)
            {
                Destroy(item.gameObject);
            }

            // Removing a key that is not present does nothing.
            purchases.Remove(purchase);
        }
    }
}
