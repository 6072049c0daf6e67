/*
 * Validates a password change. All three fields are required, and the new password must be at
 * least six characters. Validate adds an error on ConfirmPassword when it differs from
 * NewPassword.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ElmeRex.Web.API.Models.Input
{
    public class PasswordUpdateViewModel : IValidatableObject
    {
        [Required]
        public string CurrentPassword { get; set; }

        [Required]
        [MinLength(6)]
        public string NewPassword { get; set; }

        [Required]
        public string ConfirmPassword { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();

            // String inequality here is an ordinal, case-sensitive comparison, so "Abc" and "abc"
            // count as different.
            if(this.ConfirmPassword != this.NewPassword)
            {
                errors.Add(new ValidationResult("Passwords are not the same", new[] { nameof(this.ConfirmPassword) }));
            }

            return errors;
        }
    }
}
