/*
 * An Id and name pair describing one video complex type.
 */
namespace ElmeRex.Web.API.Output.Models
{
    public class VideoComplexTypeOutputModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
