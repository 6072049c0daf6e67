/*
 * State snapshot of a Bsp complex holding the camera ping result and camera mode, linked to its
 * complex through ComplexId.
 */
namespace ElmeRex.Context.Models
{
    public class BspComplexStateModel : VideoComplexStateBaseModel
    {
        public int ComplexId { get; set; }
        public BspVideoComplexModel Complex { get; set; }
        public bool IsCameraPingSuccess { get; set; }
        public BSPCameraMode CameraMode { get; set; }
    }
}
