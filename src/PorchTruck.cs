/*
 * Starts the truck's Animator and plays the delivery sound at the truck once LoopManager raises
 * OnGameStarted, which it subscribes to in Start.
 */
using UnityEngine;

public class PorchTruck : MonoBehaviour
{
    Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();
        LoopManager.Instance.OnGameStarted += OnGameStarted;
    }

    void OnGameStarted()
    {
        animator.enabled = true;
        AudioManager.PlayOneShot("event:/02_UI/01_General_UI/truck_delivery", transform.position);
    }
}
