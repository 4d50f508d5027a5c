/*
 * Base for left/right selector widgets: both arrow handlers only fire OnChangeCallback, leaving
 * any value change to subclasses that override them.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeftRightUI : MonoBehaviour
{
    public Button arrowLeft;
    public Button arrowRight;

    public UnityEngine.Events.UnityAction OnChangeCallback;

    protected virtual void UpdateUI()
    {
    }

    public virtual void OnClickArrowLeft()
    {
        if(OnChangeCallback != null)
        {
            OnChangeCallback.Invoke();
        }
    }

    public virtual void OnClickArrowRight()
    {
        if(OnChangeCallback != null)
        {
            OnChangeCallback.Invoke();
        }
    }

    #region INPUT
    /// <summary>
    /// Going through onClick only when the button is interactable keeps a disabled arrow inert for
    /// these input calls as well.
    /// </summary>
    public void InputLeft()
    {
        if(arrowLeft.interactable)
        {
            arrowLeft.onClick.Invoke();
        }
    }

    public void InputRight()
    {
        if(arrowRight.interactable)
        {
            arrowRight.onClick.Invoke();
        }
    }
    #endregion
}
