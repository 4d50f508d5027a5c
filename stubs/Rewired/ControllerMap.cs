// Stand-in for Rewired: a player's bindings for one controller and one map category; not the real library.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public sealed class ControllerMap
    {
        internal readonly Controller controller;
        internal readonly List<ActionElementMap> elementMaps;

        internal ControllerMap(Controller controller, int categoryId, List<ActionElementMap> elementMaps)
        {
            this.controller = controller;
            this.categoryId = categoryId;
            this.elementMaps = elementMaps;
            enabled = true;
        }

        public int categoryId { get; private set; }

        public bool enabled { get; set; }

        public ControllerType controllerType
        {
            get { return controller.type; }
        }

        public int controllerId
        {
            get { return controller.id; }
        }

        // The bindings expressed on the template's elements; empty when the controller does not
        // implement that template.
        public ControllerTemplateMap ToControllerTemplateMap(Guid templateTypeGuid)
        {
            List<ActionElementMap> maps = new List<ActionElementMap>();
            if (controller.GetTemplate(templateTypeGuid) != null)
            {
                foreach (ActionElementMap map in elementMaps)
                {
                    // Template element ids equal joystick element ids here, for ids 0 to 19 only
                    // (InputSetup.TemplateElementOf); in Rewired, each controller definition maps
                    // its own elements onto the template's.
                    int templateElementId = InputSetup.TemplateElementOf(map.elementIdentifierId);
                    if (templateElementId >= 0)
                    {
                        maps.Add(new ActionElementMap(map.actionId, templateElementId, map.elementIdentifierName));
                    }
                }
            }
            return new ControllerTemplateMap(templateTypeGuid, categoryId, maps);
        }
    }

    public sealed class ControllerTemplateMap
    {
        internal ControllerTemplateMap(Guid templateTypeGuid, int categoryId, List<ActionElementMap> elementMaps)
        {
            this.templateTypeGuid = templateTypeGuid;
            this.categoryId = categoryId;
            ElementMaps = elementMaps.AsReadOnly();
        }

        public Guid templateTypeGuid { get; private set; }

        public int categoryId { get; private set; }

        public IList<ActionElementMap> ElementMaps { get; private set; }
    }
}
