/*
 * Base output shapes: one with an integer Id, and a subclass that adds a Name.
 */
namespace ElmeRex.Web.API.Output.Models
{
    public class IdentityBaseOutputModel
    {
        public int Id { get; set; }
    }

    public class NamedIdentityBaseOutputModel : IdentityBaseOutputModel
    {
        public string Name { get; set; }
    }
}
