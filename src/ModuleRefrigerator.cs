/*
 * Holds grabbed items in a list while powered. Each frame it pins them to storeTransform, and
 * while powered it resets their shelf time. When power drops it shows the first item and, outside
 * quarantine, opens the door and ejects everything. Update detects power changes through
 * wasPowerdOn and drives the animator's "Stages" integer, where 1 plays with the open sound and 0
 * with the close sound. Players in range are tracked by view ID to open and close the door. The
 * HUD RPCs let one player browse stored items through the UI manager's window, and the current
 * selection is kept in storedItem for pickup.
 */
using Photon.Pun;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class ModuleRefrigerator : Module
{
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio", 1)] private string openSFX;
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio", 1)] private string closeSFX;

    [SerializeField, Title("Refrigerator")]
    [Required("Missing refrigerator animator!")]
    private Animator refrigeratorAnimator;

    /// <summary>
    /// Index 0 is the item ShowFirst reveals. Items leave this list when grabbed (seen in Update),
    /// picked up, destroyed or ejected.
    /// </summary>
    public List<GrabObject> storedItems;

    /// <summary>
    /// Photon view IDs of characters currently in reach; an ID is never added twice, and an empty
    /// list closes the door.
    /// </summary>
    private List<int> charactersReached = new List<int>();

    private RefrigeratorUI ui;
    public RefrigeratorManagerUI uiManager;

    /// <summary>
    /// Power state from the previous frame, so Update runs the on and off transition steps once per
    /// change rather than every frame.
    /// </summary>
    bool wasPowerdOn;

    public override bool hasStoredItem => storedItems.Count > 0;
    /// <summary>
    /// Uses &lt; so storing is refused once the list holds capacity items;
    /// with a capacity of 4, a fifth item is not accepted.
    /// </summary>
    public override bool canStoreItem => storedItems.Count < GameValues.Instance.RefrigeratorCapacity && isPowered;

    protected override void Start()
    {
        base.Start();
        // Replaces any list set in the Inspector with an empty one.
        storedItems = new List<GrabObject>();
        uiManager = GetComponentInChildren<RefrigeratorManagerUI>();
    }

    protected override void Update()
    {
        base.Update();

        // Re-enabled every frame, so turning the animator off elsewhere lasts at most one frame.
        refrigeratorAnimator.enabled = true;

        // Walks backwards so RemoveAt(i) does not shift items not yet visited; a grabbed item is
        // released from the refrigerator, and every other item is pinned to storeTransform.
        for (int i = storedItems.Count - 1; i >= 0; i--)
        {
            GrabObject item = storedItems[i];

            if (item.isBeingGrabbed)
            {
                storedItems.RemoveAt(i);
                item.whatIsStoring = null;
            }
            else
            {
                item.transform.position = storeTransform.position;
            }
        }

        if (isPowered)
        {
            // Runs once when power comes on: it hides every stored item and returns the door to
            // stage 0.
            if (!wasPowerdOn)
            {
                refrigeratorAnimator.SetBool("HasItem", true);
                HideAll();
                wasPowerdOn = true;
                refrigeratorAnimator.SetInteger("Stages", 0);
            }
            // Resetting shelf time on every powered frame keeps stored items from aging while the
            // power is on.
            foreach (var stored in storedItems)
            {
                stored.ResetShelfTime();
            }
        }
        else
        {
            // Runs on every unpowered frame, so the first item stays visible for as long as the
            // power is off.
            ShowFirst();
            if (wasPowerdOn)
            {
                refrigeratorAnimator.SetBool("HasItem", false);
                wasPowerdOn = false;

                // During quarantine the door stays shut and the items stay inside;
                // OnFinishQuarantine does the ejection later if the power is still off.
                if(!InQuarantine)
                {
                    refrigeratorAnimator.SetInteger("Stages", 1);
                    ExpurgeStoredItems();
                }
            }
        }

    }

    public override void OnStartStoreItem(GrabObject item)
    {

    }

    public override void OnStartQuarantine()
    {
        if (refrigeratorAnimator.GetInteger("Stages") == 1)
        {
            refrigeratorAnimator.SetInteger("Stages", 0);
        }
    }

    public override void OnFinishQuarantine()
    {
        if (!isPowered)
        {
            refrigeratorAnimator.SetInteger("Stages", 1);
            ExpurgeStoredItems();
        }
    }

    public override void OnStoreItem(GrabObject input, int playerPhotonViewId)
    {
        // No capacity or duplicate check here; canStoreItem is the gate.
        storedItems.Add(input);
    }

    [PunRPC]
    public override void ShowRecipeHUD(int idx, int playerViewID = -1)
    {
        // While another character holds the HUD, a second request is ignored.
        if (whoIsUsing) return;

        if (hasStoredItem)
        {
            // If no view matches, for example with the default -1, whoIsUsing stays null but the
            // window still opens.
            PhotonView view = PhotonView.Find(playerViewID);

            if (view != null)
            {
                whoIsUsing = view.GetComponent<Character>();
            }

            tooltipBalloon.HideBalloon(string.Empty);

            ui = uiManager.OpenWindow(this);

            // Selects index 0 so storedItem is set before any navigation.
            storedItem = ui.ShowItem(0);

            isHUDActive = true;
        }
        else
        {
            // With nothing stored, no window opens and player input is released.
            blockPlayerInput = false;
        }
    }

    [PunRPC]
    public override void HideRecipeHUD(bool purchased = false)
    {
        if (ui != null)
        {
            ui.CloseWindow();
        }

        whoIsUsing = null;
        isHUDActive = false;
    }

    public override void OnCancelProcessing(GrabObject input)
    {
        blockPlayerInput = false;
        currentRecipe = null;
        HideRecipeHUD(false);
    }

    public override void OnPickup(GrabObject storedItem)
    {
        // Only an item from the list becomes storedItem, but renderers are re-enabled for any
        // non-null item passed in.
        if (storedItems.Contains(storedItem))
        {
            this.storedItem = storedItem;
        }
        storedItems.Remove(storedItem);

        if (storedItem)
        {
            storedItem.SetActiveRenderers(true);
        }
    }

    [PunRPC]
    public override void ShowNextRecipe(PhotonMessageInfo info)
    {
        storedItem = ui.NavigateRight();
    }

    [PunRPC]
    public override void ShowPreviousRecipe(PhotonMessageInfo info)
    {
        storedItem = ui.NavigateLeft();
    }

    public override void DestroyStoredItems()
    {
        if (hasStoredItem)
        {
            storedItem = null;

            // Walks backwards for safe removal. Items with a Cockroach component stay stored; the
            // rest leave the list on every client, but only the owner of this view destroys them
            // over the network.
            for (int i = storedItems.Count - 1; i >= 0; i--)
            {
                var item = storedItems[i];

                if (item.GetComponent<Cockroach>() == null)
                {
                    storedItems.RemoveAt(i);
                    if (photonView.IsMine)
                        PhotonNetwork.Destroy(item.photonView);
                }
            }
        }
    }

    [PunRPC]
    public override void SpoilItem(int itemViewId, PhotonMessageInfo info)
    {
        if (hasStoredItem)
        {
            // OnPickup takes the spoiled item out of the list before DestroyStoredItems runs, so
            // that item survives while the other non-cockroach items are destroyed.
            var obj = storedItems.Find(obj => obj.photonView.ViewID == itemViewId);

            if (obj != null)
            {
                OnPickup(obj);
                obj.whatIsStoring = null;
                obj.whatIsStoringViewID = -1;
                obj = null;

                HideRecipeHUD(false);

                tooltipBalloon.HideBalloon(string.Empty);
                Clean(false);
                DestroyStoredItems();
                CancelProcessing();
            }
        }
    }

    public override void ExpurgeStoredItems()
    {
        // Only the owner moves each item one unit along the refrigerator's forward axis; every
        // client ungrabs and shows it. The list is cleared after the loop because removing inside
        // foreach would throw.
        foreach (GrabObject storedItem in storedItems)
        {
            if (photonView.IsMine)
            {
                storedItem.transform.Translate(transform.forward * 1, Space.World);
            }

            storedItem.Ungrab();
            storedItem.SetActiveRenderers(true);
        }

        storedItems.Clear();
    }

    public void ExpurgeStoredItem(int itemViewId)
    {
        if (!hasStoredItem)
        {
            return;
        }

        // Same steps as ExpurgeStoredItems, for the single item whose view ID matches.
        var storedItem = storedItems.Find(obj => obj.photonView.ViewID == itemViewId);
        if(photonView.IsMine)
        {
            storedItem.transform.Translate(transform.forward, Space.World);
        }

        storedItem.Ungrab();

        storedItems.Remove(storedItem);
        storedItem.SetActiveRenderers(true);
    }

    public void HideAll()
    {
        foreach (GrabObject storedItem in storedItems)
        {
            storedItem.SetActiveRenderers(false);
        }
    }

    public void ShowFirst()
    {
        if (storedItems.Count > 0)
        {
            storedItems[0].SetActiveRenderers(true);
        }
    }

    public void ActivateRenderers(GrabObject stored, bool activate = true)
    {
        // GetComponentsInChildren skips children whose GameObject is inactive, so their renderers
        // are left as they are.
        var rends = stored.GetComponentsInChildren<Renderer>();
        foreach (var rend in rends)
        {
            rend.enabled = activate;
        }
    }

    public override void OnModuleReached(Character player, bool enter)
    {
        // Unpowered: exits are still recorded so the list stays accurate, but entries are ignored
        // and the door is not touched.
        if (!isPowered)
        {
            if (!enter)
                charactersReached.Remove(player.photonView.ViewID);
            return;
        }
        if (enter)
        {
            if (!charactersReached.Contains(player.photonView.ViewID))
                charactersReached.Add(player.photonView.ViewID);
        }
        else
        {
            charactersReached.Remove(player.photonView.ViewID);
        }
        // The last character leaving closes an open door, plays the close sound and hides the
        // items; any character present opens a closed door unless in quarantine, and the first
        // item is shown either way.
        if (charactersReached.Count == 0)
        {
            if (refrigeratorAnimator.GetInteger("Stages") == 1)
            {
                refrigeratorAnimator.SetInteger("Stages", 0);
                AudioManager.PlayOneShot(closeSFX, thisTransform.position);
                HideAll();
            }
        }
        else
        {
            if (refrigeratorAnimator.GetInteger("Stages") == 0)
            {
                if (!InQuarantine)
                {
                    refrigeratorAnimator.SetInteger("Stages", 1);
                    AudioManager.PlayOneShot(openSFX, thisTransform.position);
                }

                ShowFirst();
            }
        }
    }
}
