/*
 * Shows a refrigerator's stored items one kind at a time. Activate groups the items by id into
 * parallel lists of ids and counts. It then shows the first kind and hands the displayed item back
 * to the refrigerator as StoredItem. NavigateLeft and NavigateRight step through the kinds and
 * return the item to display. ShowItem reveals only that item's renderers and fills in the icon,
 * name and count.
 */
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class RefrigeratorUI : MonoBehaviour
{
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")] private string openSFX;
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")] private string closeSFX;
    [SerializeField, FMODUnity.EventRef, FoldoutGroup("Audio")] private string navItemsSFX;
    
    public GameObject rightArrow;
    public GameObject leftArrow;
    public Image objectSprite;
    public Text objectName;
    public Text objectQuantity;
    public Vector3 screenPosOffset;

    private Camera mainCamera;
    private ModuleRefrigerator refrigerator;

    /// <summary>
    /// Parallel lists: objectQuantities[i] is how many stored items share objectIds[i].
    /// </summary>
    private List<string> objectIds;
    private List<int> objectQuantities;
    private int currIdx;

    public void Update()
    {
    }

    public void Activate(ModuleRefrigerator moduleRefrigerator)
    {
        mainCamera = CameraManager.Instance.camera;
        refrigerator = moduleRefrigerator;

        objectIds = new List<string>();
        objectQuantities = new List<int>();
        foreach (var obj in refrigerator.storedItems)
        {
            // A ConstructionBox counts under the id of the constructable it holds; two lamps and a
            // boxed chair give ids [lamp, chair] with counts [2, 1].
            var id = obj is ConstructionBox box ? box.constructable.ObjectId : obj.ObjectId;

            if (!objectIds.Contains(id))
            {
                objectIds.Add(id);
                objectQuantities.Add(1);
            }
            else
            {
                objectQuantities[objectIds.IndexOf(id)]++;
            }
        }

        if (refrigerator.hasStoredItem)
        {
            refrigerator.StoredItem = ShowItem(0);
        }
        else
        {
            // With nothing stored, the window closes instead of showing an item.
            CloseWindow();
        }
    }

    /// <summary>
    /// index must lie within objectIds; Activate calls this only when the refrigerator reports a
    /// stored item.
    /// </summary>
    public GrabObject ShowItem(int index)
    {
        AudioManager.PlayOneShot(navItemsSFX, transform.position);
        
        currIdx = index;

        string id = objectIds[index];
        int count = objectQuantities[index];

        // hide all models
        foreach (var o in refrigerator.storedItems)
        {
            o.SetActiveRenderers(false);
        }

        // showing the active model
        var info = refrigerator.storedItems.Find(obj => obj.ObjectId == id ||
                                                        (obj is ConstructionBox box && box.constructable.ObjectId == id));
        info.SetActiveRenderers(true);

        if (info is ConstructionBox box2)
        {
            id = box2.constructable.ObjectId;
            objectSprite.sprite = Resources.Load<Sprite>("Interface/Icon-Furniture-" + id);
            objectName.text = Localization.Instance.Get("Furniture-" + id);
        }
        else
        {
            objectSprite.sprite = Resources.Load<Sprite>("Interface/Icon-Object-" + id);
            objectName.text = Localization.Instance.Get("Object-" + id);
            // Names containing Cockroach are replaced by the enemy entry.
            if(objectName.text.Contains("Cockroach"))
                objectName.text = Localization.Instance.Get("Enemy-Cockroach");
        }

        objectQuantity.text = 'x' + count.ToString();

        // Each arrow appears only when another kind lies in that direction.
        leftArrow.SetActive(currIdx > 0);
        rightArrow.SetActive(currIdx < objectIds.Count - 1);
        return info;
    }

    public GrabObject NavigateRight()
    {
        // Clamped, so navigating past either end shows the current item again.
        currIdx = Mathf.Min(currIdx + 1, objectIds.Count - 1);
        return ShowItem(currIdx);
    }

    public GrabObject NavigateLeft()
    {
        currIdx = Mathf.Max(currIdx - 1, 0);
        return ShowItem(currIdx);
    }

    public void CloseWindow()
    {
        AudioManager.PlayOneShot(navItemsSFX, transform.position);
        
        gameObject.SetActive(false);
    }
}
