// Stand-in for OneLine (OneLine): inspector attributes only, no behaviour; LineHeader is in src; not the real library.
using System;

namespace OneLine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class OneLineWithHeaderAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HighlightAttribute : Attribute
    {
        public HighlightAttribute(float red, float green, float blue, float alpha)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SeparatorAttribute : Attribute
    {
    }
}
