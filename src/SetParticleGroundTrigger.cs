using UnityEngine;

public class SetParticleGroundTrigger : MonoBehaviour
{
    ParticleSystem pSystem;

    // Start is called before the first frame update
    void Start()
    {
        pSystem = GetComponent<ParticleSystem>();

        // Binds trigger slot 0 to the scene object named "GroundTrigger". That object must exist
        // and carry a Collider when this starts.
        pSystem.trigger.SetCollider(0,GameObject.Find("GroundTrigger").GetComponent<Collider>());
    }

}
