// Stand-in for Rewired: the input setup (players, actions, default maps, gamepad template) that
// the editor data would hold; built from the game's generated RewiredConsts; not the real library.
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired.Dev;

namespace Rewired
{
    internal static class InputSetup
    {
        // Hardware-neutral gamepad layout every connected joystick implements.
        public static readonly Guid GamepadTemplateGuid = new Guid("6d2f0a90-41c3-4f5e-9b7a-3c1e5d8f2a01");

        // Element identifiers of a joystick: id -> element name. Template element ids are the same.
        private static readonly string[] joystickElements =
        {
            "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y",
            "Left Trigger", "Right Trigger",
            "A", "B", "X", "Y",
            "Left Shoulder", "Right Shoulder", "Back", "Start",
            "Left Stick Button", "Right Stick Button",
            "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        private static readonly string[] templateElements =
        {
            "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y",
            "Left Trigger", "Right Trigger",
            "Bottom Button", "Right Button", "Left Button", "Top Button",
            "Left Shoulder", "Right Shoulder", "Back", "Start",
            "Left Stick Button", "Right Stick Button",
            "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        // Default joystick bindings: action name -> joystick element id.
        private static readonly Dictionary<string, int> joystickBindings = new Dictionary<string, int>
        {
            { "MoveHorizontal", 0 }, { "MoveVertical", 1 }, { "LookHorizontal", 2 }, { "LookVertical", 3 },
            { "Grab", 4 }, { "Dash", 5 },
            { "Interact", 6 }, { "Submit", 6 }, { "Drop", 7 }, { "Cancel", 7 }, { "UseItem", 8 }, { "Shop", 9 },
            { "CategoryLeft", 10 }, { "NavigateLeft", 10 }, { "CategoryRight", 11 }, { "NavigateRight", 11 },
            { "Info", 12 }, { "Start", 13 }, { "Reset", 14 }, { "Ping", 16 }
        };

        // Default keyboard bindings: action name -> key name (element id is the key's code).
        private static readonly Dictionary<string, string> keyboardBindings = new Dictionary<string, string>
        {
            { "MoveHorizontal", "D" }, { "MoveVertical", "W" }, { "LookHorizontal", "Right Arrow" }, { "LookVertical", "Up Arrow" },
            { "Grab", "G" }, { "Dash", "Space" },
            { "Interact", "E" }, { "Submit", "Return" }, { "Drop", "Q" }, { "Cancel", "Escape" }, { "UseItem", "F" }, { "Shop", "B" },
            { "CategoryLeft", "Z" }, { "NavigateLeft", "Q" }, { "CategoryRight", "X" }, { "NavigateRight", "E" },
            { "Info", "I" }, { "Start", "Escape" }, { "Reset", "R" }, { "Ping", "V" }
        };

        private static readonly Dictionary<string, int> keyCodes = new Dictionary<string, int>
        {
            { "Return", 13 }, { "Escape", 27 }, { "Space", 32 }, { "Up Arrow", 273 }, { "Right Arrow", 275 }
        };

        // Category names used by the generated constants -> map category ids.
        private static readonly Dictionary<string, int> categories = new Dictionary<string, int>
        {
            { "Default", RewiredConsts.Category.Default },
            { "In game actions", RewiredConsts.Category.InGame }
        };

        public static readonly IControllerTemplate GamepadTemplate = new Template(GamepadTemplateGuid, templateElements);

        public static List<InputAction> CreateActions()
        {
            List<InputAction> actions = new List<InputAction>();
            // Rewired takes its actions from the Input Manager's editor data; here they are
            // rebuilt by reflection from the public static fields of the generated
            // RewiredConsts.Action class that carry ActionIdFieldInfo, so an action exists only if
            // such a constant does.
            foreach (FieldInfo field in typeof(RewiredConsts.Action).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                ActionIdFieldInfo info = field.GetCustomAttribute<ActionIdFieldInfo>();
                if (info == null)
                {
                    continue;
                }
                int categoryId;
                if (!categories.TryGetValue(info.categoryName ?? string.Empty, out categoryId))
                {
                    categoryId = RewiredConsts.Category.Default;
                }
                actions.Add(new InputAction((int)field.GetValue(null), field.Name, info.friendlyName, categoryId));
            }
            actions.Sort((a, b) => a.id.CompareTo(b.id));
            return actions;
        }

        public static List<Player> CreatePlayers()
        {
            List<Player> players = new List<Player>();
            // Players are rebuilt the same way, from the fields of RewiredConsts.Player that carry
            // PlayerIdFieldInfo, and not from editor data.
            foreach (FieldInfo field in typeof(RewiredConsts.Player).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                PlayerIdFieldInfo info = field.GetCustomAttribute<PlayerIdFieldInfo>();
                if (info == null)
                {
                    continue;
                }
                players.Add(new Player((int)field.GetValue(null), field.Name, info.friendlyName));
            }
            players.Sort((a, b) => a.id.CompareTo(b.id));
            return players;
        }

        /// <summary>
        /// Rewired loads default keyboard maps from the editor data; here they come from the fixed
        /// keyboardBindings table, and a binding whose action name FindAction does not find is
        /// skipped.
        /// </summary>
        public static List<ControllerMap> KeyboardMaps(Controller keyboard)
        {
            Dictionary<int, List<ActionElementMap>> byCategory = new Dictionary<int, List<ActionElementMap>>();
            foreach (KeyValuePair<string, string> binding in keyboardBindings)
            {
                InputAction action = ReInput.mapping.FindAction(binding.Key);
                if (action != null)
                {
                    Add(byCategory, action.categoryId, new ActionElementMap(action.id, KeyCode(binding.Value), binding.Value));
                }
            }
            return Maps(keyboard, byCategory);
        }

        /// <summary>
        /// Joystick maps likewise come from the fixed joystickBindings table rather than from
        /// editor data and controller definitions, so every joystick gets the same element ids and
        /// names.
        /// </summary>
        public static List<ControllerMap> JoystickMaps(Joystick joystick)
        {
            Dictionary<int, List<ActionElementMap>> byCategory = new Dictionary<int, List<ActionElementMap>>();
            foreach (KeyValuePair<string, int> binding in joystickBindings)
            {
                InputAction action = ReInput.mapping.FindAction(binding.Key);
                if (action != null)
                {
                    Add(byCategory, action.categoryId, new ActionElementMap(action.id, binding.Value, joystickElements[binding.Value]));
                }
            }
            return Maps(joystick, byCategory);
        }

        // Template element implemented by a joystick element, or -1.
        public static int TemplateElementOf(int joystickElementId)
        {
            return joystickElementId >= 0 && joystickElementId < templateElements.Length ? joystickElementId : -1;
        }

        private static int KeyCode(string keyName)
        {
            int code;
            if (keyCodes.TryGetValue(keyName, out code))
            {
                return code;
            }
            // Letter keys use their lower-case character code.
            return char.ToLowerInvariant(keyName[0]);
        }

        private static void Add(Dictionary<int, List<ActionElementMap>> byCategory, int categoryId, ActionElementMap map)
        {
            List<ActionElementMap> list;
            if (!byCategory.TryGetValue(categoryId, out list))
            {
                list = new List<ActionElementMap>();
                byCategory[categoryId] = list;
            }
            list.Add(map);
        }

        private static List<ControllerMap> Maps(Controller controller, Dictionary<int, List<ActionElementMap>> byCategory)
        {
            List<ControllerMap> maps = new List<ControllerMap>();
            foreach (KeyValuePair<int, List<ActionElementMap>> pair in byCategory)
            {
                maps.Add(new ControllerMap(controller, pair.Key, pair.Value));
            }
            maps.Sort((a, b) => a.categoryId.CompareTo(b.categoryId));
            return maps;
        }

        private sealed class Template : IControllerTemplate
        {
            public Template(Guid typeGuid, string[] elementNames)
            {
                this.typeGuid = typeGuid;
                List<IControllerTemplateElement> list = new List<IControllerTemplateElement>();
                for (int i = 0; i < elementNames.Length; i++)
                {
                    // The first four elements are the stick axes, the triggers are axes too.
                    list.Add(i < 6 ? new Axis(i, elementNames[i]) : new Element(i, elementNames[i]));
                }
                elements = list.AsReadOnly();
            }

            public Guid typeGuid { get; private set; }

            public IList<IControllerTemplateElement> elements { get; private set; }
        }

        private class Element : IControllerTemplateElement
        {
            public Element(int id, string descriptiveName)
            {
                this.id = id;
                this.descriptiveName = descriptiveName;
            }

            public int id { get; private set; }

            public string descriptiveName { get; private set; }
        }

        private sealed class Axis : Element, IControllerTemplateAxis
        {
            public Axis(int id, string descriptiveName) : base(id, descriptiveName)
            {
            }
        }
    }
}
