// Stand-in for Rewired: a connected gamepad; vibration levels are kept, nothing shakes; not the real library.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public sealed class Joystick : Controller
    {
        private readonly float[] motorLevels = new float[2];

        internal Joystick(int id, string name, Guid hardwareTypeGuid)
            : base(id, name, ControllerType.Joystick, new List<IControllerTemplate> { InputSetup.GamepadTemplate })
        {
            this.hardwareTypeGuid = hardwareTypeGuid;
        }

        public Guid hardwareTypeGuid { get; private set; }

        public bool supportsVibration
        {
            get { return true; }
        }

        public int vibrationMotorCount
        {
            get { return motorLevels.Length; }
        }

        /// <summary>
        /// Only the level is stored and the duration is ignored; in Rewired the motor stops once
        /// the duration runs out.
        /// </summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (motorIndex >= 0 && motorIndex < motorLevels.Length)
            {
                motorLevels[motorIndex] = motorLevel;
            }
        }
    }
}
