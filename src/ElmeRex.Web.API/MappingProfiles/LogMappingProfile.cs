/*
 * Maps a video complex log entry to its API output. It renames DateTime to Date and lifts the
 * secure object and message text from nested objects. SecureObject relies on the SecureObjectModel
 * map defined in SecureObjectMappingProfile.
 */
using AutoMapper;
using ElmeRex.Context.Models;
using ElmeRex.Web.API.Output.Models;

namespace ElmeRex.Web.API.MappingProfiles
{
    public class LogMappingProfile : Profile
    {
        public LogMappingProfile()
        {
            this.CreateMap<VideoComplexLogModel, LogOutputModel>()
                    .ForMember(s => s.Date, opts => opts.MapFrom(d => d.DateTime))
                    .ForMember(s => s.SecureObject, opts => opts.MapFrom(d => d.VideoComplex.SecureObject))
                    .ForMember(s => s.Message, opts => opts.MapFrom(d => d.Message.Message));
        }
    }
}
