/*
 * Runs a networked shop. A player opens it through RPCs, moves between tabs and items in ShopUI,
 * and buys the selected item with credits from LoopManager. Each buy becomes a ShopPurchase that
 * counts down in Update and then opens a delivery portal effect; when the effect's callback fires,
 * the master client spawns the networked box or object. PurchasesUI lists each purchase until it
 * is grabbed or until a 30-second UITimer runs out. currentItemButton is shared by the navigation,
 * purchase and skin RPCs, so ShowRecipeHUD or a navigation RPC has to set it before a purchase or
 * skin change.
 */
using SelvoVik.OutOfSpace.UI;
using FMODUnity;
using Photon.Pun;
using Rewired;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class ShopManager : MonoBehaviourPun, IPunObservable
{
    /// <summary>
    /// Filled lazily by the Instance getter.
    /// </summary>
    private static ShopManager instance;
    [SerializeField]
    [EventRef]
    [FoldoutGroup("Audio", 1)]
    private string buySFX;
    [SerializeField]
    [EventRef]
    [FoldoutGroup("Audio", 1)]
    private string cantBuySFX;
    [SerializeField]
    [EventRef]
    [FoldoutGroup("Audio", 1)]
    private string closeSFX;
    [SerializeField]
    [EventRef]
    [FoldoutGroup("Audio", 1)]
    private string navItemsSFX;
    [SerializeField]
    [EventRef]
    [FoldoutGroup("Audio", 1)]
    private string navTabsSFX;
    [SerializeField]
    [EventRef]
    [FoldoutGroup("Audio", 1)]
    private string doneSFX;
    public ShopUI shopUI;

    private PurchasesUI purchasesUI;

    /// <summary>
    /// The item selected in the open shop. Navigation RPCs replace it, and purchases, skin changes
    /// and limit removal read it.
    /// </summary>
    private ItemButton currentItemButton;
    private bool firstPurchase;


    public List<ConstructableShopData> shopData;
    /// <summary>
    /// Rebuilt from shopData only when AchievementsManager raises maskReady. Random boxes draw from
    /// this list.
    /// </summary>
    public List<ConstructableShopData> UnlockedShopData;
    public List<string> itemsInSale;
    public List<ShopPurchase> shopPurchases = new List<ShopPurchase>();
    /// <summary>
    /// Staging list that lets UpdatePurchases and RemoveUIItem mark purchases for removal without
    /// changing shopPurchases while it is being enumerated. It is emptied at the end of every
    /// unpaused UpdatePurchases.
    /// </summary>
    public List<ShopPurchase> shopPurchasesPickedUp = new List<ShopPurchase>();
    public List<UITimer> purchaseUITimer = new List<UITimer>();
    /// <summary>
    /// Counts purchases of each shop entry. NewPurchase compares the count against the entry's
    /// Limit.
    /// </summary>
    public Dictionary<ConstructableShopData, int> purchasesHistory = new Dictionary<ConstructableShopData, int>();
    private Transform _delivery;
    /// <summary>
    /// -1 means nobody is using the shop. The value is synchronised through OnPhotonSerializeView.
    /// </summary>
    public int whoIsUsingPhotonId = -1;
    private float refreshTimer = 0.5f;

    private bool firstOpen = true;
    public int totalSpent;
    public static ShopManager Instance
    {
        get
        {
            // Calls FindObjectOfType on every access until a ShopManager is found; after that the
            // cached value is returned.
            if (instance == null)
            {
                instance = FindObjectOfType<ShopManager>();
            }
            return instance;
        }
    }

    public PlayerCharacter whoIsUsing
    {
        get
        {
            if (whoIsUsingPhotonId != -1)
            {
                // Resolves the stored view ID to its PlayerCharacter on every access and caches
                // nothing.
                return PhotonView.Find(whoIsUsingPhotonId).gameObject.GetComponent<PlayerCharacter>();
            }
            else
            {
                return null;
            }
        }
    }
    public bool beingUsed => !(whoIsUsingPhotonId == -1);

    public Transform deliveryTransform
    {
        get
        {
            // The lookup is cached only once the delivery object exists. Until then every access
            // searches by name again and returns null.
            if (_delivery == null)
            {
                var del = GameObject.Find("Delivery(Clone)");
                if (del)
                {
                    _delivery = del.transform.Find("DeliveryPosition");
                }
            }

            return _delivery;
        }
    }
    protected void Start()
    {
        ShopData sd = Resources.Load<ShopData>("ShopData");
        List<ConstructableShopData> seenItems = sd.Items;
        purchasesUI = UIManager.Instance.SetUIActive<PurchasesUI>(true);
        // Ordering by category groups the items for the tab lists. OrderBy is stable, so items in
        // the same category keep their asset order.
        shopData = seenItems.OrderBy(x => x.ShopCategory).ToList();
        totalSpent = 0;
    }

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    protected void Update()
    {
        if (AchievementsManager.Instance.maskReady)
        {
            // Clearing the flag below means the unlocked list is rebuilt once for each signal, not
            // on every frame.
            UnlockedShopData = shopData.FindAll(x => x.IsUnlocked);
            AchievementsManager.Instance.maskReady = false;
        }
        UpdatePurchases();
    }

    private void UpdatePurchases()
    {
        // While the game is paused no delivery timer, UI timer or removal moves on.
        if (LoopManager.Instance.GamePaused)
            return;

        foreach (ShopPurchase sp in shopPurchases)
        {
            if (!sp.instantiated)
            {
                // Example with time = 10: the timer counts down from 10, and on the frame it first
                // goes below zero the purchase is counted in totalSpent and spawned. The timer is
                // then pinned at 0 so this branch does not fire again.
                if (sp.timer > 0) //Normal Animation
                {
                    sp.timer -= Time.deltaTime;
                }
                else if (sp.timer < 0) //Trigger Animation
                {
                    totalSpent += sp.pricePaid;
                    InstantiatePurchaseOnPorch(sp);
                    sp.timer = 0;
                }
                // Progress is passed as the fraction of time left; for example, timer 2.5 of time
                // 10 gives 0.25.
                purchasesUI.UpdateUIItem(sp, sp.timer / sp.time);
                // Once delivery starts, a single 30-second UITimer is queued for the purchase; the
                // Any check stops duplicates.
                if (sp.timer <= 0 && !purchaseUITimer.Any(o => o.sp == sp))
                {
                    purchaseUITimer.Add(new UITimer(sp, 30f));
                }
            }
            else
            {
                if (sp.grabObject != null && sp.grabObject.isBeingGrabbed)
                {
                    // Sent on every frame the spawned object is held, for as long as the purchase
                    // is still in shopPurchases.
                    photonView.RPC("RemoveUIItem", RpcTarget.All, sp.prefab.name);
                }
            }
        }

        // Iterating backwards lets RemoveAt drop an entry without shifting entries that have not
        // been visited yet.
        for (int i = purchaseUITimer.Count - 1; i >= 0; i--)
        {
            UITimer item = purchaseUITimer[i];
            item.timer -= Time.deltaTime;
            if (item.timer <= 0)
            {
                // An expired timer removes the purchase from the list and the UI even if its
                // object was never picked up.
                shopPurchasesPickedUp.Add(item.sp);
                purchasesUI.RemoveUIItem(item.sp);
                purchaseUITimer.RemoveAt(i);
            }
        }

        foreach (ShopPurchase p in shopPurchasesPickedUp)
        {
            shopPurchases.Remove(p);
        }

        shopPurchasesPickedUp.Clear();
    }

    [PunRPC]
    private void RemoveUIItem(string prefabName)
    {
        // Matches by prefab name and takes the first hit, so with two pending purchases of the
        // same prefab the earlier one is removed.
        var sp = shopPurchases.Find(o => o.prefab.name == prefabName);
        shopPurchasesPickedUp.Add(sp);
        purchasesUI.RemoveUIItem(sp);
    }

    [PunRPC]
    private void ChangeSkin()
    {
        // Works on the prefab behind the selected button, not on a spawned instance.
        var c = currentItemButton.ItemData.Item.GetComponent<Constructable>();

        if (!c || !c.CanChangeSkin)
            return;

        RandomMaterial randomSkin = currentItemButton.ItemData.Item.GetComponentInChildren<RandomMaterial>();
        // Only the client that owns the shop user sends the change. Item index -1 tells
        // SetTextureIndex to target the selected button.
        if (randomSkin != null && c != null && whoIsUsing.photonView.IsMine)
        {
            photonView.RPC("SetTextureIndex", RpcTarget.All, -1, randomSkin.NextUnlockedIndex(c.textureIndex));
        }
    }

    private void InstantiatePurchaseOnPorch(ShopPurchase purchase)
    {
        // Random.insideUnitSphere adds up to one unit of offset, so several deliveries do not land
        // on exactly the same spot.
        Vector3 instantiatePos = deliveryTransform.position + Random.insideUnitSphere;
        purchase.instantiatePos = instantiatePos;
        var go = Instantiate(Resources.Load<GameObject>("FX_ItemDeliveryPortal"), instantiatePos, deliveryTransform.rotation);

        //send to the custom event callback the purchase object to be instantiated when the vfx animation ends

        go.GetComponent<CallbackEvent>().callbackAction += this.InstantiatePorchVFXCallback;
        // The portal effect passes the purchase back to InstantiatePorchVFXCallback when its
        // animation ends. The portal is destroyed 5 seconds after it is created.
        go.GetComponent<CallbackEvent>().callbackObject = purchase;

        Destroy(go, 5f);

        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/item_spawn", go.transform.position - Vector3.up);

        StartCoroutine(DelayedPlay(doneSFX, 0.5f));
    }
    IEnumerator DelayedPlay(string evnt, float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioManager.PlayOneShot(evnt, transform.position);
    }

    /// triggered on the animation's end
    public void InstantiatePorchVFXCallback(object obj)
    {
        ShopPurchase purchase = (ShopPurchase)obj;

        // Only the master client creates networked objects and marks the purchase as instantiated.
        // Other clients only play the portal effect.
        if (PhotonNetwork.IsMasterClient)
        {
            GameObject go = null;
            Constructable c = purchase.prefab.GetComponent<Constructable>();
            if (c != null)
            {
                // A Constructable item is delivered as a construction box whose prefab name
                // depends on its boxType. The box is given the item's ObjectId and prefab name,
                // and its skin is applied once its constructable exists.
                go = PhotonNetwork.InstantiateSceneObject("GrabObject_ConstructionBox_" + c.boxType.ToString(), purchase.instantiatePos, deliveryTransform.rotation, 0, null);
                ConstructionBox cb = go.GetComponent<ConstructionBox>();
                StartCoroutine(WaitAndSetTexture(purchase.skinIndex, cb));
                cb.ObjectId = c.ObjectId;
                cb.photonView.RPC("SetPrefabName", RpcTarget.All, c.gameObject.name);
            }
            else
            {
                go = PhotonNetwork.InstantiateSceneObject(purchase.prefab.name, purchase.instantiatePos, deliveryTransform.rotation, 0, null);
            }
            purchase.grabObject = go.GetComponent<GrabObject>();
            purchase.instantiated = true;
        }
    }

    /// <summary>
    /// Checks again every 0.5 seconds until the box has its constructable, then sends the chosen
    /// skin index to all clients.
    /// </summary>
    private IEnumerator WaitAndSetTexture(int index, ConstructionBox box)
    {
        yield return new WaitForSeconds(0.5f);
        if (box.constructable)
        {
            box.constructable.photonView.RPC("SetTextureIndex", RpcTarget.All, index);
        }
        else
        {
            StartCoroutine(WaitAndSetTexture(index, box));
        }
    }

    [PunRPC]
    private void SetTextureIndex(int itemIndex, int textureIndex)
    {
        // -1 targets the selected button's item and refreshes the preview. Any other value is an
        // index into shopData, as ShowRecipeHUD sends it.
        if (itemIndex == -1)
        {
            if (currentItemButton && currentItemButton.ItemData.Item && currentItemButton.ItemData.Item.GetComponent<Constructable>())
            {
                currentItemButton.ItemData.Item.GetComponent<Constructable>().textureIndex = textureIndex;
                shopUI.ShowCurrentItem();
            }
        }
        else
        {
            shopData[itemIndex].Item.GetComponent<Constructable>().textureIndex = textureIndex;
        }
    }

    /// <summary>
    /// Finds the price by comparing the instance name with each entry's prefab name plus "(Clone)";
    /// for example, an entry named Chair matches an object named Chair(Clone). A box reports the
    /// name of its constructable.
    /// </summary>
    public int ItemCost(GrabObject grab)
    {
        string itemName = string.Empty;
        ConstructionBox box = grab.GetComponent<ConstructionBox>();

        if (box && box.constructable)
        {
            itemName = box.constructable.name;
        }
        else
        {
            itemName = grab.name;
        }

        foreach (ConstructableShopData constructable in shopData)
        {
            if (itemName == constructable.Item.name + "(Clone)")
            {
                return constructable.Cost;
            }
        }

        // An unmatched pet box costs 0. If every shop entry is a RandomObject, an unmatched item
        // takes the first entry's cost; anything else costs 0.
        if (box && box.constructable is ModulePets)
            return 0;

        if (shopData.FindAll(data => data.Item.GetComponent<RandomObject>()).Count == shopData.Count)
        {
            return shopData[0].Cost;
        }

        return 0;
    }

    /// <summary>
    /// Uses the same "(Clone)" name match as the GrabObject overload and returns 0 when nothing
    /// matches.
    /// </summary>
    public int ItemCost(Constructable c)
    {
        string itemName = c.name;

        foreach (ConstructableShopData constructable in shopData)
        {
            if (itemName == constructable.Item.name + "(Clone)")
            {
                return constructable.Cost;
            }
        }

        return 0;
    }

    public ShopCategoryType ItemCategory(GrabObject grab)
    {
        string itemName = string.Empty;
        ConstructionBox box = grab.GetComponent<ConstructionBox>();

        if (box && box.constructable)
        {
            itemName = box.constructable.name;
        }
        else
        {
            itemName = grab.name;
        }

        foreach (ConstructableShopData constructable in shopData)
        {
            if (itemName == constructable.Item.name + "(Clone)")
            {
                return constructable.ShopCategory;
            }
        }

        // Items not found in shopData count as Workstation.
        return ShopCategoryType.Workstation;
    }

    [PunRPC]
    public void CheckItemPurchase(PhotonMessageInfo info)
    {
        // Runs on each client that receives the RPC, using that client's currentItemButton and
        // LoopManager credits.
        if (currentItemButton.Cost <= LoopManager.Instance.Credits)
        {
            LoopManager.Instance.Credits -= currentItemButton.Cost;

            if (currentItemButton.ItemData.ShopCategory == ShopCategoryType.FarmItem)
            {
                LoopManager.Instance.hasShopped = true;
            }

            AchievementsManager.Instance.AddValueAchievement("SpendShop", currentItemButton.Cost);
            NewPurchase();
            // When a challenge subscribes to the Shop delegate, it receives shopData after each
            // buy, and the item list is reloaded to reflect its changes.
            if (ChallengeManager.Instance.Shop != null && ChallengeManager.Instance.Shop.GetInvocationList().Length > 0)
            {
                ChallengeManager.Instance.Shop.Invoke(shopData);
                currentItemButton = shopUI.LoadItemList(false);
            }
            AudioManager.PlayOneShot(buySFX, transform.position);
        }
        else
        {
            Debug.Log("SHOP > Not enough credits!");
            AudioManager.PlayOneShot(cantBuySFX, transform.position);
        }
    }

    public void NewPurchase(ShopPurchase shopPurchase = null)
    {
        // True when there is no incoming purchase, i.e. a fresh buy from the current button. Only
        // then is the purchase limit checked.
        bool isNewPurchase = shopPurchase == null;
        ConstructableShopData data;
        if (shopPurchase == null) 
        {
            var itemPrefab = currentItemButton.ItemData.Item;
            var itemId = currentItemButton.ItemID;
            var textureIndex = currentItemButton && currentItemButton.ItemData.Item && currentItemButton.ItemData.Item.GetComponent<Constructable>() ? currentItemButton.ItemData.Item.GetComponent<Constructable>().textureIndex : 0;

            // A RandomObject button buys a random unlocked item from the same category; with 4
            // such items, Random.Range(0, 4) picks index 0 to 3. The item ID is replaced, and a
            // random unlocked skin is picked when the item has a RandomMaterial.
            if (currentItemButton.ItemData.Item.GetComponent<RandomObject>())
            {
                var itemsInCategory = UnlockedShopData.FindAll(o => o.ShopCategory == currentItemButton.ItemData.ShopCategory);
                itemPrefab = itemsInCategory[Random.Range(0, itemsInCategory.Count)].Item;
                itemId = "Object-Box-Christmas";
                if (itemPrefab.GetComponentInChildren<RandomMaterial>())
                {
                    textureIndex = itemPrefab.GetComponentInChildren<RandomMaterial>().GetRandomUnlockedIndex();
                }
            }
            data = currentItemButton.ItemData;
            shopPurchase = new ShopPurchase()
            {
                itemID = itemId,
                prefab = itemPrefab,
                time = currentItemButton.ItemData.Time,
                timer = currentItemButton.ItemData.Time,
                pricePaid = currentItemButton.Cost,
                skinIndex = textureIndex
            };
        } else
        {
            // An incoming purchase takes the first entry whose ItemID contains the purchase's
            // itemID as a substring.
            data = shopData.Find(obj => obj.ItemID.Contains(shopPurchase.itemID));
        }
        
        shopPurchases.Add(shopPurchase);
        purchasesUI.AddUIItem(shopPurchase, data.ShopCategory);
        if (!purchasesHistory.ContainsKey(data))
        {
            purchasesHistory.Add(data, 0);
        }
        purchasesHistory[data] += 1;

        // Example with Limit 2: the second fresh buy brings the count to 2 and the item is removed
        // from the list. Incoming purchases add to the count but never remove the item. A Limit of
        // 0 or less means no limit.
        if (isNewPurchase && data.Limit > 0 && purchasesHistory[data] == data.Limit)
        {
            currentItemButton = shopUI.RemoveCurrentItem();
        }
    }

    [PunRPC]
    public void ShowRecipeHUD(int viewID, int seed)
    {
        // Store the user first, because whoIsUsing below resolves through this ID.
        whoIsUsingPhotonId = viewID;
        shopUI = UIManager.Instance.SetUIActive<ShopUI>(true);

        ControllerGlyph[] controllerGlyphs = shopUI.GetComponentsInChildren<ControllerGlyph>();

        // Controller glyphs are shown for the user's last active Rewired controller.
        if (whoIsUsing.rewiredPlayer != null)
        {
            Controller activeController = whoIsUsing.rewiredPlayer.controllers.GetLastActiveController();

            foreach (ControllerGlyph controllerSet in controllerGlyphs)
            {
                controllerSet.ControllerChanged(activeController);
            }
        }

        // Player Colors
        Color color = shopUI.playerColors[whoIsUsing.playerData.ColorId];

        // Player Head
        int index = whoIsUsing.playerData.HeadId.IndexOf("Group"); 
        // The head icon is found from the part of HeadId before "Group". If "Group" is missing or
        // sits at the start, the player's colour, icon and name are not set.
        if (index > 0)
        {
            string plainHead = whoIsUsing.playerData.HeadId.Remove(index);
            Sprite mHeadIcon = null;

            foreach (Sprite headIcon in shopUI.headIcons)
            {
                if (headIcon.name.Contains(plainHead))
                {
                    mHeadIcon = headIcon;
                    break;
                }
            }

            shopUI.SetPlayerUI(color, mHeadIcon, whoIsUsing.playerData.Nickname);
        }

        // In the tutorial every item except cleaner, horta, chair and battery is priced at 999.
        if (Spaceship.Instance.IsTutorialLevel)
        {

            List<ConstructableShopData> list = Instance.shopData.FindAll(
                sd =>
                !sd.ItemID.Contains("Cleaner") &&
                    !sd.ItemID.Contains("Horta") &&
                      !sd.ItemID.Contains("Chair")
                        && !sd.ItemID.Contains("Battery")
                       
                       
             );

            list.ForEach(d => d.Cost = 999);
        }
        shopUI.LoadTabList();
        currentItemButton = shopUI.LoadItemList(true);
        // The challenge hook runs only on the first time the shop is opened in this manager's
        // lifetime. Later opens keep whatever it changed.
        if (firstOpen)
        {
            firstOpen = false;
            if (ChallengeManager.Instance.Shop != null && ChallengeManager.Instance.Shop.GetInvocationList().Length > 0)
            {
                ChallengeManager.Instance.Shop.Invoke(shopData);
                shopUI.LoadItemList(false);
            }
        }

        // Each client gets the same seed, so the random sequence matches everywhere. Only the shop
        // user's client sends a skin index for each item with a RandomMaterial.
        System.Random seededRandom = new System.Random(seed);
        for (int i = 0; i < shopData.Count; i++)
        {
            var data = shopData[i];
            RandomMaterial mat = data.Item.GetComponentInChildren<RandomMaterial>();
            if (mat != null)
            {
                Constructable c = data.Item.GetComponent<Constructable>();
                if (c && whoIsUsing.photonView.IsMine)
                {
                    photonView.RPC("SetTextureIndex", RpcTarget.All, i, mat.NextUnlockedIndex(seededRandom.Next(0, mat.materials.Count)));
                }
            }
        }
        AudioManager.PlayOneShot("event:/02_UI/03_Shop_New/shop_open", transform.position);
    }


    [PunRPC]
    public void HideRecipeHUD()
    {
        // Clearing the ID ends beingUsed and whoIsUsing for all clients once the value is
        // synchronised.
        whoIsUsingPhotonId = -1;
        UIManager.Instance.SetUIActive<ShopUI>(false);
        AudioManager.PlayOneShot(closeSFX, transform.position);
    }

    [PunRPC]
    public void ShowNextRecipeCategory(PhotonMessageInfo info)
    {
        // The navigation RPCs replace currentItemButton with whatever button ShopUI now selects.
        currentItemButton = shopUI.NextTab();
        AudioManager.PlayOneShot(navTabsSFX, transform.position);
    }

    [PunRPC]
    public void ShowPreviousRecipeCategory(PhotonMessageInfo info)
    {
        currentItemButton = shopUI.PreviousTab();
        AudioManager.PlayOneShot(navTabsSFX, transform.position);
    }

    [PunRPC]
    public void ShowNextRecipe(PhotonMessageInfo info)
    {
        currentItemButton = shopUI.NextItem();
        AudioManager.PlayOneShot(navItemsSFX, transform.position);
    }

    [PunRPC]
    public void ShowPreviousRecipe(PhotonMessageInfo info)
    {
        currentItemButton = shopUI.PreviousItem();
        AudioManager.PlayOneShot(navItemsSFX, transform.position);
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // Only the shop user's view ID is synchronised. Purchases travel only through RPCs.
            stream.SendNext(whoIsUsingPhotonId);
            
        }
        else
        {
            whoIsUsingPhotonId = (int)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Holds the countdown that keeps a delivered purchase visible in PurchasesUI. UpdatePurchases
    /// sets it to 30 seconds and removes the purchase when it reaches zero.
    /// </summary>
    public class UITimer
    {
        public ShopPurchase sp;
        public float timer;

        public UITimer(ShopPurchase sp, float timer)
        {
            this.sp = sp;
            this.timer = timer;
        }
    }
}
