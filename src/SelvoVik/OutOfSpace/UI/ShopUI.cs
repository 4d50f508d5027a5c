/*
 * Drives a shop panel that lists purchasable entries from ShopManager one category at a time and
 * shows them as a wrap-around carousel. LoadTabList builds the category tabs and selects the
 * first; selecting a tab rebuilds the filtered item list and redraws the carousel. The item and
 * tab navigation methods change the current indices, redraw through ShowCurrentItem and return the
 * centre ItemButton. The tab list, the filtered list and both indices are shared state, so
 * LoadTabList has to run before any navigation call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Photon.Pun;
using Rewired;

namespace SelvoVik.OutOfSpace.UI
{
    public class ShopUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI itemName;
        [SerializeField] private TextMeshProUGUI itemDescription;
        [SerializeField] private Text itemCost;
        [SerializeField] private GameObject itemTabButtonPrefab;
        [SerializeField] private Transform itemTabsParent;
        [SerializeField] private Transform nextCategoryTab;
        /// <summary>
        /// The carousel slots, left to right; the middle slot holds the current item, so an odd
        /// count keeps it centred.
        /// </summary>
        [SerializeField] private List<ItemButton> itemButtons;
        public GameObject changeSkinButton;

        private List<ItemTabButton> itemTabs = new List<ItemTabButton>();
        private int currentTabIndex = 0;
        private List<ConstructableShopData> currItemsShown = new List<ConstructableShopData>();
        private int currentItemIndex = 0;
        /// <summary>
        /// With 5 buttons these give a centre slot of 2 and a shown range of -2..2 around the
        /// current item.
        /// </summary>
        private int selectedItemButtonIndex => itemButtons.Count / 2;
        private int startShownIndex => -(itemButtons.Count / 2);
        private int endShownIndex => (itemButtons.Count / 2);
        private int currentCategoryCount = 0;

        public Image[] colorBackgrounds;
        public Image characterImage;
        public Color[] playerColors;
        public TMP_Text playerText;
        public Sprite[] headIcons;

        void Start()
        {
        }

        /// <summary>
        /// Cost label colours are refreshed every frame, so they follow state that changes while
        /// the panel stays open.
        /// </summary>
        void Update()
        {
            foreach (var button in itemButtons)
            {
                button.UpdateCostLabelColor();
            }
        }

        public void SetPlayerUI(Color color, Sprite head, string name)
        {
            foreach (var bg in colorBackgrounds)
            {
                bg.color = color;
            }
            characterImage.sprite = head;
            playerText.text = name;
        }

        /// <summary>
        /// Destroys any earlier tabs before recreating them, so calling this again does not pile up
        /// duplicates.
        /// </summary>
        public void LoadTabList()
        {
            for (int i = 0; i < itemTabs.Count; i++)
            {
                Destroy(itemTabs[i].gameObject);
            }
            itemTabs.Clear();
            CreateItemTabButton(ShopCategoryType.Objects);
            CreateItemTabButton(ShopCategoryType.Workstation);
            CreateItemTabButton(ShopCategoryType.Furniture);
            CreateItemTabButton(ShopCategoryType.Decoration);
            // Keeps the next-category control after the four tabs just added under the same
            // parent.
            nextCategoryTab.SetAsLastSibling();
            currentTabIndex = 0;
            SelectCurrentTab(true);
        }

        /// <summary>
        /// Keeps entries in the current tab's category that are unlocked; a Limit of 0 means no
        /// cap, otherwise entries already bought Limit times are left out.
        /// </summary>
        public ItemButton LoadItemList(bool resetIndex = true)
        {
            currItemsShown.Clear();
            foreach (var item in ShopManager.Instance.shopData)
            {
                if (item.ShopCategory == itemTabs[currentTabIndex].ItemType && item.IsUnlocked)
                {
                    // Items bought up to their limit fall into this empty branch and are not
                    // listed.
                    if (item.Limit > 0 && ShopManager.Instance.purchasesHistory.ContainsKey(item) && ShopManager.Instance.purchasesHistory[item] >= item.Limit)
                    {

                    }else
                    {
                        currItemsShown.Add(item);
                    }    
                }
            }
            if (resetIndex)
            {
                currentItemIndex = 0;
            }
            // Passing false keeps currentItemIndex, which must then still be in range for the
            // rebuilt list.
            return ShowCurrentItem();
        }

        public void CreateItemTabButton(ShopCategoryType shopCategory)
        {
            // The tab prefab is loaded from Resources by path on each call and parented under
            // itemTabsParent.
            var tabButton = Instantiate(Resources.Load<ItemTabButton>("UI/ItemTabButton"), Vector3.zero, Quaternion.identity, itemTabsParent);
            tabButton.Initialize(shopCategory);
            itemTabs.Add(tabButton);
        }

        void SelectCurrentTab(bool isSelected)
        {
            itemTabs[currentTabIndex].SetHighlight(isSelected);
            if (isSelected)
            {
                LoadItemList();
            }
        }

        /// <summary>
        /// Assumes at least one item is listed, since it reads currItemsShown at currentItemIndex
        /// before filling the slots.
        /// </summary>
        public ItemButton ShowCurrentItem()
        {
            var material = currItemsShown[currentItemIndex].Item.GetComponentInChildren<RandomMaterial>();
            var construc = currItemsShown[currentItemIndex].Item.GetComponent<Constructable>();
            // The skin button appears only for a Constructable that allows skin changes and has
            // more than one unlocked material.
            if (construc && construc.CanChangeSkin && material != null && material.unlockedMaterials.Count > 1)
            {
                changeSkinButton.SetActive(true);
            }
            else
            {
                changeSkinButton.SetActive(false);
            }
            // The item's ID, and the ID with a "-Description" suffix, are sent as keys to whatever
            // component on each label handles UpdateKey.
            itemName.SendMessage("UpdateKey", currItemsShown[currentItemIndex].ItemID);
            itemDescription.SendMessage("UpdateKey", currItemsShown[currentItemIndex].ItemID + "-Description");
            itemCost.text = "$ " + currItemsShown[currentItemIndex].Cost;
            int localIndex = 0;
            // Fills slots from left to right with the items at offsets
            // startShownIndex..endShownIndex from the current item.
            for (int i = startShownIndex; i <= endShownIndex; i++)
            {
                // Mathf.Repeat wraps offsets around the list: with 7 items, current index 0 and
                // offset -2, slot 0 shows item 5.
                int current = Mathf.RoundToInt(Mathf.Repeat(currentItemIndex + i, currItemsShown.Count));
                itemButtons[localIndex].Initialize(currItemsShown[current]);
                localIndex++;
            }
            return itemButtons[selectedItemButtonIndex];
        }

        /// <summary>
        /// Drops the current entry from the shown list only; ShopManager's data is left unchanged.
        /// </summary>
        public ItemButton RemoveCurrentItem()
        {
            currItemsShown.RemoveAt(currentItemIndex);
            // Pulls the index back when the last entry was removed: removing index 2 of 3 leaves 2
            // items and index 1.
            currentItemIndex = Mathf.Clamp(currentItemIndex, 0, currItemsShown.Count - 1);
            return ShowCurrentItem();
        }

        /// <summary>
        /// Tabs do not wrap: on the last tab this only re-selects it, and reloading the list resets
        /// the item index to 0.
        /// </summary>
        public ItemButton NextTab()
        {
            SelectCurrentTab(false);
            // Unhighlighting the old tab before the index changes keeps exactly one tab
            // highlighted.
            if (currentTabIndex < itemTabs.Count - 1)
            {
                currentTabIndex++;
            }
            // Selecting the tab already reloads and redraws the list; the ShowCurrentItem call
            // below supplies the centre button to return.
            SelectCurrentTab(true);
            return ShowCurrentItem();
        }
        /// <summary>
        /// Mirrors NextTab and stops at the first tab.
        /// </summary>
        public ItemButton PreviousTab()
        {
            SelectCurrentTab(false);
            if (currentTabIndex > 0)
            {
                currentTabIndex--;
            }
            SelectCurrentTab(true);
            return ShowCurrentItem();
        }

        /// <summary>
        /// Wraps in both directions: stepping past the last item returns to 0, and stepping back
        /// from 0 goes to the last.
        /// </summary>
        public ItemButton NextItem()
        {
            currentItemIndex = Mathf.RoundToInt(Mathf.Repeat(currentItemIndex + 1, currItemsShown.Count));
            return ShowCurrentItem();
        }

        public ItemButton PreviousItem()
        {
            currentItemIndex = Mathf.RoundToInt(Mathf.Repeat(currentItemIndex - 1, currItemsShown.Count));
            return ShowCurrentItem();       
        }
    }
}
