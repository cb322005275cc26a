/*
 * Maps create requests onto stored reports, with configuration validation checking that every
 * request member is mapped.
 */
namespace Core.Antifraud.Management
{
    using AutoMapper;
    using Core.Antifraud.Storage;

    public class CreateFraudReportRequestMappingProfile : Profile
    {
        public CreateFraudReportRequestMappingProfile() => CreateMap<CreateFraudReportRequest, StoredFraudReport>(MemberList.Source);
    }
}
