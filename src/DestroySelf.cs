using UnityEngine;

/// <summary>
/// Destroys or hides its object once timer seconds of scaled game time have passed.
/// </summary>
public class DestroySelf : MonoBehaviour
{
    [SerializeField]
    float timer;

    float currentTimer;

    public bool deactivate;

    // Start is called before the first frame update
    void Start()
    {
        currentTimer = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (currentTimer >= timer)
        {
            // A hidden object keeps currentTimer at or above timer. When reactivated it hides
            // again on its next frame unless ResetTimer is called. Start does not run again.
            if(deactivate)
                gameObject.SetActive(false);
            else
                Destroy(this.gameObject);
        }
        else
        {
            currentTimer += Time.deltaTime;
        }
    }

    public void ResetTimer()
    {
        currentTimer = 0;
    }
}
