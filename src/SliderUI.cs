/*
 * Arrow-driven slider that shows a 0 to 1 value as an image fill, stepping it by 0.1 per click and
 * disabling whichever arrow has reached its limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderUI : LeftRightUI
{
    public Image image;
    public float fillAmount;

    private float onChangeAmount = 0.1f;

    public void Initialize(float initialValue)
    {
        fillAmount = Mathf.Clamp01(initialValue);
        UpdateUI();
    }

    protected override void UpdateUI()
    {
        image.fillAmount = Mathf.Clamp01(fillAmount);

        arrowLeft.interactable = fillAmount > 0;
        arrowRight.interactable = fillAmount < 1;
    }

    public override void OnClickArrowLeft()
    {
        fillAmount = Mathf.Clamp(fillAmount - onChangeAmount, 0, 1);
        UpdateUI();

        base.OnClickArrowLeft();
    }

    public override void OnClickArrowRight()
    {
        // For example, 0.95 + 0.1 clamps to 1, which then disables the right arrow.
        fillAmount = Mathf.Clamp(fillAmount + onChangeAmount, 0, 1);
        UpdateUI();

        base.OnClickArrowRight();
    }

}
