/*
 * Contract for exporting the reports that match a request as an .xlsx file, returned as a file
 * name and its bytes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Core.Antifraud.Management.ExcelExporting
{
    public interface IFraudReportExcelExporter
    {
        Task<(string FileName, byte[] Content)> Export(GetFraudReportsPageRequest request, CancellationToken ct = default);
    }
}
