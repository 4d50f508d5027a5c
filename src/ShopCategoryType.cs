/*
 * Shop categories; All sits at value 4, between Objects and FarmItem, not at the end.
 */
using UnityEngine;

public enum ShopCategoryType{
    Workstation,
    Furniture,
    Decoration,
    Objects,
    All,
    FarmItem,
    Lights,
}
