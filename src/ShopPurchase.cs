/*
 * Plain data for one shop order: item, prefab, timing, price paid, skin, spawned object and spawn
 * position.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopPurchase
{
	public string itemID;
	public GameObject prefab;
	public float time;
	public float timer;
	public bool instantiated = false;
	public int pricePaid;
	public int skinIndex;
	public GrabObject grabObject;
	public Vector3 instantiatePos;
}
