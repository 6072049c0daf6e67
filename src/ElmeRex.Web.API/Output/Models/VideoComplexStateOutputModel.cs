/*
 * Snapshot of one video complex's live state. It holds controller and camera reachability, and
 * on/off flags for heater, glass heater, light and power supply. It also has temperature with
 * normality flags and the camera mode.
 */
using ElmeRex.Context.Models;

namespace ElmeRex.Web.API.Output.Models
{
    public class VideoComplexStateOutputModel
    {
        public int VideoComplexId { get; set; }
        public VideoComplexOutputModel VideoComplex { get; set; }

        public bool ControllerConnection { get; set; }
        public bool CameraConnection { get; set; }

        public bool Heater { get; set; }
        public bool GlassHeater { get; set; }
        public bool Light { get; set; }
        public bool PowerSuply { get; set; }

        public int Temperature { get; set; }
        public bool IsTemperatureNormal { get; set; }
        public bool IsHeaterNormal { get; set; }

        public BSPCameraMode CameraMode { get; set; }
    }
}
