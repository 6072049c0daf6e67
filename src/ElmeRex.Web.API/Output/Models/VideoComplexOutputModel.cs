/*
 * A video complex as returned by the API: its identity, its owning secure object, its type as an
 * integer, camera and controller network settings, and whether auto-reloading is on.
 */
namespace ElmeRex.Web.API.Output.Models
{
    public class VideoComplexOutputModel : NamedIdentityBaseOutputModel
    {
        public int SecureObjectId { get; set; }
        public SecureObjectOutputModel SecureObject { get; set; }

        public int VideoComplexType { get; set; }

        public string CameraIp { get; set; }
        public string ControllerIp { get; set; }
        public string ControllerGateway { get; set; }
        public string ControllerNetMask { get; set; }
        public bool AutoReloadingEnabled { get; set; }
    }
}
