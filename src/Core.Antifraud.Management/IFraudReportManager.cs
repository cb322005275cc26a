/*
 * Operations on fraud reports, which are addressed either by id or by requisites (entity type plus
 * value). Get returns null for a missing report. The batch Exists overloads return each input
 * paired with its flag. GetPage and GetListWithoutPaging take the same filtered request. The write
 * methods take no cancellation token.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Contracts.Http;

namespace Core.Antifraud.Management
{
    public interface IFraudReportManager
    {
        Task<bool> Exists(Guid id, CancellationToken ct = default);
        Task<bool> Exists(FraudReportRequisites requisites, CancellationToken ct = default);
        Task<IReadOnlyCollection<(Guid, bool)>> Exists(IReadOnlyCollection<Guid> ids, CancellationToken ct = default);
        Task<IReadOnlyCollection<(FraudReportRequisites, bool)>> Exists(IReadOnlyCollection<FraudReportRequisites> requisites, CancellationToken ct = default);
        
        Task<FraudReport?> Get(Guid id, CancellationToken ct = default);
        Task<FraudReport?> Get(FraudReportRequisites requisites, CancellationToken ct = default);    

        Task<IPageableReadOnlyCollection<FraudReport>> GetPage(GetFraudReportsPageRequest request, CancellationToken ct = default);
        Task<IReadOnlyCollection<FraudReport>> GetListWithoutPaging(GetFraudReportsPageRequest request, CancellationToken ct = default);

        Task<FraudReport> Create(CreateFraudReportRequest request);
        Task<FraudReport> CreateOrUpdate(CreateFraudReportRequest request);
        /// <summary>
        /// Returns both a total count and an affected count for the bulk request.
        /// </summary>
        Task<TotalAndAffectedCountDto> CreateBulk(CreateFraudReportBulkRequest request);
        
        Task<FraudReport> Update(Guid id, UpdateFraudReportRequest request);

        Task Delete(Guid id);
    }
}
