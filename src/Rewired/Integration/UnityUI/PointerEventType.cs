#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 1591

namespace Rewired.Integration.UnityUI {
    /// <summary>
    /// Mouse is 0 and is the default.
    /// </summary>
    public enum PointerEventType {
        Mouse, 
        Touch
    }
}
