/*
 * Shared Id and Name bases, where Id is the key by EF Core convention.
 */
namespace ElmeRex.Context.Models
{
    public class IdentityBaseModel
    {
        public int Id { get; set; }
    }

    public class NamedIdentityBaseModel: IdentityBaseModel
    {
        public string Name { get; set; }
    }
}
