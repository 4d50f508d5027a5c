// Stand-in for UnityEngine.Networking: imported by src with nothing used from it, so it only has to exist.
namespace UnityEngine.Networking
{
}
