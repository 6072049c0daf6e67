/*
 * State snapshot of a Piran complex, adding to the inherited request id and timestamp: heater,
 * glass heater, light and power supply switch positions, the measured temperature, controller and
 * camera reachability, and the temperature and heater check flags.
 */
namespace ElmeRex.Context.Models
{
    public class PiranComplexStateModel: VideoComplexStateBaseModel
    {
        public int ComplexId { get; set; }
        public PiranVideoComplexModel Complex { get; set; }
        public bool IsHeaterSwitchOn { get; set; }
        public bool IsGlassHeaterSwitchOn { get; set; }
        public bool IsLightSwitchOn { get; set; }
        public bool IsPowerSuplySwitchOn { get; set; }
        public int Temperature { get; set; }
        public bool IsControllerResponded { get; set; }
        public bool IsCameraPingSuccess { get; set; }
        public bool IsTemperatureGreaterNormal { get; set; }
        public bool IsTemperatureLessNormal { get; set; }
        public bool IsHeaterNormal { get; set; }
    }
}
