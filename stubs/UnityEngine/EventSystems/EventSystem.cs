// Stand-in for UnityEngine.EventSystems.EventSystem: keeps the selected object and sends select/deselect; not the real engine.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private static EventSystem m_Current;

        public static EventSystem current
        {
            get
            {
                if (m_Current != null)
                    return m_Current;
                // As in Unity, the first enabled one of several stays current.
                for (int i = 0; i < systems.Count; i++)
                {
                    if (systems[i] != null)
                        return systems[i];
                }
                return null;
            }
            set { m_Current = value; }
        }

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public BaseInputModule currentInputModule
        {
            get { return GetComponent<BaseInputModule>(); }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// When the selection guard refuses a call, this stub returns silently, unlike Unity, which
        /// also logs an error about selecting while already selecting.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // As in Unity: a selection made from a select callback is refused, and the same
            // object is not selected twice.
            if (m_SelectionGuard)
                return;
            if (selected == m_CurrentSelected)
                return;

            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Remove(this);
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            if (m_Current == this)
                m_Current = null;
            base.OnDisable();
        }

        protected virtual void Start()
        {
            if (m_CurrentSelected == null && m_FirstSelected != null)
                SetSelectedGameObject(m_FirstSelected);
        }

        protected virtual void Update()
        {
            // Unity updates every input module and picks the one that should activate; this stub
            // only runs Process on the first BaseInputModule component, and only while this system
            // is current.
            var module = GetComponent<BaseInputModule>();
            if (module != null && module.isActiveAndEnabled && current == this)
                module.Process();
        }
    }
}
