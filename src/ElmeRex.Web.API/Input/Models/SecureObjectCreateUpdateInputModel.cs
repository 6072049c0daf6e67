/*
 * Input for creating or renaming a secure object, whose Name may not be null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace ElmeRex.Web.API.Input.Models
{
    public class SecureObjectCreateUpdateInputModel
    {
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }
    }
}
