namespace Rewired {
    /// <summary>
    /// Flight Pedals
    /// 
    /// Publisher: Logitech
    /// Style: USB/HID
    /// Platforms: Windows
    /// 
    /// https://support.logitech.com/en_us/product/flight-rudder-pedals
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {

        /// <summary>
        /// Each pedal is exposed as a separate axis rather than one combined axis.
        /// </summary>
        IControllerTemplateAxis leftPedal { get; }

        IControllerTemplateAxis rightPedal { get; }

        /// <summary>
        /// The slide axis is separate from the two pedal axes.
        /// </summary>
        IControllerTemplateAxis slide { get; }
    }
}
