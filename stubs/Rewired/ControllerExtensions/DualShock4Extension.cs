// Stand-in for Rewired (Rewired.ControllerExtensions): DualShock 4 features; keeps the light colour; not the real library.
using UnityEngine;

namespace Rewired.ControllerExtensions
{
    public sealed class DualShock4Extension
    {
        private Color lightColor;

        public void SetLightColor(Color color)
        {
            lightColor = color;
        }
    }
}
