/*
 * Validates server settings. Attributes limit Port to 1–65535 and ComplexResponseTimeout to
 * 100–5000. Validate checks the auto-reload timeout only when auto-reloading is on.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ElmeRex.Web.API.Models.Input
{
    public class ServerConfigUpdateViewModel : IValidatableObject
    {
        [Required]
        [Range(1, 65535)]
        public int Port { get; set; }

        [Required]
        [Range(100, 5000)]
        public int ComplexResponseTimeout { get; set; }

        public bool RemoveOldLogs { get; set; }

        public bool ComplexAutoReloading { get; set; }

        public int ComplexAutoReloadingTimeoutMinutes { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();

            if (ComplexAutoReloading)
            {
                // Bounds are inclusive: 1 and 1000 pass, while 0 or 1001 fail. When
                // ComplexAutoReloading is false, any value is accepted, even a negative one.
                if (ComplexAutoReloadingTimeoutMinutes < 1 || ComplexAutoReloadingTimeoutMinutes > 1000)
                {
                    errors.Add(new ValidationResult("The value must be in 1 to 1000", new[] { nameof(ComplexAutoReloadingTimeoutMinutes) }));
                }
            }

            return errors;
        }
    }
}
