/*
 * Drives the speech balloon above a module. It shows one or more icon sprites found by name, an
 * optional sale badge, and auto-hides after a timer. Visibility lives in the animator's
 * "isShowing" bool, while currentBalloon records the first shown id so that repeated requests for
 * the same balloon do nothing. A static HideAll flag suppresses every balloon across all
 * instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModuleTooltipBalloon : MonoBehaviour
{
    public List<Image> objectIcons;
    public List<Image> dividersPlus;
    public List<Image> dividersSlash;
    public GameObject canvas;
    /// <summary>
    /// While true, Update hides every balloon and the Show methods return at once.
    /// </summary>
    public static bool HideAll = false;
    public Transform main;
    public GameObject saleIcon;
    float timer;
    bool shouldHide;
    Animator animator;
    /// <summary>
    /// First id of the balloon on screen, or empty when hidden; the IsShowing checks compare
    /// against it.
    /// </summary>
    public string currentBalloon = "";
    Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public bool isShowing
    {
        get
        {
            // Reports false when the animator is missing, inactive or has no controller, instead
            // of reading the bool.
            if (animator && animator.gameObject.activeInHierarchy && animator.runtimeAnimatorController)
                return animator.GetBool("isShowing");
            return false;
        }
    }

    private void Start()
    {
        animator = GetComponent<Animator>();
        HideBalloon();
        canvas.SetActive(false);
        ShowSaleIcon(false);

        // Sprites are keyed by asset name; Dictionary.Add throws if two sprites share a name.
        Sprite[] allSprites = Resources.LoadAll<Sprite>("Interface/");
        foreach (Sprite s in allSprites)
            sprites.Add(s.name, s);
    }

    void Update()
    {
        if (HideAll)
            HideBalloon();

        // A balloon still at local height 0 is lifted to 0.5.
        if (transform.localPosition.y == 0)
            transform.localPosition = new Vector3(0, 0.5f, 0);
        
        //Hide after {timer} seconds
        if (shouldHide)
        {
            // The countdown runs only while the balloon is visible.
            if (isShowing)
            {
                timer -= Time.deltaTime;
                if (timer <= 0)
                {
                    HideBalloon();
                }
            }
        }
    }

    public void UpdateTimer(float duration)
    {
        timer = duration;
        shouldHide = true;
    }

    public void HideBackground()
    {
        main.GetComponent<Image>().enabled = false;
    }

    public void SetScale(Vector3 scale)
    {
        objectIcons[0].gameObject.transform.localScale = scale;
        canvas.transform.GetChild(0).transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
    }

    public void SetArrowColor(Color color)
    {
        canvas.transform.GetChild(0).GetComponent<Image>().color = color;
    }

    //Shows a single speech balloon with single icon
    public void ShowBalloon(string id, float duration = 0)
    {
        if (HideAll)
            return;

        ShowBalloon(new string[]{ id }, false, duration);
    }

    //Shows a speech balloon with one or more icons on it
    public void ShowBalloon(string[] ids, bool showPlusSign, float duration = 0)
    {
        if (HideAll)
            return;

        // Only the first id is compared, so any request whose first id matches the balloon already
        // shown is ignored, even if later ids differ.
        if (currentBalloon == ids[0])
            return;

        Module module = GetComponentInParent<Module>();
        if (module)
        {
            ShipRoom[] currentRooms = module.GetCurrentRoom();
            if (currentRooms != null && currentRooms.Length > 0)
            {
                ShipRoom currentRoom = currentRooms[0];
                // No balloon appears while the module's first room is under active fog of war.
                if (currentRoom && currentRoom.fogofWar && currentRoom.fogofWar.fogofWarActive)
                    return;
            }
        }

        // The number of ids must be smaller than the number of plus dividers, e.g. 3 dividers
        // allow at most 2 icons; longer requests show nothing.
        if (ids.Length < dividersPlus.Count)
        {
            if (animator == null)
                animator = GetComponent<Animator>();

            if (animator != null && animator.gameObject.activeInHierarchy && animator.runtimeAnimatorController)
                animator.SetBool("isShowing", true);

            int i = 0;
            for (; i < ids.Length; i++)
            {
                if (i > 0)
                {
                    dividersPlus[i-1].gameObject.SetActive(showPlusSign);
                    dividersSlash[i-1].gameObject.SetActive(!showPlusSign);
                }
                objectIcons[i].gameObject.SetActive(true);
                // Looks up "Icon-" plus the id; when no sprite exists, that icon slot is hidden.
                Sprite sprite = GetSprite("Icon-" + ids[i]);
                if (sprite != null)
                {
                    objectIcons[i].sprite = sprite;
                }
                else
                    objectIcons[i].gameObject.SetActive(false);
            }

            // Hides the unused icon slots and the dividers in front of them.
            for(;i < objectIcons.Count; i++)
            {
                objectIcons[i].gameObject.SetActive(false);
                if (i > 0)
                {
                    dividersPlus[i - 1].gameObject.SetActive(false);
                    dividersSlash[i - 1].gameObject.SetActive(false);
                }
            }

            // A zero duration leaves the earlier auto-hide state as it was.
            if (duration > 0)
            {
                timer = duration;
                shouldHide = true;
            }
            
            currentBalloon = ids[0];

            if (currentBalloon == "Done")
            {
                AudioManager.PlayOneShot("event:/02_UI/01_General_UI/item_rdy_green_check", transform.position);
            }
        }
    }

    public void HideBalloon(string name = "")
    {
        // An empty name hides unconditionally; otherwise the balloon hides only if the first
        // icon's sprite name contains that name.
        if (string.IsNullOrEmpty(name) ||
            objectIcons[0].sprite.name.Contains(name))
        {
            if (animator != null)
            {
                animator.SetBool("isShowing", false);
            }
            timer = 0;
            shouldHide = false;
            currentBalloon = "";
        }
    }

    public Sprite GetSprite(string name)
    {
        if (sprites.TryGetValue(name, out Sprite ret))
            return ret;

        return null;
    }

    public bool IsShowingDone()
    {
        return currentBalloon == "Done";
    }

    public bool IsShowingNoEnergy()
    {
        return currentBalloon == "NoEnergy";
    }

    public bool IsShowingDirty()
    {
        return currentBalloon == "DirtyWorkstation";
    }

    public void ShowSaleIcon(bool status)
    {
        if (HideAll)
            return;

        if (status)
        {
            // The balloon is scaled to 1.1 with the badge and 0.8 without it.
            main.localScale = Vector3.one * 1.1f;
            saleIcon.SetActive(true);
        }
        else
        {
            main.localScale = Vector3.one * 0.8f;
            saleIcon.SetActive(false);
        }
    }
}
