/*
 * Runs one state at a time for an owner object held in obj. The current state is entered, updated
 * on each Update call, and exited when the machine switches to another.
 */
using UnityEngine;

public class SimpleStateMachine
{
    public abstract class State
    {
        public Machine stateMachine;

        /// <summary>
        /// Lets a state reference be tested as a bool, as the currentState setter does.
        /// </summary>
        public static implicit operator bool(State state)
        {
            return state != null;
        }

        public virtual void OnStateEnter()
        {
        }

        public virtual void OnStateUpdate()
        {
        }

        public virtual void OnStateExit()
        {
        }

        public void StartState(State state)
        {
            stateMachine.StartState(state);
        }
    }

    public class Machine
    {
        public object obj;
        State _currentState;
        bool started;
        bool changingState;

        public State currentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                // Assigning the same state again only clears changingState; a different state
                // exits the old one before it is entered itself.
                if (_currentState != value)
                {
                    if (_currentState)
                    {
                        _currentState.OnStateExit();
                    }
                    _currentState = value;
                    changingState = false;
                    _currentState.OnStateEnter();
                }
                changingState = false;
            }
        }

        public void Start(State state)
        {
            // Only the first call takes effect, and later calls are ignored.
            if (!started)
            {
                state.stateMachine = this;
                started = true;
                currentState = state;
            }
        }

        public void Update()
        {
            if (!changingState)
            {
                currentState.OnStateUpdate();
            }
        }

        public void StartState(State state)
        {
            // A switch requested while another is in progress, such as one from inside
            // OnStateExit, is dropped, so the first request wins.
            if (changingState)
            {
                return;
            }

            changingState = true;
            state.stateMachine = this;
            currentState = state;
        }
    }
}
