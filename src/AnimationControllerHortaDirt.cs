using System.Collections;
using UnityEngine;

/// <summary>
/// Plant state effects: leaf tint, leaf particles and delayed dirt spawns.
/// </summary>
public class AnimationControllerHortaDirt : MonoBehaviour
{
    public GameObject dirtSpawn;
    public ParticleSystem leavesParticle;
    public GameObject smallDirt;
    public GameObject mediumDirt;
    public GameObject[] leavesObjs;
    public Color lowColor, midColor, highColor;

    /// <summary>
    /// Spawns 'small' dirt. Called by ArmsAnimation when the plant is about to die.
    /// </summary>
    public void SpawnSmallDirt()
    {
        leavesParticle.Play();
        ChangeMaterialColorToMid();
        StartCoroutine(InstantiateMediumDirt());
    }

    /// <summary>
    /// Spawns 'medium' dirt. Called by ArmsAnimation when the plant is still in good state.
    /// </summary>
    public void SpawnMediumDirt()
    {
        // Low tint plus two dirt spawns. SpawnSmallDirt uses the mid tint and one spawn.
        ChangeMaterialColorToLow();
        leavesParticle.Play();
        StartCoroutine(InstantiateMediumDirt());
        // Each coroutine spawns one piece, so both appear together after the same 0.5 s delay.
        StartCoroutine(InstantiateMediumDirt());
    }

    /// <summary>
    /// Resets leaves' color to normal.
    /// </summary>
    public void Reset()
    {
        // Unity also calls a method named Reset in the editor when the component is added or
        // reset.
        ChangeMaterialColorToHigh();
    }

    /// <summary>
    /// Spawns one smallDirt at dirtSpawn's position as it is 0.5 s after the call.
    /// </summary>
    IEnumerator InstantiateMediumDirt()
    {
        yield return new WaitForSeconds(0.5f);
        GameObject.Instantiate(smallDirt, dirtSpawn.transform.position, Quaternion.identity);
    }

    void ChangeMaterialColorToLow()
    {
        for (int i = 0; i < leavesObjs.Length; i++)
        {
            // Each leaf needs a Renderer on itself. .material gives it its own copy, so shared
            // materials are untouched.
            leavesObjs[i].GetComponent<Renderer>().material.SetColor("_MainColor", lowColor);
        }
    }
    void ChangeMaterialColorToMid()
    {
        for (int i = 0; i < leavesObjs.Length; i++)
        {
            leavesObjs[i].GetComponent<Renderer>().material.SetColor("_MainColor", midColor);
        }
    }
    void ChangeMaterialColorToHigh()
    {
        for (int i = 0; i < leavesObjs.Length; i++)
        {
            leavesObjs[i].GetComponent<Renderer>().material.SetColor("_MainColor", highColor);
        }
    }
}
