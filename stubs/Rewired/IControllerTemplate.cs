// Stand-in for Rewired: controller template interfaces (hardware-neutral layouts); not the real library.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public interface IControllerTemplate
    {
        Guid typeGuid { get; }

        IList<IControllerTemplateElement> elements { get; }
    }

    public interface IControllerTemplateElement
    {
        int id { get; }

        string descriptiveName { get; }
    }

    public interface IControllerTemplateAxis : IControllerTemplateElement
    {
    }
}
