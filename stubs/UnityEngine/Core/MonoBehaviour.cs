// Stand-in for UnityEngine.MonoBehaviour (engine core): coroutines and Invoke; lifecycle is run by EngineLoop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool onEnableCalled;
        internal bool started;
        internal int executionOrder;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartRoutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMessage(GetType(), methodName, value);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object result = m.GetParameters().Length == 0 ? m.Invoke(this, null) : m.Invoke(this, new[] { value });
            return StartRoutine(result as IEnumerator, methodName);
        }

        Coroutine StartRoutine(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (go == null || !go.activeInHierarchy || isDestroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutines(this, routine, null, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) EngineLoop.StopCoroutines(this, null, routine, null);
        }

        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutines(this, null, null, methodName);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopAllCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // The repeat rate is passed on unchecked here, whereas Unity throws when the rate is
            // zero or negative.
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            EngineLoop.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.CancelInvoke(this, methodName);
        }

        public bool IsInvoking()
        {
            return EngineLoop.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineLoop.IsInvoking(this, methodName);
        }
    }
}
