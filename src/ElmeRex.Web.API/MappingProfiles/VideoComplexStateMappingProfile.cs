/*
 * Maps stored live status records of the Piran and Bsp video complex kinds onto the one
 * VideoComplexStateOutputModel shape that the API returns. Each kind has its own map, so the
 * source record's type decides which field set is filled. Fields a kind does not report are
 * ignored rather than mapped, so they keep their default values.
 */
using ElmeRex.Context.Models;
using AutoMapper;
using ElmeRex.Web.API.Output.Models;

namespace ElmeRex.Web.API.MappingProfiles
{
    /// <summary>
    /// AutoMapper profile turning stored live status of either hardware kind into one output shape.
    /// </summary>
    public class VideoComplexStateMappingProfile : Profile
    {
        /// <summary>
        /// Builds both maps when AutoMapper loads this profile. Source members whose names differ
        /// from the output fields are mapped explicitly, because matching by name would not pair
        /// them.
        /// </summary>
        public VideoComplexStateMappingProfile()
        {
            // Piran flags are copied field by field under new names. IsTemperatureNormal is true
            // only when neither range flag is set: greater=false and less=false gives true, while
            // greater=true gives false. CameraMode is ignored and keeps its default.
            CreateMap<PiranComplexStateModel, VideoComplexStateOutputModel>()
                .ForMember(d => d.VideoComplexId, opt => opt.MapFrom(s => s.ComplexId))
                .ForMember(d => d.VideoComplex, opt => opt.MapFrom(s => s.Complex))
                .ForMember(d => d.ControllerConnection, opt => opt.MapFrom(s => s.IsControllerResponded))
                .ForMember(d => d.CameraConnection, opt => opt.MapFrom(s => s.IsCameraPingSuccess))
                .ForMember(d => d.Heater, opt => opt.MapFrom(s => s.IsHeaterSwitchOn))
                .ForMember(d => d.GlassHeater, opt => opt.MapFrom(s => s.IsGlassHeaterSwitchOn))
                .ForMember(d => d.Light, opt => opt.MapFrom(s => s.IsLightSwitchOn))
                .ForMember(d => d.PowerSuply, opt => opt.MapFrom(s => s.IsPowerSuplySwitchOn))
                .ForMember(d => d.IsTemperatureNormal, opt => opt.MapFrom(s => !s.IsTemperatureGreaterNormal && !s.IsTemperatureLessNormal))
                .ForMember(d => d.IsHeaterNormal, opt => opt.MapFrom(s => s.IsHeaterNormal))
                .ForMember(d => d.CameraMode, opt => opt.Ignore());
            // Bsp status reports only camera ping; controller, climate and power fields are
            // ignored and keep their defaults.
            CreateMap<BspComplexStateModel, VideoComplexStateOutputModel>()
                .ForMember(d => d.VideoComplexId, opt => opt.MapFrom(s => s.ComplexId))
                .ForMember(d => d.VideoComplex, opt => opt.MapFrom(s => s.Complex))
                .ForMember(d => d.CameraConnection, opt => opt.MapFrom(s => s.IsCameraPingSuccess))
                .ForMember(d => d.ControllerConnection, opt => opt.Ignore())
                .ForMember(d => d.Temperature, opt => opt.Ignore())
                .ForMember(d => d.Heater, opt => opt.Ignore())
                .ForMember(d => d.GlassHeater, opt => opt.Ignore())
                .ForMember(d => d.Light, opt => opt.Ignore())
                .ForMember(d => d.PowerSuply, opt => opt.Ignore())
                .ForMember(d => d.IsTemperatureNormal, opt => opt.Ignore())
                .ForMember(d => d.IsHeaterNormal, opt => opt.Ignore())
                ;
        }
    }
}
