/*
 * Named lookup row whose Id matches a VideoComplexTypeEnum value.
 */
namespace ElmeRex.Context.Models
{
    public class VideoComplexTypeModel: NamedIdentityBaseModel
    {
        public VideoComplexTypeModel() { }
    }
}
