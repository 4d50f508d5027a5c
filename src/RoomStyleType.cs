/*
 * Room style bit flags; combine them with |, for example Kitchen | Bedroom is 6.
 */
using UnityEngine;

[System.Flags]
public enum RoomStyleType {
    None			= 0,
    LivingRoom		= 1 << 0,
    Kitchen			= 1 << 1,
    Bedroom			= 1 << 2,
    CargoBay		= 1 << 3,
    Corridor		= 1 << 4,
    WorkShop		= 1 << 5,
    Laboratory		= 1 << 6
}
