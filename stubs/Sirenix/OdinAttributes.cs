// Stand-in for Odin Inspector (Sirenix.OdinInspector): inspector attributes only, no behaviour; not the real library.
using System;

namespace Sirenix.OdinInspector
{
    public enum TitleAlignments
    {
        Left,
        Centered,
        Right,
        Split
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        /// <summary>
        /// The arguments are discarded here; Odin's attribute keeps them in public fields, such as
        /// the group name and ShowLabel, for its drawers.
        /// </summary>
        public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, float order = 0)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class RequiredAttribute : Attribute
    {
        public RequiredAttribute()
        {
        }

        public RequiredAttribute(string errorMessage)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class TableListAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string message, string visibleIfMemberName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string name)
        {
        }
    }
}
