// Stand-in for Rewired: the kinds of controller; not the real library.
namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2
    }
}
