// Stand-in for Rewired (Rewired.Integration.UnityUI): the UI input module, plain; keeps which players drive the UI; not the real library.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : StandaloneInputModule
    {
        private int[] rewiredPlayerIds = new int[] { 0 };

        public int[] RewiredPlayerIds
        {
            get { return rewiredPlayerIds; }
            set { rewiredPlayerIds = value; }
        }
    }
}
