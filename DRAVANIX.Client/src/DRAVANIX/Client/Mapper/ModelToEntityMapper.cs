/*
 * Registers AutoMapper conversions in both directions between client model classes and
 * DRAVANIX.Data entity classes. Entities keep on/off flags as integers, some of them nullable,
 * where models use bools. A NASEntry holds a collection of property rows, but its model holds a
 * single properties object. Each such pair therefore gets explicit member rules, and the remaining
 * pairs match members by name.
 */
using AutoMapper;
using DRAVANIX.Client.Model;
using DRAVANIX.Data;
using System.Collections.ObjectModel;
using System.Linq;

namespace DRAVANIX.Client.Mapper
{
    public class ModelToEntityMapper : Profile
    {
        public ModelToEntityMapper()
        {

            // The cloud identifier is named differently on each side, so it is mapped explicitly
            // in both directions.
            CreateMap<QIDModel, QID>()
                .ForMember(x => x.QID1, o => o.MapFrom(p => p.ZENRATECCloudID));

            CreateMap<QID, QIDModel>().ForMember(x => x.ZENRATECCloudID, o => o.MapFrom(p => p.QID1));

            CreateMap<ConnectionLog, ConnectionLogModel>().ReverseMap();

            // Only the value 1 becomes true, and any other integer becomes false (for example, 2
            // maps to false).
            CreateMap<ConnectionLog, ConnectionLogModel>()
                .ForMember(x => x.IsDebug, o => o.MapFrom(p => p.IsDebug == 1 ? true : false))
                .ForMember(x => x.IsLive, o => o.MapFrom(p => p.IsLive == 1 ? true : false));

            // Writing back always produces 0 or 1, so a true flag read from 2 is stored as 1.
            CreateMap<ConnectionLogModel, ConnectionLog>()
                       .ForMember(x => x.IsDebug, src => src.MapFrom(o => o.IsDebug ? 1 : 0)).
                       ForMember(x => x.IsLive, src => src.MapFrom(o => o.IsLive ? 1 : 0));

            // The model's single properties object is wrapped in a one-element collection for the
            // entity.
            CreateMap<NASEntryModel, NASEntry>()
                .ForMember(dest => dest.NASEntryProperties, opt => opt.MapFrom(y => new Collection<NASEntryPropertiesModel> { y.NASEntryProperties }))
                .ForMember(dest => dest.IsVPNEnabled, opt => opt.MapFrom(x => x.IsVPNEnabled));

            // Only the first property row is kept, and an empty collection yields null. A missing
            // VPN value becomes 0.
            CreateMap<NASEntry, NASEntryModel>().ForMember(dest => dest.NASEntryProperties, opt => opt.MapFrom(x => x.NASEntryProperties.FirstOrDefault()))
               .ForMember(dest => dest.IsVPNEnabled, opt => opt.MapFrom(x => x.IsVPNEnabled.HasValue ? x.IsVPNEnabled.Value : 0));

            CreateMap<NASEntryPropertiesModel, NASEntryProperty>()
                   .ForMember(d => d.SecureSignIn, src => src.MapFrom(o => o.SecureSignIn ? 1 : 0))
                   .ForMember(d => d.StaySignedIn, src => src.MapFrom(o => o.StaySignedIn ? 1 : 0))
                   .ForMember(d => d.DetectPortAutomatically, src => src.MapFrom(o => o.DetectPortAutomatically ? 1 : 0));


            // A null value or any value other than 1 maps to false.
            CreateMap<NASEntryProperty, NASEntryPropertiesModel>()
                .ForMember(d => d.SecureSignIn, src => src.MapFrom(o => o.SecureSignIn.HasValue ? (o.SecureSignIn.Value == 1) ? true : false : false))
                .ForMember(d => d.StaySignedIn, src => src.MapFrom(o => o.StaySignedIn.HasValue ? (o.StaySignedIn.Value == 1) ? true : false : false))
                .ForMember(d => d.DetectPortAutomatically, src => src.MapFrom(o => o.DetectPortAutomatically.HasValue ? (o.DetectPortAutomatically.Value == 1) ? true : false : false));

            // ReverseMap builds both directions from name matching, with no custom member rules.
            CreateMap<QuadrantLog, QuadrantLogModel>().ReverseMap();
            CreateMap<SpeedLog, SpeedLogModel>().ReverseMap();

        }
    }
}
