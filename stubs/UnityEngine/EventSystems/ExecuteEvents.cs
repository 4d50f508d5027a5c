// Stand-in for UnityEngine.EventSystems.ExecuteEvents: calls a handler interface on the enabled components of an object; not the real engine.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISelectHandler> selectHandler
        {
            get { return (h, d) => h.OnSelect(d); }
        }

        public static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return (h, d) => h.OnDeselect(d); }
        }

        public static EventFunction<ISubmitHandler> submitHandler
        {
            get { return (h, d) => h.OnSubmit(d); }
        }

        public static EventFunction<ICancelHandler> cancelHandler
        {
            get { return (h, d) => h.OnCancel(d); }
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler
        {
            get { return (h, d) => h.OnPointerEnter((PointerEventData)d); }
        }

        public static EventFunction<IPointerExitHandler> pointerExitHandler
        {
            get { return (h, d) => h.OnPointerExit((PointerEventData)d); }
        }

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return (h, d) => h.OnPointerClick((PointerEventData)d); }
        }

        public static EventFunction<IMoveHandler> moveHandler
        {
            get { return (h, d) => h.OnMove((AxisEventData)d); }
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;

            var handlers = new List<T>();
            foreach (var component in target.GetComponents<Component>())
            {
                if (component is T handler)
                {
                    var behaviour = component as Behaviour;
                    if (behaviour == null || behaviour.isActiveAndEnabled)
                        handlers.Add(handler);
                }
            }

            // Unity catches each handler's exception and logs it so that the remaining handlers
            // still run; in this stub an exception ends the loop and reaches the caller.
            foreach (var handler in handlers)
                functor(handler, eventData);

            return handlers.Count > 0;
        }
    }
}
