/*
 * Contract for spreading fraud levels outward to associated requisites and inward onto one
 * requisite.
 */
#nullable enable

using System.Threading.Tasks;

namespace Core.Antifraud.Management.Contamination
{
    public interface IContaminationManager
    {
        Task ContaminateAssociated(FraudReportRequisites requisites, string level);
        Task TryContaminateThis(FraudReportRequisites requisites);
    }
}
