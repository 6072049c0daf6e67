/*
 * One camera's address and the mode value BspComplexStateDriver derived for it.
 */
namespace ElmeRex.Hardware
{
    public class BspCameraState
    {
        public string Ip { get; set; }
        public int CameraMode { get; set; }
    }
}
