/*
 * Two header choices for a line: none or short.
 */
namespace OneLine
{
    public enum LineHeader
    {
        None,
        Short
    }
}
