/*
 * Secure object output, adding nothing to the inherited Id and Name.
 */
namespace ElmeRex.Web.API.Output.Models
{
    public class SecureObjectOutputModel : NamedIdentityBaseOutputModel
    {
    }
}
