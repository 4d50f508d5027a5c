/*
 * Rotates its object each frame by speedX/Y/Z degrees per second, scaled by Time.deltaTime; local
 * chooses whether the axes are the object's own or the world's.
 */
using UnityEngine;

public class SimpleRotation : MonoBehaviour
{
    public float speedX;
    public float speedY;
    public float speedZ;
    public bool local = true;

    void Update()
    {
        if (local)
        {
            transform.Rotate(speedX * Time.deltaTime, speedY * Time.deltaTime, speedZ * Time.deltaTime, Space.Self);
        }
        else
        {
            transform.Rotate(speedX * Time.deltaTime, speedY * Time.deltaTime, speedZ * Time.deltaTime, Space.World);
        }
    }
}
