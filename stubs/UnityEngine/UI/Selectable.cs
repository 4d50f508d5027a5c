// Stand-in for UnityEngine.UI.Selectable: interactable flag, navigation, colors and selection through the EventSystem; not the real engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // A CanvasGroup above that is not interactable blocks this one too.
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.interactable)
                    return false;
                if (group.ignoreParentGroups)
                    break;
            }
            return true;
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system == null || system.alreadySelecting)
                return;
            system.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Empty here; in Unity, selecting and deselecting update the selection state and its
        /// colour transition.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        /// <summary>
        /// Unlike Unity, the navigation mode is ignored and only explicit neighbours are followed,
        /// so the default Automatic mode with none set moves nowhere.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    next = m_Navigation.selectOnLeft;
                    break;
                case MoveDirection.Right:
                    next = m_Navigation.selectOnRight;
                    break;
                case MoveDirection.Up:
                    next = m_Navigation.selectOnUp;
                    break;
                case MoveDirection.Down:
                    next = m_Navigation.selectOnDown;
                    break;
            }
            if (next != null && next.IsActive() && next.IsInteractable())
            {
                eventData.Use();
                next.Select();
            }
        }
    }
}
