/*
 * Animates two image fills toward the current-to-max stamina ratio. The second bar starts half a
 * second later, so it trails behind the first. BarTransform exposes this object's transform once
 * Start has cached it.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaBar : MonoBehaviour
{
    [SerializeField]
    private Image firstForegroundBar;
    [SerializeField]
    private Image secondForegroundBar;
    [SerializeField]
    private Image maxBar;

    private Transform barTransform;

    public Transform BarTransform { get { return barTransform; } }


    private void Start()
    {
        barTransform = GetComponent<Transform>();
        firstForegroundBar.fillAmount = 1;
        secondForegroundBar.fillAmount = 1;

    }
    public void UpdateStamina(int currentStamina, int maxStamina)
    {
        // The ints are cast to float before dividing, so 30 of 100 gives 0.3 rather than integer
        // zero.
        UpdateBar(firstForegroundBar, (float)currentStamina / (float)maxStamina);
        UpdateBar(secondForegroundBar, (float)currentStamina / (float)maxStamina, 0.5f);

    }


    void UpdateBar(Image bar,float value, float delay = 0) {
        // The tween starts from the bar's current fill and uses a speed rather than a duration, so
        // larger changes take longer. The onupdate callback writes each interpolated value back to
        // the fill.
        iTween.ValueTo(gameObject, iTween.Hash("from", bar.fillAmount, "to", value, "speed", 1f, "delay", delay, "onupdate", (System.Action<object>)((fillUpdate) =>
        {
            bar.fillAmount = (float)fillUpdate;
        })));
    }
}
