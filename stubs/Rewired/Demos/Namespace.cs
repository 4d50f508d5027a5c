// Stand-in for Rewired (Rewired.Demos): src imports this namespace and uses none of its types; it only has to exist.
namespace Rewired.Demos
{
    internal static class DemosNamespace
    {
    }
}
