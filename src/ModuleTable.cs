/*
 * Runs a table workstation that holds grabbed items in a fixed set of slot transforms and keeps
 * that state in step across the network. Storing and picking up go through RPCs sent via the
 * server. The owning client decides when to send them, and each client updates its own
 * storedObjects list when the placement or pickup RPC arrives. A full table swaps: the stored item
 * nearest the player goes back to their hand before the new one is placed. Highlighting tracks
 * which characters are looking at the table and outlines either the nearest stored item or the
 * table itself.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModuleTable : Module
{
    /// <summary>
    /// Slot positions; their count is the table's capacity.
    /// </summary>
    public List<Transform> storeTransforms;
    /// <summary>
    /// Items this client counts as stored. Placement adds to it, and OnPickup and the clear calls
    /// remove from it.
    /// </summary>
    List<GrabObject> storedObjects;
    /// <summary>
    /// Characters currently highlighting the table, kept without duplicates by Highlight.
    /// </summary>
    List<Character> whoIsHighlighting;
    /// <summary>
    /// Counts down to the next once-per-second slot check in Update.
    /// </summary>
    float autoFixTimer;
    public override bool hasStoredItem
    {
        get
        {
            return (storedObjects.Count > 0);
		}
    }

    public override bool canStoreItem
    {
        get
        {
            return (storedObjects.Count < storeTransforms.Count);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        whoIsHighlighting = new List<Character>();
        storedObjects = new List<GrabObject>();
    }

    protected override void Update()
    {
        base.Update();

        // Reapplies highlighting every frame. Highlight ignores the duplicate character and
        // recomputes the result for every highlighter.
        if (whoIsHighlighting.Count > 0)
        {
            Highlight(true, whoIsHighlighting[0]);
        }

        if (autoFixTimer > 0)
            autoFixTimer -= Time.deltaTime;
        else
        {
            // Once per second, any GrabObject sitting under a slot but missing from storedObjects
            // is released with Ungrab.
            autoFixTimer = 1;
            foreach (Transform tr in storeTransforms)
            {
                if (tr.childCount > 0)
                {
                    GrabObject grabObject = tr.GetComponentInChildren<GrabObject>();
                    if (!storedObjects.Contains(grabObject))
                    {
                        grabObject.Ungrab();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on all clients. It parents the item to the slot nearest the player and, if that slot
    /// was taken, moves the old item to the nearest empty slot.
    /// </summary>
    [PunRPC]
    void PutItemCloseToPosition(int itemPhotonViewId, Vector3 playerPosition)
    {
        PhotonView itemPhotonView = PhotonView.Find(itemPhotonViewId);
        GrabObject grabObject = itemPhotonView.GetComponent<GrabObject>();
        //Sorts Transforms by distance from player,
        //will place the item store in the closest slot to the player
        List<Transform> storeTransformsCopy = new List<Transform>(storeTransforms);
        storeTransformsCopy.Sort(delegate (Transform x, Transform y)
        {
            return Vector3.Distance(x.position, playerPosition).CompareTo(Vector3.Distance(y.position, playerPosition));
        });
        GrabObject objectInStore = GetObject(storeTransformsCopy[0]);
        grabObject.transform.parent = storeTransformsCopy[0];
        grabObject.transform.localRotation = Quaternion.identity;
        grabObject.transform.localPosition = Vector3.zero;

        //In case there's an item already there, move it the closest tranform to the newly stored item
        if (objectInStore != null)
        {
            // The loop starts at 1 because slot 0 now holds the new item; if no slot is empty, the
            // old item stays where it is.
            for (int i = 1; i < storeTransformsCopy.Count; i++)
            {
                if (storeTransformsCopy[i].childCount == 0)
                {
                    objectInStore.transform.parent = storeTransformsCopy[i];
                    objectInStore.transform.localRotation = Quaternion.identity;
                    objectInStore.transform.localPosition = Vector3.zero;
                    break;
                }
            }
        }

        // The item is counted as stored only here, after it has been placed.
        storedObjects.Add(grabObject);
    }

    public override void OnStoreItem(GrabObject input, int playerPhotonViewId)
    {
        // Only the table owner broadcasts placement; if the player's view or Character can't be
        // found, the table's own position is used to choose the slot.
        if (photonView.IsMine)
        {
            PhotonView playerPhotonView = PhotonView.Find(playerPhotonViewId);
            Character character = null;
            if (playerPhotonView != null)
            {
                character = playerPhotonView.GetComponent<Character>();
            }
            Vector3 playerPosition = transform.position;
            if (character != null)
            {
                playerPosition = character.transform.position;
            }
            photonView.RPC("PutItemCloseToPosition", RpcTarget.AllViaServer, input.photonView.ViewID, playerPosition);
        }
    }

    [PunRPC]
    public override void PickItem(int playerViewID)
    {
        StartCooldown();
        Character c = PhotonView.Find(playerViewID).gameObject.GetComponent<Character>();
        // Only the client that owns the picking character asks for the stored item nearest to it.
        if (storedObjects.Count > 0 && c.photonView.IsMine)
            photonView.RPC("PickSpecificItem", RpcTarget.AllViaServer, playerViewID, GetClosestObject(c.transform.position).photonView.ViewID);
    }

    [PunRPC]
    public override void StoreItem(int itemViewID)
    {
        StartCooldown();
        GrabObject grabObject = PhotonView.Find(itemViewID).gameObject.GetComponent<GrabObject>();
        int playerViewId = -1;
        Character character = null;
        // playerViewId stays -1 and character stays null when nobody is holding the item.
        if (grabObject.whoIsGrabbing)
        {
            playerViewId = grabObject.whoIsGrabbing.photonView.ViewID;
            character = PhotonView.Find(playerViewId).gameObject.GetComponent<Character>();
        }

        if (grabObject != null)
        {
            Highlight(false, character);

            if (grabObject.whoIsGrabbing != null)
            {
                if (grabObject.whoIsGrabbing.objectInReach != null)
                {
                    grabObject.whoIsGrabbing.objectInReach.Highlight(false);
                    grabObject.whoIsGrabbing.objectInReach = null;
                }
                // Clears the grabber's references so that character no longer holds or targets
                // this item.
                grabObject.whoIsGrabbing.grabbing = null;
            }

            FMODUnity.RuntimeManager.PlayOneShot("event:/06_Items/00_General/Place_Item", transform.position);
            grabObject.whatIsStoring = this;
            grabObject.whatIsStoringViewID = photonView.ViewID;
            grabObject.whoIsGrabbing = null;
            grabObject.whoIsGrabbingViewID = -1;
            grabObject.RemovePhysics(true);
            grabObject.ResetShelfTime();

            // canStoreItem is read before the new item is added to storedObjects. On a full table,
            // the owner first sends the stored item nearest the player to their hand, then
            // OnStoreItem sends the placement.
            if (photonView.IsMine && !canStoreItem)
            {
                photonView.RPC("PickSpecificItem", RpcTarget.AllViaServer, playerViewId, GetClosestObject(character.transform.position).photonView.ViewID);
            }

            OnStoreItem(grabObject, playerViewId);
        }
    }

    [PunRPC]
    public void PickSpecificItem(int playerViewID, int itemViewID)
    {
        // Runs on all clients: takes the item out of storedObjects, clears its storing fields and
        // gives it to the player.
        Character c = PhotonView.Find(playerViewID).gameObject.GetComponent<Character>();
        PhotonView itemView = PhotonView.Find(itemViewID);
        GrabObject grabObject = itemView.GetComponent<GrabObject>();
        c.grabTrigger.Reset();
        OnPickup(grabObject);
        grabObject.whatIsStoring = null;
        grabObject.whatIsStoringViewID = -1;
        c.isInteractingWithModule = false;
        
        grabObject.Grab(playerViewID);
        HideRecipeHUD(false);
        tooltipBalloon.HideBalloon();
    }

    public override void OnPickup(GrabObject storedItem)
    {
        storedObjects.Remove(storedItem);
    }

    [PunRPC]
    public override void SpoilItem(int itemViewId, PhotonMessageInfo info)
    {
        if (hasStoredItem)
        {
            GrabObject targetObject = storedObjects.Find((obj) =>
            {
                return obj.photonView.ViewID == itemViewId;
            });

            OnPickup(targetObject);

            // The block below runs only if items are still stored after the spoiled one is
            // removed.
            if (hasStoredItem) //Just to be safe
            {
                targetObject.whatIsStoring = null;
                targetObject.whatIsStoringViewID = -1;
                targetObject = null;
                HideRecipeHUD(false);
                tooltipBalloon.HideBalloon();
                Clean(false);
                DestroyStoredItems();
                CancelProcessing();
            }
        }
    }

    GrabObject GetObject(Transform t)
    {
        if (t.childCount > 0)
        {
            return t.GetChild(0).GetComponent<GrabObject>();
        }
        return null;
    }

    /// <summary>
    /// Nearest stored item by world distance, or null when nothing is stored.
    /// </summary>
    GrabObject GetClosestObject(Vector3 position)
    {
        GrabObject result = null;
        float closestDist = Mathf.Infinity;
        foreach (GrabObject obj in storedObjects)
        {
            float dist = Vector3.Distance(obj.transform.position, position);
            if (result == null ||
                dist < closestDist)
            {
                result = obj;
                closestDist = dist;
            }
        }
        return result;
    }

    public override void DestroyStoredItems()
    {
        // Only the owner destroys the items over the network; other clients keep their lists until
        // reset.
        if (hasStoredItem && photonView.IsMine)
        {
            foreach (GrabObject grab in storedObjects)
            {
                PhotonNetwork.Destroy(grab.photonView);
            }
            storedObjects.Clear();
        }
    }

    /// <summary>
    /// Returns the table to hologram mode, deactivates it, and releases and forgets every stored
    /// item.
    /// </summary>
    public override void Reset()
    {
        currHighlightColor = GameValues.Instance.highlightColorWorkstation;
        
        SetHologramMode(true);
        gameObject.SetActive(false);
        foreach (GrabObject grabObject in storedObjects)
        {
            grabObject.Ungrab();
        }
        timer = 0;
        storedObjects.Clear();
        HideProgressHUD();
    }

    /// <summary>
    /// Adds or removes the character, then recomputes highlights for everyone. A null character
    /// only refreshes them.
    /// </summary>
    public override void Highlight(bool active, Character character)
    {
        currHighlightColor = GameValues.Instance.highlightColorWorkstation;
        if (character != null)
        {
            if (active)
            {
                if (!whoIsHighlighting.Contains(character))
                {
                    whoIsHighlighting.Add(character);
                }
            }
            else
            {
                whoIsHighlighting.Remove(character);
            }
        }

        foreach (GrabObject grabObject in storedObjects)
        {
            grabObject.Highlight(false);
        }

        bool showHighlightProgressbar = false;
        foreach (Character c in whoIsHighlighting)
        {
            // An empty-handed character with items to take, or a holding character facing a full
            // table, sees the item they would pick or swap. A holding character with free space
            // lights the table instead.
            if ((!c.isGrabbing && hasStoredItem) || (c.isGrabbing && !canStoreItem))
            {
                GrabObject closestObject = GetClosestObject(c.transform.position);
                if (closestObject != null)
                {
                    closestObject.Highlight(true);
                }
            }
            else if (c.isGrabbing && canStoreItem)
                showHighlightProgressbar = true;
        }

        targetHighlight = showHighlightProgressbar ? 1 : 0;
        outlineHighlight = showHighlightProgressbar;

        foreach (Renderer m in GetComponentsInChildren<Renderer>())
        {
            // Only renderers with "PBR" in their shader name get the _Highlight keyword and value.
            if (m.material.shader.name.Contains("PBR"))
            {
                if (!m.material.IsKeywordEnabled("_Highlight"))
                {
                    m.material.EnableKeyword("_Highlight");
                }
                m.material.SetFloat("_Highlight", targetHighlight);
            }
        }
    }
}
