/*
 * Inspector-editable bundle of prefabs, material lists and object settings for one room style,
 * marked Serializable so Unity stores it inside other serialized components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RoomStyle
{
    public RoomStyleType type;

    public GameObject prefabFloor;
    public List<Material> floorMaterials;

    [Space]
    public GameObject prefabWallInnerCorner;

    public GameObject prefabWallOuterCorner;

    public GameObject prefabWallMiddle;

    public GameObject prefabWallMiddle2;

    public List<Material> wallMaterials;

    [Space]
    public bool isObjectDropRandom;

    public int objectAmount;
    public List<GameObject> preexistingObjects;
}
