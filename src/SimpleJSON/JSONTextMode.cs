/*
 * Chooses the JSON text output form: compact or indented.
 */
namespace SimpleJSON
{
    public enum JSONTextMode
    {
        Compact,
        Indent
    }
}
