/*
 * Moves its object each frame at speedX/Y/Z units per second, scaled by Time.deltaTime so speed
 * ignores frame rate; local picks the object's own axes or the world axes.
 */
using UnityEngine;

public class SimpleMove : MonoBehaviour
{
    public float speedX;
    public float speedY;
    public float speedZ;
    public bool local = true;

    void Update()
    {
        if (local)
        {
            transform.Translate(speedX * Time.deltaTime, speedY * Time.deltaTime, speedZ * Time.deltaTime, Space.Self);
        }
        else
        {
            transform.Translate(speedX * Time.deltaTime, speedY * Time.deltaTime, speedZ * Time.deltaTime, Space.World);
        }
    }
}
