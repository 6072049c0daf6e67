/*
 * One controller's reported state: four switch flags and a temperature, all copied from its JSON
 * reply.
 */
namespace ElmeRex.Hardware
{
    public class PiranControllerState
    {
        public string ControllerIp { get; set; }

        public bool IsHeaterSwitchOn { get; set; }

        public bool IsGlassHeaterSwitchOn { get; set; }

        public bool IsLightSwitchOn { get; set; }

        public bool IsPowerSuplySwitchOn { get; set; }

        public int Temperature { get; set; }
    }
}
