/*
 * Runs a rotating shop discount for one TV module and shows it in the module's tooltip balloon.
 * The network owner counts down a timer and picks the next discounted item, usually by a weighted
 * lottery over categories whose conditions currently hold. It then broadcasts AddSale/RemoveSale
 * RPCs so every client edits the shared ShopManager sale list. The chosen index reaches other
 * clients through OnPhotonSerializeView, so all clients show the same balloon. A dirty or
 * unpowered TV withdraws its sale and shows a warning balloon instead.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModuleTV : Module, IPunObservable
{
    /// <summary>
    /// Seconds left before the owner rotates the sale; starting at zero makes the first powered
    /// owner frame pick a sale at once.
    /// </summary>
    float nextSaleTimer = 0;
    /// <summary>
    /// Index into ShopManager.UnlockedShopData of the discounted item; the owner writes it and
    /// other clients receive it through serialization.
    /// </summary>
    short currSaleIndex;

    /// <summary>
    /// Category of the current sale; NextSale reads it across every ModuleTV so that two TVs avoid
    /// discounting the same category.
    /// </summary>
    SaleCategoryType categoryInSale = SaleCategoryType.None;
    /// <summary>
    /// Base ticket counts used by the TicketsFor methods, e.g. Death enters the lottery with 5
    /// tickets and Fatigue with 1.
    /// </summary>
    public Dictionary<SaleCategoryType, int> ticketForCategory = new Dictionary<SaleCategoryType, int>
    {
        { SaleCategoryType.Fatigue, 1 },
        { SaleCategoryType.Hunger, 3 },
        { SaleCategoryType.Power, 2 },
        { SaleCategoryType.Water, 4 },
        { SaleCategoryType.Death, 5 },
        { SaleCategoryType.Storage, 2 },
        { SaleCategoryType.Safety, 4 },
        { SaleCategoryType.Efficiency, 2 },
        { SaleCategoryType.Cleanliness, 4 },
        { SaleCategoryType.Money, 4 },
    };

    protected override void Update()
    {
        base.Update();
        // Sales run only on a clean, powered TV; otherwise the else branch withdraws the sale.
        if (isPowered && !IsDirty)
        {
            animator.SetBool("Powered", true);
            if (!LoopManager.Instance.GamePaused)
            {
                // Rotation and balloon updates wait while the shop screen is open.
                if (ShopManager.Instance.shopUI == null || !ShopManager.Instance.shopUI.isActiveAndEnabled)
                {
                    if (photonView.IsMine)
                    {
                        // Puts this TV's item back on the sale list whenever it is missing from
                        // it, so the discount stays listed while the TV runs.
                        if (ShopManager.Instance.UnlockedShopData[currSaleIndex] != null &&
                            !ShopManager.Instance.itemsInSale.Contains(ShopManager.Instance.UnlockedShopData[currSaleIndex].ItemID))
                        {
                            photonView.RPC("AddSale", RpcTarget.All, currSaleIndex);
                        }

                        nextSaleTimer -= Time.deltaTime;
                        // On expiry the old item is removed on all clients before NextSale changes
                        // the index, so RemoveSale and AddSale each receive their own index.
                        if (nextSaleTimer <= 0)
                        {
                            if (ShopManager.Instance.UnlockedShopData[currSaleIndex] != null)
                            {
                                photonView.RPC("RemoveSale", RpcTarget.All, currSaleIndex);
                            }
                            NextSale();
                            photonView.RPC("AddSale", RpcTarget.All, currSaleIndex);
                            nextSaleTimer = GameValues.Instance.TVDiscountDuration;
                        }
                    }

                    // Runs on every client and uses the serialized index, so remote players see
                    // the same sale balloon.
                    if (ShopManager.Instance.UnlockedShopData[currSaleIndex] != null)
                    {
                        tooltipBalloon.ShowSaleIcon(true);
                        tooltipBalloon.ShowBalloon(ShopManager.Instance.UnlockedShopData[currSaleIndex].ItemID);
                    }
                    else
                    {
                        tooltipBalloon.ShowSaleIcon(false);
                        tooltipBalloon.HideBalloon();
                    }
                }
            }
        }
        else
        {
            animator.SetBool("Powered", false);
            // The range check keeps the list lookup from failing when the stored index is outside
            // the current unlocked list.
            if (photonView.IsMine && currSaleIndex < ShopManager.Instance.UnlockedShopData.Count && 
                                     currSaleIndex >= 0 && ShopManager.Instance.UnlockedShopData[currSaleIndex] != null)
            {
                photonView.RPC("RemoveSale", RpcTarget.All, currSaleIndex);
            }
            tooltipBalloon.ShowSaleIcon(false);

            // Dirty takes priority over no power, and the IsShowing checks avoid asking for the
            // same balloon every frame.
            if (isDirty && !tooltipBalloon.IsShowingDirty())
                tooltipBalloon.ShowBalloon("DirtyWorkstation");
            else if (!isPowered && !tooltipBalloon.IsShowingNoEnergy())
                tooltipBalloon.ShowBalloon("NoEnergy");
        }
    }

    public override void OnDeconstruct()
    {
        if (photonView.IsMine)
        {
            // Withdraws the discount on all clients when the TV is taken down.
            photonView.RPC("RemoveSale", RpcTarget.All, currSaleIndex);
        }
    }
    
    /// <summary>
    /// Chooses the next sale index. With chance in 0..99, the values 0..33 (34%) or forceRandom
    /// pick any unlocked item that is not already on sale and does not cost zero. Other rolls use
    /// the category lottery and fall back to the random path when no category or item fits.
    /// </summary>
    private void NextSale(bool forceRandom = false)
    {
        int chance = UnityEngine.Random.Range(0, 100);
        if (chance <= 33 || forceRandom)
        {
            do
            {
                currSaleIndex = (short)UnityEngine.Random.Range(0, ShopManager.Instance.UnlockedShopData.Count);

                categoryInSale = ShopManager.Instance.UnlockedShopData[currSaleIndex].saleCategory;
            }
            while (ShopManager.Instance.itemsInSale.Contains(ShopManager.Instance.UnlockedShopData[currSaleIndex].ItemID) ||
                   ShopManager.Instance.UnlockedShopData[currSaleIndex].Cost == 0); //Don't put iems up for free discount on the TV
        }
        else
        {
            SaleCategoryType category = Lotery();

            // Redraws while another TV already discounts the drawn category; after 6 redraws (7
            // draws in total) it switches to the random path.
            int tries = 0;
            //If category is already in sale, change it
            while (ModuleManager.Instance.Modules.Find(m => { return (m is ModuleTV) && m != this && (m as ModuleTV).categoryInSale == category; }) != null)
            {
                if (tries > 5)
                {
                    NextSale(true);
                    return;
                }
                else
                {
                    tries++;
                    category = Lotery();
                }
            }
            
            // None means the lottery had no tickets, because no category condition currently
            // holds.
            if (category == SaleCategoryType.None)
            {
                NextSale(true);
                return;
            }

            List<ConstructableShopData> itemsInCategory = new List<ConstructableShopData>(ShopManager.Instance.UnlockedShopData.FindAll
                                                                                          (unlocked => unlocked.saleCategory == category));
            //Removes Broom sales if there's only one player
            if (MultiplayerManager.instance.playerCharacters.Count == 1)
                itemsInCategory.RemoveAll(data => data.ItemID.Contains("Broom"));

            if (itemsInCategory.Count == 0)
            {
                NextSale(true);
                return;
            }

            currSaleIndex = (short)ShopManager.Instance.UnlockedShopData.IndexOf(itemsInCategory[UnityEngine.Random.Range(0, itemsInCategory.Count)]);
            categoryInSale = ShopManager.Instance.UnlockedShopData[currSaleIndex].saleCategory;

            // Resets the counter that fed this category, so Safety and Water get no tickets until
            // their condition builds up again.
            if (categoryInSale == SaleCategoryType.Safety)
            {
                LoopManager.Instance.timesEnergyCoreWasAttacked = 0;
            }
            else if (categoryInSale == SaleCategoryType.Water)
            {
                Bucket.timeBeingCarriedEmpty = 0.0f;
            }
        }
    }

    /// <summary>
    /// Fills a list with one entry per ticket and picks one uniformly, so each category wins in
    /// proportion to its tickets. Example: Hunger 5 and Power 2 give a list of 7, so Hunger wins 5
    /// out of 7 times.
    /// </summary>
    SaleCategoryType Lotery()
    {
        List<SaleCategoryType> tickets = new List<SaleCategoryType>();
        foreach(SaleCategoryType cat in (SaleCategoryType[])Enum.GetValues(typeof(SaleCategoryType)))
        {
            int tickCount = TicketsForCategory(cat);
            for (int i = 0; i < tickCount; ++i)
                tickets.Add(cat);
        }

        if (tickets.Count > 0)
            return tickets[UnityEngine.Random.Range(0, tickets.Count)];

        return SaleCategoryType.None;
    }

    /// <summary>
    /// None and any unlisted value get 0 tickets, so Lotery can never draw them.
    /// </summary>
    int TicketsForCategory(SaleCategoryType category)
    {
        switch (category)
        {
            case SaleCategoryType.Fatigue: return TicketsForFatigue();
            case SaleCategoryType.Hunger: return TicketsForHunger();
            case SaleCategoryType.Power: return TicketsForPower();
            case SaleCategoryType.Water: return TicketsForWater();
            case SaleCategoryType.Death: return TicketsForDeath();
            case SaleCategoryType.Storage: return TicketsForStorage();
            case SaleCategoryType.Safety: return TicketsForSafety();
            case SaleCategoryType.Efficiency: return TicketsForEfficiency();
            case SaleCategoryType.Cleanliness: return TicketsForCleanliness();
            case SaleCategoryType.Money: return TicketsForMoney();
            default: return 0;
        }
    }

    /// <summary>
    /// The first player at or above the critical hunger ratio sets the base of 3 and adds 2, and
    /// each further player adds 2: one player gives 5, two give 7.
    /// </summary>
    int TicketsForHunger()
    {
        int tickets = 0;
        foreach (PlayerCharacter player in MultiplayerManager.instance.playerCharacters)
        {
            PlayerStats stats = player.GetComponent<PlayerStats>();

            if ((float)stats.currentHunger / GameValues.Instance.HungerMax >= GameValues.Instance.HungerCritical)
            {
                if (tickets == 0)
                    tickets = ticketForCategory[SaleCategoryType.Hunger];
                tickets += 2;
            }
        }

        return tickets;
    }

    /// <summary>
    /// Same pattern as hunger with base 1 and a step of 1: one tired player gives 2, two give 3.
    /// </summary>
    int TicketsForFatigue()
    {
        int tickets = 0;
        foreach(PlayerCharacter player in MultiplayerManager.instance.playerCharacters)
        {
            PlayerStats stats = player.GetComponent<PlayerStats>();
            
            if (((float)(stats.currentFatigue) / stats.GetMaxFatigue()) >= GameValues.Instance.FatigueCritical)
            {
                if (tickets == 0)
                    tickets = ticketForCategory[SaleCategoryType.Fatigue];
                tickets += 1;
            }
        }

        return tickets;
    }

    int TicketsForPower()
    {
        // Counts rooms that are clean, have a clean core and have that core switched off; two or
        // more such rooms earn the Power tickets.
        List<ShipRoom> outRooms = RoomManager.Instance.Rooms.FindAll(r => !r.IsDirty && r.roomCore != null && !r.roomCore.IsDirty && !r.roomCore.isOn);
        if (outRooms.Count >= 2)
            return ticketForCategory[SaleCategoryType.Power];
        else
            return 0;
    }

    int TicketsForWater()
    {
        // Bucket.timeBeingCarriedEmpty is the seconds counter that NextSale clears when a Water
        // sale is chosen.
        if (Bucket.timeBeingCarriedEmpty > 30.0f)
            return ticketForCategory[SaleCategoryType.Water];
        else
            return 0;
    }

    int TicketsForDeath()
    {
        // Any existing ModuleCleaner blocks Death tickets, even while a player is dead.
        if (ModuleManager.Instance.Modules.Find(m => m is ModuleCleaner) != null)
            return 0;

        if (MultiplayerManager.instance.playerCharacters.Find(p => p.dead) != null)
            return ticketForCategory[SaleCategoryType.Death];

        return 0;
    }

    int TicketsForStorage()
    {
        // Needs more than 3 recorded cooks and no refrigerator module yet.
        if (LoopManager.Instance.timesCookedToOfferStorage > 3)
        {
            if (ModuleManager.Instance.Modules.Find(m => m is ModuleRefrigerator) == null)
                return ticketForCategory[SaleCategoryType.Storage];
        }

        return 0;
    }

    int TicketsForSafety()
    {
        if (LoopManager.Instance.timesEnergyCoreWasAttacked > 0)
        {
            return ticketForCategory[SaleCategoryType.Safety];
        }

        return 0;
    }

    int TicketsForEfficiency()
    {
        // No tickets when there is no powered room, when any powered room still has an unused
        // outlet, or when bookshelves are at least as many as powered rooms.
        List<ShipRoom> targets = RoomManager.Instance.Rooms.FindAll(r => r.roomCore != null && r.roomCore.isOn);
        List<Module> bookshelves = ModuleManager.Instance.Modules.FindAll(m => m is ModuleBookshelf);

        if (targets.Count == 0 
            || targets.Find(r => r.outlets.Find(o => !o.isBeingUsed) != null)
            || targets.Count <= bookshelves.Count)
            return 0;
        return ticketForCategory[SaleCategoryType.Efficiency];
    }

    int TicketsForCleanliness()
    {
        // A single dirty room with a switched-on core is enough.
        if (RoomManager.Instance.Rooms.Find(r => r.IsDirty && r.roomCore != null && r.roomCore.isOn) != null)
            return ticketForCategory[SaleCategoryType.Cleanliness];
        return 0;
    }

    int TicketsForMoney()
    {
        // Needs more than 300 seconds of match time, less than 100 total spent in the shop, and no
        // bike module.
        if (LoopManager.Instance.matchTime > 300.0f && ShopManager.Instance.totalSpent < 100 && ModuleManager.Instance.Modules.Find(m => m is ModuleBike) == null)
            return ticketForCategory[SaleCategoryType.Money];
        return 0;
    }
    
    /// <summary>
    /// Runs on every client; an index that is out of range or points at a null entry does nothing.
    /// </summary>
    [PunRPC]
    void AddSale(short index)
    {
        if (!IsValidSaleIndex(index) || ShopManager.Instance.UnlockedShopData[index] == null)
            return;
        ShopManager.Instance.itemsInSale.Add(ShopManager.Instance.UnlockedShopData[index].ItemID);
    }

    [PunRPC]
    void RemoveSale(short index)
    {
        if (!IsValidSaleIndex(index) || ShopManager.Instance.UnlockedShopData[index] == null)
            return;
        ShopManager.Instance.itemsInSale.Remove(ShopManager.Instance.UnlockedShopData[index].ItemID);
    }

    /// <summary>
    /// Shared bounds check for RPC arguments and received serialized indices.
    /// </summary>
    private bool IsValidSaleIndex(short index)
    {
        return index >= 0 && index < ShopManager.Instance.UnlockedShopData.Count;
    }

    void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(currSaleIndex);
        }
        else
        {
            // A received index outside the local unlocked list is ignored and the previous index
            // is kept.
            short receivedIndex = (short)stream.ReceiveNext();
            if (IsValidSaleIndex(receivedIndex))
                currSaleIndex = receivedIndex;
        }
    }

}
