/*
 * Shop entry button that derives an item id, a sale-adjusted cost and an icon from shop data, then
 * shows the cost in a color that depends on whether the player's credits cover it. Initialize must
 * run first, because the icon path, the label and its color all depend on the id and cost it sets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelvoVik.OutOfSpace.UI
{
    public class ItemButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject highlight;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text costLabel;

        [SerializeField]
        private GameObject saleTag;

        [SerializeField]
        private Color canBuyColor;

        [SerializeField]
        private Color cannotBuyColor;

        private ConstructableShopData itemData;
        private string itemId;
        private int cost;

        public string ItemID
        {
            get { return itemId; }
        }

        public int Cost
        {
            get { return cost; }
            // Setting Cost does not refresh the label or its color.
            set { cost = value; }
        }

        public ConstructableShopData ItemData
        {
            get { return itemData; }
            set { itemData = value; }
        }

        public void Initialize(ConstructableShopData itemData)
        {
            Constructable constructable = itemData.Item.GetComponent<Constructable>();
            GrabObject grabObject = itemData.Item.GetComponent<GrabObject>();

            if (constructable != null)
            {
                itemId = "Furniture-" + constructable.ObjectId;
            }
            else if (grabObject != null)
            {
                itemId = "Object-" + grabObject.ObjectId;
            }
            else
            {
                // Items with neither component get a fixed id whose trailing number depends on the
                // shop category: 2 for All or Objects, and 1 for any other category.
                itemId = "Object-Box-Christmas-";
                if (itemData.ShopCategory == ShopCategoryType.All || itemData.ShopCategory == ShopCategoryType.Objects)
                    itemId += 2;
                else
                    itemId += 1;
            }

            this.itemData = itemData;

            if (ShopManager.Instance.itemsInSale.Contains(itemData.ItemID))
            {
                saleTag.SetActive(true);
                // RoundToInt rounds halves to the nearest even number. For example, a cost of 150
                // with a discount factor of 0.75 gives 112.5, which becomes 112.
                cost = Mathf.RoundToInt(itemData.Cost * (float)GameValues.Instance.TVDiscount);
            }
            else
            {
                saleTag.SetActive(false);
                cost = itemData.Cost;
            }

            // Constructables use their own icon name, while other items reuse the id built above.
            string iconPath = "Interface/Icon-" + (constructable != null ? constructable.IconName : this.itemId);
            icon.sprite = Resources.Load<Sprite>(iconPath);
            costLabel.text = "$ " + cost;
            UpdateCostLabelColor();
            SetHighlight(false);
        }

        public void UpdateCostLabelColor()
        {
            // A cost equal to the credits counts as affordable. The color only updates when this
            // is called, so it must run again whenever credits change.
            costLabel.color = cost <= LoopManager.Instance.Credits ? canBuyColor : cannotBuyColor;
        }

        public void SetHighlight(bool isHighlighted)
        {
            highlight.SetActive(isHighlighted);
        }
    }
}
