// Stand-in for UnityEngine.EventSystems input modules (base classes for input modules such as Rewired's); not the real engine.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        // Called once a frame by the EventSystem it sits on.
        public virtual void Process()
        {
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }
}
