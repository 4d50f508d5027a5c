/*
 * Spawns a water drop object where particles from this system hit an object on layer 8. The drop
 * is placed 0.3 units below each collision point.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleTriggerWater : MonoBehaviour
{
    public Transform waterDrop;
    public ParticleSystem part;
    public List<ParticleCollisionEvent> collisionEvents;

    // Start is called before the first frame update
    void Start()
    {
        part = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>();
    }
    void OnParticleCollision(GameObject other)
    {
        // Fills the reused list with this frame's hits on other. Hits on other layers are read but
        // spawn nothing.
        int numCollisionEvents = part.GetCollisionEvents(other, collisionEvents);
        if (other.layer == 8)
        {
            for (int i = 0; i < numCollisionEvents; i++)
            {
                Instantiate(waterDrop, new Vector3(collisionEvents[i].intersection.x, collisionEvents[i].intersection.y - .3f, collisionEvents[i].intersection.z), Quaternion.identity);
            }
        }
    }
}
