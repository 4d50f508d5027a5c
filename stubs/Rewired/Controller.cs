// Stand-in for Rewired: an input device (keyboard, mouse or joystick); not the real library.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public class Controller
    {
        internal float lastTimeActive;
        private readonly List<IControllerTemplate> templates;

        internal Controller(int id, string name, ControllerType type, List<IControllerTemplate> templates)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.templates = templates;
            Templates = templates.AsReadOnly();
        }

        public int id { get; private set; }

        public string name { get; private set; }

        public ControllerType type { get; private set; }

        public IList<IControllerTemplate> Templates { get; private set; }

        public IControllerTemplate GetTemplate(Guid typeGuid)
        {
            return templates.Find(t => t.typeGuid == typeGuid);
        }

        // No connected device here carries extra hardware features.
        public T GetExtension<T>() where T : class
        {
            return null;
        }

        // Unscaled time of the last input seen on this controller.
        public float GetLastTimeActive()
        {
            return lastTimeActive;
        }
    }
}
