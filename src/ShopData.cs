/*
 * Keeps the shop's catalogue as an asset: a list of entries, each giving a prefab with its cost,
 * time, category, purchase limit and award requirement. Editor buttons flag entries that share a
 * prefab and reorder the list. Each entry computes its unlock state from the achievements manager
 * and builds an ID string from the prefab's components the first time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using SelvoVik.OutOfSpace.UI;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/ShopData", fileName = "ShopData")]
public class ShopData:ScriptableObject
{
    [SerializeField]
    [TableList]
    private List<ConstructableShopData> items = new List<ConstructableShopData>();
    public List<ConstructableShopData> Items => items;

    private List<GameObject> duplicates;
    /// <summary>
    /// Entries whose prefab appears more than once are coloured red; CheckColor reads that colour
    /// to show the "Duplicated!" box.
    /// </summary>
    [Button("Check Duplicates")]
    private void CheckDuplicates()
    {
        duplicates = items
                     .GroupBy(x => x.Item)
                     .Where(group => group.Count() > 1)
                     .Select(group => group.Key)
                     .ToList();
        foreach(var item in items)
        {
            if (duplicates.Contains(item.Item))
            {
                item.ItemColor = Color.red;
            }else
            {
                item.ItemColor = Color.white;
            }
        }
    }

    /// <summary>
    /// Both sorts replace the list with a stably ordered copy, so equal keys keep their relative
    /// order.
    /// </summary>
    [Button("Sort => Name")]
    private void SortByName()
    {
        items = items
                .OrderBy(x => x.Item.name)
                .ToList();
    }

    [Button("Sort => Cost")]
    private void SortByCost()
    {
        items = items
                .OrderBy(x => x.Cost)
                .ToList();
    }
}

[System.Serializable]
public class ConstructableShopData
{
    [SerializeField] 
    [ObjectFromFolderPopup("", "prefab", false)] 
    [InfoBox("Duplicated!", "CheckColor")] 
    private GameObject item;
    public GameObject Item { get => item; set=>item = value; }

    [SerializeField]
    private int cost;
    public int Cost { get => cost; set => cost = value; }

    [SerializeField]
    private float time;
    public float Time { get => time; set => time = value; }

    [SerializeField]
    private ShopCategoryType shopCategory;
    public ShopCategoryType ShopCategory
    {
        get => shopCategory;
    }

    public SaleCategoryType saleCategory;

    /// <summary>
    /// A limit of 0 is treated by the shop UI as no cap on purchases.
    /// </summary>
    [SerializeField]
    private int limit;
    public int Limit
    {
        get => limit;
    }

    public AwardType awardRequisite;

    private bool CheckColor()
    {
        return itemColor == Color.red;
    }
    /// <summary>
    /// Entries with no award requirement are always unlocked; others ask the achievements manager
    /// on every read.
    /// </summary>
    public bool IsUnlocked
    {
        get
        {
            return awardRequisite == AwardType.None || AchievementsManager.Instance.ShopUnlock(awardRequisite);
        }
    }

    private Color itemColor;
    public Color ItemColor { set => itemColor = value; }

    private string _itemID;
    /// <summary>
    /// The ID is built once and cached, so changing Item afterwards does not change it.
    /// </summary>
    public string ItemID
    {
        get
        {
            // A RandomObject gets a fixed ID, a GrabObject gets "Object-" plus its ObjectId, and
            // anything else needs a Constructable and gets "Furniture-" plus its ObjectId.
            if(string.IsNullOrEmpty(_itemID))
            {
                if (Item.GetComponent<RandomObject>()!=null)
                {
                    _itemID = "Object-Box-Christmas";
                }
                else if (Item.GetComponent<GrabObject>() != null)
                {
                    _itemID = "Object-" + Item.GetComponent<GrabObject>().ObjectId;
                }
                else
                {
                    _itemID = "Furniture-" + Item.GetComponent<Constructable>().ObjectId;
                }
            }
            return _itemID;
        }
    }
}
