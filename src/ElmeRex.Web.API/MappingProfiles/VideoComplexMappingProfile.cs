/*
 * An AutoMapper profile that maps video complex models to and from the API's input and output
 * models. The output map for the base VideoComplexModel includes the Piran and Bsp maps, so both
 * derived types pick up its member settings. Create and update inputs map to either concrete model
 * by converting the type enum to an integer id.
 */
using ElmeRex.Context.Models;
using AutoMapper;
using ElmeRex.Web.API.Input.Models;
using ElmeRex.Web.API.Output.Models;

namespace ElmeRex.Web.API.MappingProfiles
{
    public class VideoComplexMappingProfile : Profile
    {
        public VideoComplexMappingProfile()
        {
            CreateMap<VideoComplexTypeModel, VideoComplexTypeOutputModel>();

            // Ip, Mask and Gateway fill the controller network fields, and Id is ignored so
            // mapping onto an existing entity keeps its key.
            CreateMap<VideoComplexNetParametersInputModel, PiranVideoComplexModel>()
                .ForMember(d => d.ControllerIp, opt => opt.MapFrom(s => s.Ip))
                .ForMember(d => d.ControllerNetMask, opt => opt.MapFrom(s => s.Mask))
                .ForMember(d => d.ControllerGateway, opt => opt.MapFrom(s => s.Gateway))
                .ForMember(d => d.Id, opt => opt.Ignore());

            // Through Include, the Piran and Bsp maps inherit the renamed type id and auto-reload
            // members configured here.
            CreateMap<VideoComplexModel, VideoComplexOutputModel>()
                .Include<PiranVideoComplexModel, VideoComplexOutputModel>()
                .Include<BspVideoComplexModel, VideoComplexOutputModel>()
                .ForMember(d => d.VideoComplexType, opt => opt.MapFrom(s => s.VideoComplexTypeId))
                .ForMember(d => d.AutoReloadingEnabled, opt => opt.MapFrom(s => s.ReloadAutomatically))
                ;
            
            CreateMap<PiranVideoComplexModel, VideoComplexOutputModel>();

            // The output's controller IP, gateway and mask are left unset for Bsp complexes.
            CreateMap<BspVideoComplexModel, VideoComplexOutputModel>()
                .ForMember(d => d.ControllerIp, opt => opt.Ignore())
                .ForMember(d => d.ControllerGateway, opt => opt.Ignore())
                .ForMember(d => d.ControllerNetMask, opt => opt.Ignore());
            
            // The enum's integer value becomes the type id, and the VideoComplexType member itself
            // is ignored.
            CreateMap<VideoComplexCreateInputModel, PiranVideoComplexModel>()
                .ForMember(item => item.VideoComplexTypeId, opt => opt.MapFrom(s => (int)s.VideoComplexType))
                .ForMember(item => item.VideoComplexType, opt => opt.Ignore());
            
            CreateMap<VideoComplexCreateInputModel, BspVideoComplexModel>()
                .ForMember(item => item.VideoComplexTypeId, opt => opt.MapFrom(s => (int)s.VideoComplexType))
                .ForMember(item => item.VideoComplexType, opt => opt.Ignore());
            
            // The update mappings apply the same type id conversion as the create mappings above.
            CreateMap<VideoComplexUpdateInputViewModel, PiranVideoComplexModel>()
                .ForMember(item => item.VideoComplexTypeId, opt => opt.MapFrom(s => (int)s.VideoComplexType))
                .ForMember(item => item.VideoComplexType, opt => opt.Ignore());
            
            CreateMap<VideoComplexUpdateInputViewModel, BspVideoComplexModel>()
                .ForMember(item => item.VideoComplexTypeId, opt => opt.MapFrom(s => (int)s.VideoComplexType))
                .ForMember(item => item.VideoComplexType, opt => opt.Ignore());
        }
    }
}
