/*
 * Shows an object's localized title, description and icon in a panel opened by the "isOpen"
 * animator bool, with arrows the caller turns on or off. Hiding plays either a purchase or a close
 * trigger, each with its own sound. Icon sprites are loaded once, on first lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecipeHUD : MonoBehaviour
{
	public GameObject hudParent;
	public Image spriteRenderer;
	public Text outputTitle;
	public Text outputDesc;
	public GameObject leftArrow;
	public GameObject rightArrow;
	public Animator animator;

    [HideInInspector] public bool isShowing;

	List<Sprite> sprites;

	string showObject;

	public void Hide(bool purchased)
    {
		isShowing = false;
		animator.SetBool("isOpen", false);
		if (purchased)
		{
			animator.SetTrigger("Purchase");
			AudioManager.PlayUISound(UISound.Select);
		}
		else
		{
			animator.SetTrigger("Close");
			AudioManager.PlayUISound(UISound.Cancel);
		}
	}

	public void Show(string objectID, bool left, bool right)
	{
		// The open sound plays only on the first show, so switching items while the panel is open
		// is silent.
		if (!isShowing)
        {
			AudioManager.PlayUISound(UISound.ShopOpen);
		}
		isShowing = true;
		animator.SetBool("isOpen", true);
		showObject = objectID;
		outputTitle.text = Localization.Instance.Get(objectID);
		// The description key is the ID plus "-DESC", and the icon name is "Icon-" plus the ID.
		outputDesc.text = Localization.Instance.Get(objectID + "-DESC");
		var sprite = GetSprite("Icon-" + objectID);
		if (sprite != null)
		{
			spriteRenderer.enabled = true;
			spriteRenderer.sprite = sprite;
		}
		else
        {
			spriteRenderer.enabled = false;
		}

		rightArrow.SetActive(right);
		leftArrow.SetActive(left);
	}

	public Sprite GetSprite(string name)
	{
		if(sprites == null)
        {
			// Loads every sprite under the Resources folder "Interface/" on first use; later calls
			// search the cached list, and no match returns null, which hides the image.
			sprites = new List<Sprite>(Resources.LoadAll<Sprite>("Interface/"));
		}

		return sprites.Find((obj => obj.name == name));
	}
}
