/*
 * Supplies a requisite's associated requisites and the highest level among them, which may be
 * null.
 */
#nullable enable

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Antifraud.Management.Contamination
{
    public interface IContaminationNetRetriever
    {
        Task<IReadOnlyCollection<FraudReportRequisites>> GetAssociated(FraudReportRequisites requisites);
        Task<string?> GetHighestAssociatedLevel(FraudReportRequisites requisites);
    }
}
