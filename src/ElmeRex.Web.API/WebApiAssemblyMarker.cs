/*
 * Has no members, so its type serves only as a handle on this assembly through typeof.
 */
namespace ElmeRex.Web.API
{
    public class WebApiAssemblyMarker
    {
    }
}
