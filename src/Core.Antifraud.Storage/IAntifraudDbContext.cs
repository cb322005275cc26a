/*
 * Narrow view of the context for code that needs only the two tables and saving. It is registered
 * as the same scoped instance as the concrete context.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Core.Antifraud.Storage
{
    public interface IAntifraudDbContext
    {
        DbSet<StoredFraudReport> FraudReports { get; }
        DbSet<StoredFraudReportRequest> FraudReportRequests { get; }

        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
