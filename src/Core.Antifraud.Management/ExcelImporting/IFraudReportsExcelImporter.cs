/*
 * Contract for importing reports from an Excel stream. The result counts the rows read and the
 * rows that were created or updated.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Core.Contracts.Http;

namespace Core.AntiFraud.Management.ExcelImport
{
    public interface IFraudReportsExcelImporter
    {
        Task<TotalAndAffectedCountDto> Import(Stream stream, CancellationToken ct = default);
    }
}
