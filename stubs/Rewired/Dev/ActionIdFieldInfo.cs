// Stand-in for Rewired (Rewired.Dev): attribute on the generated action id constants; not the real library.
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfo : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }
}
