// Stand-in for Rewired (Rewired.Dev): attribute on the generated player id constants; not the real library.
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfo : Attribute
    {
        public string friendlyName;
    }
}
