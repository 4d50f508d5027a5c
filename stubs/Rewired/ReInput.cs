// Stand-in for Rewired (ReInput): players, controllers, actions and time of an input device that
// the host and tests drive; always ready, no Input Manager object needed; not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        private static readonly MappingHelper mappingHelper;
        private static readonly ControllerHelper controllerHelper;
        private static readonly PlayerHelper playerHelper;
        private static readonly TimeHelper timeHelper = new TimeHelper();

        static ReInput()
        {
            mappingHelper = new MappingHelper();
            controllerHelper = new ControllerHelper();
            playerHelper = new PlayerHelper();
        }

        public static PlayerHelper players
        {
            get { return playerHelper; }
        }

        public static ControllerHelper controllers
        {
            get { return controllerHelper; }
        }

        public static MappingHelper mapping
        {
            get { return mappingHelper; }
        }

        public static TimeHelper time
        {
            get { return timeHelper; }
        }

        public sealed class PlayerHelper
        {
            private readonly List<Player> all;
            private readonly List<Player> game = new List<Player>();
            private readonly Player system;

            internal PlayerHelper()
            {
                all = InputSetup.CreatePlayers();
                foreach (Player player in all)
                {
                    if (player.id == RewiredConsts.Player.System)
                    {
                        system = player;
                    }
                    else
                    {
                        game.Add(player);
                    }
                }
                // The system player comes first in AllPlayers.
                if (system != null)
                {
                    all.Remove(system);
                    all.Insert(0, system);
                }
                // The first player starts with the keyboard and mouse.
                if (game.Count > 0)
                {
                    game[0].controllers.hasKeyboard = true;
                    game[0].controllers.hasMouse = true;
                }
                Players = game.AsReadOnly();
                AllPlayers = all.AsReadOnly();
            }

            // The game players, without the system player.
            public IList<Player> Players { get; private set; }

            public IList<Player> AllPlayers { get; private set; }

            public Player GetPlayer(int playerId)
            {
                return all.Find(p => p.id == playerId);
            }

            /// <summary>
            /// The flag is ignored, and the system player is never returned; in Rewired,
            /// GetPlayers(true) also returns the system player.
            /// </summary>
            public IList<Player> GetPlayers(bool loadPlayerData)
            {
                return Players;
            }

            public Player GetSystemPlayer()
            {
                return system;
            }
        }

        public sealed class ControllerHelper
        {
            internal readonly Controller keyboard;
            internal readonly Controller mouse;
            private readonly List<Joystick> joysticks = new List<Joystick>();
            private readonly List<Action<Controller>> lastActiveChanged = new List<Action<Controller>>();
            private Controller lastActive;
            private int nextJoystickId;

            internal ControllerHelper()
            {
                keyboard = new Controller(0, "Keyboard", ControllerType.Keyboard, new List<IControllerTemplate>());
                mouse = new Controller(0, "Mouse", ControllerType.Mouse, new List<IControllerTemplate>());
                // Until any input arrives the keyboard counts as the last used device.
                lastActive = keyboard;
            }

            public Joystick[] GetJoysticks()
            {
                return joysticks.ToArray();
            }

            public Controller GetLastActiveController()
            {
                return lastActive;
            }

            public void AddLastActiveControllerChangedDelegate(Action<Controller> callback)
            {
                if (callback != null)
                {
                    lastActiveChanged.Add(callback);
                }
            }

            // True in the frame after any player pressed any button.
            public bool GetAnyButtonDown()
            {
                foreach (Player player in players.AllPlayers)
                {
                    if (player.GetAnyButtonDown())
                    {
                        return true;
                    }
                }
                return false;
            }

            // Host/test hook: plugs in a gamepad and assigns it to the given player.
            public Joystick ConnectJoystick(string name, Guid hardwareTypeGuid, Player player)
            {
                Joystick joystick = new Joystick(nextJoystickId++, name, hardwareTypeGuid);
                joysticks.Add(joystick);
                player.controllers.AddController(joystick, true);
                return joystick;
            }

            internal void NoteActive(Controller controller)
            {
                controller.lastTimeActive = Time.unscaledTime;
                if (controller == lastActive)
                {
                    return;
                }
                lastActive = controller;
                foreach (Action<Controller> callback in lastActiveChanged.ToArray())
                {
                    try
                    {
                        callback(controller);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        public sealed class MappingHelper
        {
            private readonly List<InputAction> actions;
            private readonly Dictionary<string, InputAction> byName = new Dictionary<string, InputAction>();

            internal MappingHelper()
            {
                actions = InputSetup.CreateActions();
                foreach (InputAction action in actions)
                {
                    byName[action.name] = action;
                }
            }

            public InputAction GetAction(int actionId)
            {
                return actions.Find(a => a.id == actionId);
            }

            internal InputAction FindAction(string actionName)
            {
                InputAction action;
                if (actionName != null && byName.TryGetValue(actionName, out action))
                {
                    return action;
                }
                return null;
            }
        }

        public sealed class TimeHelper
        {
            internal TimeHelper()
            {
            }

            public float unscaledTime
            {
                get { return Time.unscaledTime; }
            }
        }
    }
}
