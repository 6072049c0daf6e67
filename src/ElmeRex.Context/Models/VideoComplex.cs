/*
 * Video complex hierarchy: an abstract base tied to one secure object and one type row, with Bsp
 * and Piran subclasses whose constructors stamp the matching type id. Piran adds the controller's
 * network settings.
 */
using System;

namespace ElmeRex.Context.Models
{
    public class BspVideoComplexModel: VideoComplexModel { 
        public BspVideoComplexModel()
        {
            VideoComplexTypeId = (int)VideoComplexTypeEnum.Bsp;
        }
    }

    public class PiranVideoComplexModel: VideoComplexModel
    {
        public PiranVideoComplexModel()
        {
            VideoComplexTypeId = (int)VideoComplexTypeEnum.Piran;
        }
        public string ControllerIp { get; set; }
        public string ControllerGateway { get; set; }
        public string ControllerNetMask { get; set; }
    }

    public abstract class VideoComplexModel : NamedIdentityBaseModel
    {
        /// <summary>
        /// This runs before the subclass constructors, so these defaults are in place before each
        /// subclass sets its type id.
        /// </summary>
        public VideoComplexModel()
        {
            IsActive = true;
            ReloadAutomatically = true;
        }

        public int SecureObjectId { get; set; }
        public SecureObjectModel SecureObject { get; set; }
        /// <summary>
        /// Plain cast of VideoComplexTypeId, so an id that matches no enum member still casts and
        /// yields an unnamed value.
        /// </summary>
        public VideoComplexTypeEnum TypeEnum => (VideoComplexTypeEnum)VideoComplexTypeId;
        public int VideoComplexTypeId { get; set; }
        public VideoComplexTypeModel VideoComplexType { get; set; }
        public string CameraIp { get; set; }
        public bool IsActive { get; set; }
        public DateTime? DateDeleted { get; set; }
        public bool ReloadAutomatically { get; set; }
    }
}
