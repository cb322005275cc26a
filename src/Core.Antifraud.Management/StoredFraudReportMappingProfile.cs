/*
 * AutoMapper maps for stored reports: one to the FraudReport model with no check of unmapped
 * members, one to a copy of itself, and one to StoredFraudReportRequest.
 */
using AutoMapper;
using Core.Antifraud.Storage;

namespace Core.Antifraud.Management
{
    public class StoredFraudReportMappingProfile : Profile
    {
        public StoredFraudReportMappingProfile()
        {
            CreateMap<StoredFraudReport, FraudReport>(MemberList.None);
            CreateMap<StoredFraudReport, StoredFraudReport>();
            CreateMap<StoredFraudReport, StoredFraudReportRequest>();
        }
    }
}
