// Stand-in for UnityEngine.Behaviour (engine core): the enabled flag.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && !isDestroyed) EngineLoop.RefreshBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && go != null && go.activeInHierarchy; }
        }
    }
}
