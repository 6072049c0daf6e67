/*
 * Kinds of video complex log events, mostly in on/off or into/out-of-normal pairs, numbered from 1
 * so that 0 matches none.
 */
namespace ElmeRex.Context.Models
{
    public enum VideoComplexLogType
    {
        PowerSupplyOn = 1,
        PowerSupplyOff = 2,
        ControllerConnectionOn = 3,
        ControllerConnectionOff = 4,
        CameraConnectionOn = 5,
        CameraConnectionOff = 6,
        HeaterIsNormal = 7,
        HeaterIsNotNormal = 8,
        TemperatureRoseAboveNormal = 9,
        TemperatureDroppedToNormal = 10,
        TemperatureDroppedBelowNormal = 11,
        TemperatureRoseToNormal = 12,
        /// <summary>
        /// AutoReloading has no paired opposite event.
        /// </summary>
        AutoReloading = 13
    }
}
