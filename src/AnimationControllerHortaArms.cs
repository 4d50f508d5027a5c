using UnityEngine;

/// <summary>
/// Drives the Light and Water animator flags. Every call leaves at most one of them true.
/// </summary>
public class AnimationControllerHortaArms : MonoBehaviour
{
    public Animator fxs;

    /// <summary>
    /// Disables FXs. Called by ArmsAnimation on the last key of the last animation.
    /// </summary>
    public void DisableFXs()
    {
        fxs.SetBool("Light", false);
        fxs.SetBool("Water", false);

    }

    /// <summary>
    /// Enables plant water vfx AND sound. Called by ArmsAnimation.
    /// </summary>
    public void EnableWater()
    {
        fxs.SetBool("Light", false);
        fxs.SetBool("Water", true);

        // Goes through AudioManager so saved bus volumes are loaded before the first sound.
        AudioManager.PlayOneShot("event:/06_Items/01_Shop_Items/03_Structural_Items/05_Horta/plant_water", this.transform.position);
    }

    /// <summary>
    /// Enables plant light vfx AND sound. Called by ArmsAnimation.
    /// </summary>
    public void EnableLight()
    {
        // Water is cleared here so the two effects never play together.
        fxs.SetBool("Light", true);
        fxs.SetBool("Water", false);
        AudioManager.PlayOneShot("event:/06_Items/01_Shop_Items/03_Structural_Items/05_Horta/plant_light", this.transform.position);
    }
}
