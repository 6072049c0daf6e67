/*
 * Maps secure object entities to output and create/update input onto entities, using AutoMapper's
 * matching of same-named properties.
 */
using AutoMapper;
using ElmeRex.Context.Models;
using ElmeRex.Web.API.Input.Models;
using ElmeRex.Web.API.Output.Models;

namespace ElmeRex.Web.API.MappingProfiles
{
    public class SecureObjectMappingProfile : Profile
    {
        public SecureObjectMappingProfile()
        {
            this.CreateMap<SecureObjectModel, SecureObjectOutputModel>();

            this.CreateMap<SecureObjectCreateUpdateInputModel, SecureObjectModel>();
        }
    }
}
