// Stand-in for Easy Save 3 (ES3Types): the game imports the namespace and uses none of it; not the real library.
namespace ES3Types
{
    internal static class NamespacePlaceholder
    {
    }
}
