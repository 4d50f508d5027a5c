// Stand-in for Rewired: a player whose actions the host or a test sets (SetButton/SetAxis) and the
// game reads; GetButtonDown/GetButtonUp hold for the one frame after the change; not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        // How long a button must be held to count as a short press (unscaled seconds).
        private const float ShortPressTime = 0.25f;

        private readonly Dictionary<int, ActionState> states = new Dictionary<int, ActionState>();
        private int seenFrame;

        internal Player(int id, string name, string descriptiveName)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
            controllers = new ControllerHelper(this);
        }

        public int id { get; private set; }

        public string name { get; private set; }

        public string descriptiveName { get; private set; }

        public ControllerHelper controllers { get; private set; }

        #region Set from outside

        // Presses or releases an action's button, as if on this player's controller.
        public void SetButton(string action, bool down)
        {
            ActionState state = StateOf(RequireAction(action));
            if (state.down == down)
            {
                return;
            }
            state.down = down;
            if (down)
            {
                state.pressFrame = Time.frameCount;
                state.pressTime = Time.unscaledTime;
            }
            else
            {
                state.releaseFrame = Time.frameCount;
                state.releaseTime = Time.unscaledTime;
            }
            controllers.NoteActivity();
        }

        // Sets an action's axis value, as if a stick were moved on this player's controller.
        public void SetAxis(string action, float value)
        {
            ActionState state = StateOf(RequireAction(action));
            state.axis = value;
            if (value != 0f)
            {
                controllers.NoteActivity();
            }
        }

        #endregion

        #region Buttons

        public bool GetButton(string actionName)
        {
            return GetButton(ActionId(actionName));
        }

        public bool GetButton(int actionId)
        {
            ActionState state = Find(actionId);
            return state != null && state.down;
        }

        public bool GetButtonDown(string actionName)
        {
            return GetButtonDown(ActionId(actionName));
        }

        public bool GetButtonDown(int actionId)
        {
            ActionState state = Find(actionId);
            return state != null && IsNextFrame(state.pressFrame);
        }

        public bool GetButtonUp(string actionName)
        {
            return GetButtonUp(ActionId(actionName));
        }

        public bool GetButtonUp(int actionId)
        {
            ActionState state = Find(actionId);
            return state != null && IsNextFrame(state.releaseFrame);
        }

        /// <summary>
        /// Here the hold must reach the fixed ShortPressTime; in Rewired that time comes from the
        /// action's Input Behavior settings.
        /// </summary>
        public bool GetButtonShortPress(int actionId)
        {
            ActionState state = Find(actionId);
            return state != null && state.down && Held(state) >= ShortPressTime;
        }

        // True in the frame the hold reaches the short press time.
        public bool GetButtonShortPressDown(int actionId)
        {
            ActionState state = Find(actionId);
            if (state == null || !state.down)
            {
                return false;
            }
            float held = Held(state);
            return held >= ShortPressTime && held - Time.unscaledDeltaTime < ShortPressTime;
        }

        // True in the frame after a release that ended a short press.
        public bool GetButtonShortPressUp(int actionId)
        {
            ActionState state = Find(actionId);
            return state != null && IsNextFrame(state.releaseFrame) && state.releaseTime - state.pressTime >= ShortPressTime;
        }

        public bool GetButtonTimedPress(string actionName, float time)
        {
            ActionState state = Find(ActionId(actionName));
            return state != null && state.down && Held(state) >= time;
        }

        public bool GetAnyButton()
        {
            Sync();
            foreach (ActionState state in states.Values)
            {
                if (state.down)
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetAnyButtonDown()
        {
            Sync();
            foreach (ActionState state in states.Values)
            {
                if (IsNextFrame(state.pressFrame))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Axes

        // The axis value set, or 1 while the action's button is held.
        public float GetAxis(string actionName)
        {
            return GetAxis(ActionId(actionName));
        }

        public float GetAxis(int actionId)
        {
            ActionState state = Find(actionId);
            if (state == null)
            {
                return 0f;
            }
            if (state.axis != 0f)
            {
                return state.axis;
            }
            return state.down ? 1f : 0f;
        }

        #endregion

        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (Joystick joystick in controllers.Joysticks)
            {
                joystick.SetVibration(motorIndex, motorLevel, duration);
            }
        }

        private static bool IsNextFrame(int frame)
        {
            return Time.frameCount == frame + 1;
        }

        private static float Held(ActionState state)
        {
            return Time.unscaledTime - state.pressTime;
        }

        private static int ActionId(string actionName)
        {
            InputAction action = ReInput.mapping.FindAction(actionName);
            return action != null ? action.id : -1;
        }

        private static int RequireAction(string actionName)
        {
            InputAction action = ReInput.mapping.FindAction(actionName);
            if (action == null)
            {
                throw new ArgumentException("Rewired: no action named \"" + actionName + "\".", "action");
            }
            return action.id;
        }

        private ActionState Find(int actionId)
        {
            Sync();
            ActionState state;
            states.TryGetValue(actionId, out state);
            return state;
        }

        private ActionState StateOf(int actionId)
        {
            ActionState state = Find(actionId);
            if (state == null)
            {
                state = new ActionState();
                states[actionId] = state;
            }
            return state;
        }

        // When the engine clock restarts (EngineLoop.Reset) held buttons and axes are forgotten.
        private void Sync()
        {
            if (Time.frameCount < seenFrame)
            {
                states.Clear();
            }
            seenFrame = Time.frameCount;
        }

        private sealed class ActionState
        {
            public bool down;
            public float axis;
            public int pressFrame = int.MinValue;
            public int releaseFrame = int.MinValue;
            public float pressTime;
            public float releaseTime;
        }

        // The controllers assigned to a player and the player's maps for them.
        public sealed class ControllerHelper
        {
            private readonly Player player;
            private readonly List<Joystick> joysticks = new List<Joystick>();
            private Controller lastActive;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(this);
            }

            public bool hasKeyboard { get; set; }

            public bool hasMouse { get; set; }

            // The live list: clearing it unassigns the joysticks.
            public IList<Joystick> Joysticks
            {
                get { return joysticks; }
            }

            public int joystickCount
            {
                get { return joysticks.Count; }
            }

            public MapHelper maps { get; private set; }

            public bool ContainsController(Controller controller)
            {
                if (controller == null)
                {
                    return false;
                }
                switch (controller.type)
                {
                    case ControllerType.Keyboard:
                        return hasKeyboard;
                    case ControllerType.Mouse:
                        return hasMouse;
                    default:
                        return joysticks.Contains(controller as Joystick);
                }
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null)
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.AllPlayers)
                    {
                        if (other != player)
                        {
                            other.controllers.Remove(controller);
                        }
                    }
                }
                switch (controller.type)
                {
                    case ControllerType.Keyboard:
                        hasKeyboard = true;
                        break;
                    case ControllerType.Mouse:
                        hasMouse = true;
                        break;
                    default:
                        Joystick joystick = (Joystick)controller;
                        if (!joysticks.Contains(joystick))
                        {
                            joysticks.Add(joystick);
                            maps.AddJoystickMaps(joystick);
                        }
                        break;
                }
            }

            // The player's controller that last had input, while it is still assigned.
            public Controller GetLastActiveController()
            {
                return ContainsController(lastActive) ? lastActive : null;
            }

            private void Remove(Controller controller)
            {
                switch (controller.type)
                {
                    case ControllerType.Keyboard:
                        hasKeyboard = false;
                        break;
                    case ControllerType.Mouse:
                        hasMouse = false;
                        break;
                    default:
                        joysticks.Remove((Joystick)controller);
                        break;
                }
            }

            // Input set on the player comes from the pad plugged into it, else its keyboard, else its mouse.
            internal void NoteActivity()
            {
                Controller controller = null;
                if (joysticks.Count > 0)
                {
                    controller = joysticks[0];
                }
                else if (hasKeyboard)
                {
                    controller = ReInput.controllers.keyboard;
                }
                else if (hasMouse)
                {
                    controller = ReInput.controllers.mouse;
                }
                if (controller == null)
                {
                    return;
                }
                lastActive = controller;
                ReInput.controllers.NoteActive(controller);
            }

            public sealed class MapHelper
            {
                private readonly ControllerHelper owner;
                private readonly List<ControllerMap> all = new List<ControllerMap>();

                internal MapHelper(ControllerHelper owner)
                {
                    this.owner = owner;
                    all.AddRange(InputSetup.KeyboardMaps(ReInput.controllers.keyboard));
                }

                internal void AddJoystickMaps(Joystick joystick)
                {
                    if (!all.Exists(m => m.controller == joystick))
                    {
                        all.AddRange(InputSetup.JoystickMaps(joystick));
                    }
                }

                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
                {
                    List<ControllerMap> result = new List<ControllerMap>();
                    foreach (ControllerMap map in all)
                    {
                        if (map.controllerType == controllerType && Usable(map))
                        {
                            result.Add(map);
                        }
                    }
                    return result;
                }

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, string actionName, bool skipDisabledMaps)
                {
                    return First(m => m.controller == controller, actionName, skipDisabledMaps);
                }

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
                {
                    return First(m => m.controllerType == controllerType, actionName, skipDisabledMaps);
                }

                // Keyboard and mouse maps are always kept; joystick maps count while it is assigned.
                private bool Usable(ControllerMap map)
                {
                    return map.controllerType != ControllerType.Joystick || owner.ContainsController(map.controller);
                }

                private ActionElementMap First(Predicate<ControllerMap> match, string actionName, bool skipDisabledMaps)
                {
                    InputAction action = ReInput.mapping.FindAction(actionName);
                    if (action == null)
                    {
                        return null;
                    }
                    foreach (ControllerMap map in all)
                    {
                        if (!match(map) || !Usable(map) || (skipDisabledMaps && !map.enabled))
                        {
                            continue;
                        }
                        ActionElementMap found = map.elementMaps.Find(e => e.actionId == action.id);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                    return null;
                }
            }
        }
    }
}
