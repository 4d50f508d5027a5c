/*
 * Freezes and resumes one object's rigidbody, NavMeshAgent and child animators when Unity calls
 * OnPauseGame or OnResumeGame on it by name. Each part is handled only when its serialized flag is
 * set, and parts whose component is missing are skipped. The two methods mirror each other step
 * for step.
 */
using UnityEngine;

public class PauseGame : MonoBehaviour {
    public bool PauseAgent{
        get { return this.pauseAgent; }
        set { this.pauseAgent = value; }
    }

    public bool PauseFSM{
        get { return this.pauseFSM; }
        set { this.pauseFSM = value; }
    }

    [SerializeField]
    private bool pauseFSM;
    [SerializeField]
    private bool pauseAgent;
    [SerializeField]
    private bool pauseRigidbody;
    [SerializeField]
    private bool pauseAnimators;

    /// <summary>
    /// Private and parameterless, so nothing here calls it directly. It runs only when invoked by
    /// name.
    /// </summary>
    private void OnPauseGame()
    {
        if (this.pauseRigidbody)
        {
            Rigidbody body = base.GetComponent<Rigidbody>();
            if (body)
            {
                // Sleep stops the body from being simulated until WakeUp is called on resume.
                body.Sleep();
            }
        }
        if (this.pauseAgent)
        {
            UnityEngine.AI.NavMeshAgent agent = base.GetComponent<UnityEngine.AI.NavMeshAgent>();
            if (agent)
            {
                // Disabling the agent stops its path movement. Re-enabling it on resume lets it
                // move again.
                agent.enabled = false;
            }
        }
        if (this.pauseAnimators)
        {
            // Every animator under this object is frozen, including animators on children.
            Animator[] componentsInChildren = base.GetComponentsInChildren<Animator>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                componentsInChildren[i].speed = 0f;
            }
        }
    }

    private void OnResumeGame()
    {
        if (this.pauseRigidbody)
        {
            Rigidbody body = base.GetComponent<Rigidbody>();
            if (body)
            {
                body.WakeUp();
            }
        }
        if (this.pauseAgent)
        {
            UnityEngine.AI.NavMeshAgent agent = base.GetComponent<UnityEngine.AI.NavMeshAgent>();
            if (agent)
            {
                agent.enabled = true;
            }
        }
        if (this.pauseAnimators)
        {
            Animator[] componentsInChildren = base.GetComponentsInChildren<Animator>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                // Resume always sets speed back to 1, not to whatever speed the animator had
                // before pausing.
                componentsInChildren[i].speed = 1f;
            }
        }
    }
}
