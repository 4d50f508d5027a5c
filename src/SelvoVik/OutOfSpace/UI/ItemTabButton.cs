/*
 * Shop category tab that stores its category, loads an icon named after it and toggles a highlight
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelvoVik.OutOfSpace.UI
{
    public class ItemTabButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject highlight;

        [SerializeField]
        private Image icon;

        private ShopCategoryType itemType;

        public ShopCategoryType ItemType
        {
            get { return itemType; }
        }

        public void Initialize(ShopCategoryType itemType)
        {
            this.itemType = itemType;
            // The enum value's name becomes part of the resource path, so each category needs a
            // matching sprite under Interface.
            icon.sprite = Resources.Load<Sprite>("Interface/Icon-" + itemType);
            SetHighlight(false);
        }

        public void SetHighlight(bool isHighlighted)
        {
            highlight.SetActive(isHighlighted);
        }
    }
}
