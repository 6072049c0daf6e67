/*
 * Input for updating a video complex. It has the same fields and the same Piran-only ControllerIp
 * rule as the create model, but no SecureObjectId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AspNet.Helpers;
using ElmeRex.Context.Models;

namespace ElmeRex.Web.API.Input.Models
{
    public class VideoComplexUpdateInputViewModel : IValidatableObject
    {
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [Required]
        [DeviceIp4]
        public string CameraIp { get; set; }

        /// <summary>
        /// Needed only for the Piran type, checked in Validate.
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
                // Required fails on null, empty or whitespace text. This error names no member, so
                // it attaches to the object as a whole.
                if (!controllerIpRequiredAttribute.IsValid(this.ControllerIp))
                    errors.Add(new ValidationResult("ControllerIp is required"));

                var controllerIpAttribute = new DeviceIp4Attribute();
                // Runs whatever the result above, so both ControllerIp errors can be returned
                // together.
                if (!controllerIpAttribute.IsValid(this.ControllerIp))
                    errors.Add(new ValidationResult("ControllerIp is invalid", new List<string>() { nameof(ControllerIp) }));
            }

            return errors;
        }
    }
}
