/*
 * Input for creating a video complex. Attributes require a non-blank name and a well-formed camera
 * IP. Validate adds a rule that applies only to the Piran type: ControllerIp must be present and
 * well formed.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AspNet.Helpers;
using ElmeRex.Context.Models;

namespace ElmeRex.Web.API.Input.Models
{
    /// <summary>
    /// New camera unit; a controller address is needed only for the Piran type.
    /// </summary>
    public class VideoComplexCreateInputModel : IValidatableObject
    {      
        /// <summary>
        /// Has no validation attribute, so it keeps the int default of 0 when omitted.
        /// </summary>
        public int SecureObjectId { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [Required]
        [DeviceIp4]
        public string CameraIp { get; set; }

        /// <summary>
        /// Optional here; Validate requires it for the Piran type.
        /// </summary>
        public string ControllerIp { get; set; }

        [Required]
        public VideoComplexTypeEnum VideoComplexType { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();

            if (this.VideoComplexType == VideoComplexTypeEnum.Piran)
            {
                var controllerIpRequiredAttribute = new RequiredAttribute();
                // A default RequiredAttribute rejects null, empty and whitespace-only text. This
                // error names no member, so it is reported for the whole object rather than for
                // ControllerIp.
                if (!controllerIpRequiredAttribute.IsValid(this.ControllerIp))
                    errors.Add(new ValidationResult("ControllerIp is required"));

                var controllerIpAttribute = new DeviceIp4Attribute();
                // Both checks always run and their failures are collected, so validation does not
                // stop at the first error.
                if (!controllerIpAttribute.IsValid(this.ControllerIp))
                    errors.Add(new ValidationResult("ControllerIp is invalid", new List<string>() { nameof(ControllerIp) }));
            }
            
            return errors;
        }
    }
}
